/*
 * Runs one HTTP request per call as a coroutine on AssetMgr's shared MonoBehaviour, reports to the
 * callback once the request ends, then disposes the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace BaseFramework
{
	public class HttpManager
	{
		public static HttpManager mgr = new HttpManager();

		//type 1为表单POST, 其他为GET; 回调(状态, 内容): 失败"0", 成功"1"
		public void HttpRequest(int type, string url, Dictionary<string, string> fields, Action<string, string> callback)
		{
			AssetMgr.LoadMonoBehaviour.StartCoroutine(OnRequest(type, url, fields, callback));
		}

		private IEnumerator OnRequest(int type, string url, Dictionary<string, string> fields, Action<string, string> callback)
		{
			UnityWebRequest www;
			if (type == 1)
			{
				www = UnityWebRequest.Post(url, fields);
			}
			else
			{
				// GET sends the fields form-encoded in the query string: fields a=1 and b=2 on url
				// "base" request "base?a=1&b=2".
				www = UnityWebRequest.Get(url + "?" + Encoding.UTF8.GetString(UnityWebRequest.SerializeSimpleForm(fields)));
			}
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError)
			{
				callback("0", www.error);
			}
			else
			{
				callback("1", www.downloadHandler.text);
			}
			www.Dispose();
		}
	}
}
