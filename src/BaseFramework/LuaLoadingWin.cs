/*
 * Adds a count to the singleton window, logged as text index/value; Dispose hides the window and
 * sets isDispose.
 */
namespace BaseFramework
{
	//窗口加载prefab时的进度窗口
	public class LuaLoadingWin : GameFGUI<LuaLoadingWin>
	{
		public int index;//已开始加载的个数
		public bool isDispose;

		public void UpdataDes(LoaderBytesVO loader, int index)
		{
			this.loader = loader;
			this.index = index;
			Log(text + " " + index + "/" + value);
		}

		public void Dispose()
		{
			Hide();
			isDispose = true;
		}
	}
}
