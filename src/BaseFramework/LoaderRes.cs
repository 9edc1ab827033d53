/*
 * Files each finished loader in AssetMgr.AllResMap under its resName, then passes that name to the
 * optional callback.
 */
using System;

namespace BaseFramework
{
	//LoadRes的回调: 加载好的包按名字放进AssetMgr.AllResMap
	public class LoaderRes
	{
		private Action<string> callback;

		public LoaderRes(Action<string> callback)
		{
			this.callback = callback;
		}

		public void LoadCom(LoaderBytesVO loader)
		{
			AssetMgr.AllResMap.Put(loader.resName, loader);
			if (callback != null)
			{
				callback(loader.resName);
			}
		}
	}
}
