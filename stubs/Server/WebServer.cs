// Stand-in for the game's web server: serves a folder over HTTP on 127.0.0.1 (404 where a file is
// missing), and answers the version request to / (cmdid=1009) with the text of the folder's version.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Server
{
	public class WebServer
	{
		private HttpListener listener = new HttpListener();
		private string folder;

		public WebServer(int port, string folder)
		{
			this.folder = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Loop()
		{
			while (true)
			{
				HttpListenerContext c;
				try
				{
					c = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(c));
			}
		}

		private void Serve(HttpListenerContext c)
		{
			string body = new StreamReader(c.Request.InputStream).ReadToEnd();
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in (c.Request.Url.Query.TrimStart('?') + "&" + body).Split('&'))
			{
				string[] kv = pair.Split('=');
				if (kv.Length == 2)
				{
					form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
				}
			}
			string path = Path.GetFullPath(folder + Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
			byte[] data = null;
			if (c.Request.Url.AbsolutePath == "/" && form.ContainsKey("cmdid") && form["cmdid"] == "1009")
			{
				string version = File.ReadAllText(folder + "version.txt").Trim();
				data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Dictionary<string, string> { { "value", version } }));
			}
			else if (path.StartsWith(folder) && File.Exists(path))
			{
				data = File.ReadAllBytes(path);
			}
			else
			{
				c.Response.StatusCode = 404;
			}
			if (data != null)
			{
				c.Response.OutputStream.Write(data, 0, data.Length);
			}
			c.Response.Close();
		}
	}
}
