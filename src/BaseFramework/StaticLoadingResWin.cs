/*
 * Records update progress on the singleton window in fields and logs most changes; SetBarValue and
 * ShowProgress only store their value. UpdateAllSize and ShowSize both set sizeText and differ
 * only in the log line.
 */
namespace BaseFramework
{
	//资源更新窗口
	public class StaticLoadingResWin : GameFGUI<StaticLoadingResWin>
	{
		public float barValue;
		public string sizeText;//要下载的大小
		public string failText;//更新失败的提示

		public void ShowMessage(string message)
		{
			text = message;
			Log(message);
		}

		public void SetBarValue(float v)
		{
			barValue = v;
		}

		public void ShowSize(string size)
		{
			sizeText = size;
			Log("下载大小 " + size);
		}

		public void ShowProgress(LoaderBytesVO loader)
		{
			this.loader = loader;
		}

		//移动网络下先问玩家, 不下载
		public void UpdateAllSize(string size)
		{
			sizeText = size;
			Log("使用移动网络, 需下载 " + size);
		}

		public void OnUpdateFailed(string url)
		{
			failText = "更新失败 " + url;
			Log(failText);
		}

		public void OnUpdateErrFailed(string message)
		{
			failText = message;
			Log(message);
		}
	}
}
