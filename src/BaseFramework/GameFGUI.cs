/*
 * Models windows without drawing them: each call stores the shown flag, text, value or loader in
 * fields and logs a line prefixed with the runtime class name. The generic subclass gives each
 * window type its own lazily made instance. In contrast, front is one static field shared by every
 * window type, so SetIndex on any of them replaces it.
 */
using UnityEngine;

namespace BaseFramework
{
	//窗口: 显示的内容记在字段里, 并写到日志
	public class GameFGUI
	{
		public static GameFGUI front;//最前面的窗口
		public bool isShow;
		public string text;
		public LoaderBytesVO loader;
		public int value;

		public void Show()
		{
			isShow = true;
			Log("Show");
		}

		public void Hide()
		{
			isShow = false;
			Log("Hide");
		}

		//显示文字和正在进行的加载
		public void ShowUI(string text, LoaderBytesVO loader, int value)
		{
			this.loader = loader;
			ShowUI(text, value);
		}

		public void ShowUI(string text, int value)
		{
			this.text = text;
			this.value = value;
			isShow = true;
			Log(text + " " + value);
		}

		protected void Log(string s)
		{
			Debug.Log(GetType().Name + ": " + s);
		}
	}

	//单例窗口
	public class GameFGUI<T> : GameFGUI where T : GameFGUI, new()
	{
		private static T inst;

		public static T instance
		{
			get { return inst ?? (inst = new T()); }
		}

		//窗口放到最前
		public static void SetIndex()
		{
			front = instance;
		}
	}

	public class StaticLoadingWin : GameFGUI<StaticLoadingWin>
	{
	}

	public class LoadingWin : GameFGUI<LoadingWin>
	{
	}

	public class ShowLogoWin : GameFGUI<ShowLogoWin>
	{
	}
}
