/*
 * Sets FairyGUI's default font name from the font AssetMgr returns for fontName.
 */
using FairyGUI;

namespace BaseFramework
{
	public class UIMgr
	{
		public static string fontName = "font";

		//把AssetMgr给的字体设为FairyGUI的默认字体
		public static void Init()
		{
			UIConfig.defaultFont = AssetMgr.GetFonts(fontName).name;
		}
	}
}
