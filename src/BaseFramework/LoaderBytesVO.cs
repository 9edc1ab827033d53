/*
 * Each load is an object returned at once and filled in by a coroutine on AssetMgr's
 * MonoBehaviour, which then hands it to the callback. Load keeps raw bytes, a bundle or one asset
 * from it in data, and keeps the bundle in asset; DownLoad keeps the request itself in data.
 * Dispose unloads the bundle, disposes a stored request and clears both fields.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BaseFramework
{
	//一次加载: 从哪里加载, 用什么名字, 加载到的数据
	public class LoaderBytesVO
	{
		public string resPath;//加载地址
		public string resName;//资源名
		public object data;
		public object asset;//加载的AssetBundle
		public object target;
		public Type type;
		private Action<LoaderBytesVO> callback;

		public LoaderBytesVO(string resPath, string resName, Type type, Action<LoaderBytesVO> callback, object target)
		{
			this.resPath = resPath;
			this.resName = resName;
			this.type = type;
			this.callback = callback;
			this.target = target;
		}

		//下载url; TextAsset和Object给字节, AssetBundle给包, 其他类型给包里该类型的资源
		public static LoaderBytesVO Load(string url, string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null, Action<LoaderBytesVO> errorFun = null)
		{
			LoaderBytesVO loader = new LoaderBytesVO(url, pathName, type, callback, target);
			AssetMgr.LoadMonoBehaviour.StartCoroutine(loader.OnLoad(errorFun));
			return loader;
		}

		private IEnumerator OnLoad(Action<LoaderBytesVO> errorFun)
		{
			UnityWebRequest www = UnityWebRequest.Get(resPath);
			yield return www.SendWebRequest();
			byte[] bytes = www.downloadHandler.data;
			bool failed = www.isNetworkError || www.isHttpError;
			string error = www.error;
			www.Dispose();
			// With an error handler, a failure runs only that handler; without one, the failure is
			// logged and the callback still runs with data null.
			if (failed)
			{
				Debug.LogError("加载出错==" + resPath + "==" + error);
				if (errorFun != null)
				{
					errorFun(this);
					yield break;
				}
			}
			else if (type == typeof(TextAsset) || type == typeof(object))
			{
				data = bytes;
			}
			else
			{
				AssetBundle ab = AssetBundle.LoadFromMemory(bytes);
				asset = ab;
				if (ab == null || type == typeof(AssetBundle) || type == typeof(Scene) || ab.isStreamedSceneAssetBundle)
				{
					data = ab;
				}
				else
				{
					// Only exact types match; with several matches the last one stays, and with
					// none data stays null.
					foreach (UnityEngine.Object o in ab.LoadAllAssets())
					{
						if (o.GetType() == type)
						{
							data = o;
						}
					}
				}
			}
			if (callback != null)
			{
				callback(this);
			}
		}

		//下载到文件: data为完成的请求, resName为本地文件
		public static LoaderBytesVO DownLoad(string url, string file, Action<LoaderBytesVO> callback)
		{
			LoaderBytesVO loader = new LoaderBytesVO(url, file, typeof(UnityWebRequest), callback, null);
			AssetMgr.LoadMonoBehaviour.StartCoroutine(loader.OnDownLoad());
			return loader;
		}

		private IEnumerator OnDownLoad()
		{
			UnityWebRequest www = UnityWebRequest.Get(resPath);
			// The request is stored before sending, so the loader exposes the running request; the
			// callback runs on failure too and must check the request.
			data = www;
			yield return www.SendWebRequest();
			if (callback != null)
			{
				callback(this);
			}
		}

		public string GetWebText()
		{
			// Gives empty text, not null, when data holds no byte array, as after a bundle load or
			// Dispose.
			byte[] bytes = data as byte[];
			return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
		}

		public void Dispose()
		{
			AssetBundle ab = asset as AssetBundle;
			if (ab != null)
			{
				ab.Unload(true);
			}
			if (data is UnityWebRequest)
			{
				(data as UnityWebRequest).Dispose();
			}
			data = null;
			asset = null;
		}
	}
}
