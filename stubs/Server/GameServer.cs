// Stand-in for the game server: a TCP echo of every byte, and a WebSocket echo at /websocket
// (WebSocketSharp's server), both on 127.0.0.1. Stop closes every link.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Server
{
	public class GameServer
	{
		private TcpListener tcp;
		private WebSocketServer ws;
		private List<TcpClient> clients = new List<TcpClient>();

		public GameServer(int tcpPort, int wsPort)
		{
			tcp = new TcpListener(IPAddress.Loopback, tcpPort);
			ws = new WebSocketServer(IPAddress.Loopback, wsPort, false);
			ws.AddWebSocketService<Echo>("/websocket");
		}

		public void Start()
		{
			tcp.Start();
			ws.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			tcp.Stop();
			ws.Stop();
			lock (clients)
			{
				clients.ForEach(c => c.Close());
			}
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient c;
				try
				{
					c = tcp.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				lock (clients)
				{
					clients.Add(c);
				}
				new Thread(() => EchoTcp(c)) { IsBackground = true }.Start();
			}
		}

		private void EchoTcp(TcpClient c)
		{
			byte[] buf = new byte[65536];
			try
			{
				NetworkStream s = c.GetStream();
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0)
				{
					s.Write(buf, 0, n);
				}
			}
			catch (System.Exception)
			{
			}
			c.Close();
		}

		class Echo : WebSocketBehavior
		{
			protected override void OnMessage(MessageEventArgs e)
			{
				Send(e.RawData);
			}
		}
	}
}
