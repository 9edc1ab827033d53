/*
 * Holds one file-list entry; size stays an unparsed string.
 */
namespace BaseFramework
{
	//files.txt的一行: 文件名|md5|大小
	public class FileVdataInfo
	{
		public string bundleName;
		public string vData;
		public string size;
	}
}
