// Stand-in for the Unity engine: UnityWebRequest. The real transfer, http:// and file://, through
// System.Net on a worker thread; a coroutine that yields SendWebRequest waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data;

		public string text
		{
			get { return data == null ? null : Encoding.UTF8.GetString(data); }
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest;

		public override bool isDone
		{
			get { return webRequest.isDone; }
		}
	}

	public class UnityWebRequest : IDisposable
	{
		public string url;
		public string method = "GET";
		public DownloadHandler downloadHandler = new DownloadHandler();
		public string error;
		public bool isNetworkError;
		public bool isHttpError;
		public float downloadProgress;
		private byte[] body;
		private volatile bool done;

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest { url = uri };
		}

		//表单POST
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			return new UnityWebRequest { url = uri, method = "POST", body = SerializeSimpleForm(formFields) };
		}

		public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
		{
			List<string> fields = new List<string>();
			foreach (KeyValuePair<string, string> kv in formFields)
			{
				fields.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
			}
			return Encoding.UTF8.GetBytes(string.Join("&", fields));
		}

		public bool isDone
		{
			get { return done; }
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// Each call here starts another transfer thread on the same request. Unity throws an
			// InvalidOperationException when a UnityWebRequest that has already been sent is sent
			// again.
			new Thread(Run) { IsBackground = true }.Start();
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		private void Run()
		{
			try
			{
				WebRequest req = WebRequest.Create(url);
				req.Method = method;
				if (body != null)
				{
					req.ContentType = "application/x-www-form-urlencoded";
					using (Stream s = req.GetRequestStream())
					{
						s.Write(body, 0, body.Length);
					}
				}
				using (WebResponse res = req.GetResponse())
				{
					Read(res);
				}
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				isHttpError = true;
				error = e.Message;
				Read(e.Response);
			}
			catch (Exception e)
			{
				isNetworkError = true;
				error = e.Message;
				downloadHandler.data = new byte[0];
			}
			done = true;
		}

		private void Read(WebResponse res)
		{
			MemoryStream ms = new MemoryStream();
			byte[] buf = new byte[8192];
			using (Stream s = res.GetResponseStream())
			{
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0)
				{
					ms.Write(buf, 0, n);
					if (res.ContentLength > 0)
					{
						downloadProgress = (float)ms.Length / res.ContentLength;
					}
				}
			}
			downloadHandler.data = ms.ToArray();
			downloadProgress = 1;
		}

		public void Dispose()
		{
			downloadHandler.data = null;
		}
	}
}
