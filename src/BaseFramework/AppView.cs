/*
 * Starts AssetMgr when the component first runs. When AssetMgr calls back, it sets
 * AssetMgr.isLuaUpdate, clears AssetMgr.fileByte in DynamicUpdate mode and begins the remaining
 * downloads; the two static methods only log.
 */
using UnityEngine;

namespace BaseFramework
{
	//游戏启动入口
	public class AppView : MonoBehaviour
	{
		void Start()
		{
			AssetMgr.Init(this, OnInitCom);
		}

		//配置, 脚本和协议加载完成, 继续更新其余的资源
		private void OnInitCom()
		{
			Debug.Log("AssetMgr init complete");
			AssetMgr.isLuaUpdate = true;
			//边玩边更新没有校验文件, 不写files-temp
			if (AppConst.DynamicUpdate)
			{
				AssetMgr.fileByte = null;
			}
			AssetMgr.BeginDownload();
		}

		public static void OnResAllUpdateCom()
		{
			Debug.Log("AppView.OnResAllUpdateCom: 资源全部更新完成");
		}

		public static void OnExceptionFun(string msg)
		{
			Debug.LogError("AppView.OnExceptionFun: " + msg);
		}
	}
}
