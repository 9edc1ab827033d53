// Stand-in for the YLWebSocket plug-in. It hands on to WebSocketSharp's client; its events are raised on
// the main thread, in a frame, through FairyGUI's Timers, in the order they arrived.
using System;
using System.Collections.Generic;
using FairyGUI;

namespace YLWebSocket
{
	public class WebSocketManager
	{
		public static readonly WebSocketManager instance = new WebSocketManager();
		private Dictionary<string, WebSocket> sockets = new Dictionary<string, WebSocket>();

		//一个地址一个socket, 关闭了的换新的
		public WebSocket GetSocket(string address)
		{
			WebSocket s;
			if (!sockets.TryGetValue(address, out s) || s.state == WebSocket.State.Closed)
			{
				s = new WebSocket(address);
				sockets[address] = s;
			}
			return s;
		}
	}

	public class WebSocket
	{
		public enum State
		{
			None,
			Connecting,
			Connected,
			Closing,
			Closed
		}

		public readonly string address;
		private volatile State mState = State.None;
		private WebSocketSharp.WebSocket ws;
		private Queue<Action> events = new Queue<Action>();
		public event Action onConnected;
		public event Action onClosed;
		public event Action<byte[]> onReceived;

		public WebSocket(string address)
		{
			this.address = address;
		}

		public State state
		{
			get { return mState; }
		}

		public void Connect()
		{
			mState = State.Connecting;
			ws = new WebSocketSharp.WebSocket(address);
			ws.OnOpen += (s, e) =>
			{
				mState = State.Connected;
				Post(() => onConnected?.Invoke());
			};
			ws.OnMessage += (s, e) => Post(() => onReceived?.Invoke(e.RawData));
			ws.OnClose += (s, e) => Closed();
			ws.ConnectAsync();
		}

		//客户端自己关闭的不报onClosed
		private void Closed()
		{
			if (mState == State.Connecting || mState == State.Connected)
			{
				mState = State.Closed;
				Post(() => onClosed?.Invoke());
			}
		}

		public void Send(byte[] data)
		{
			ws.Send(data);
		}

		public void Close()
		{
			mState = State.Closing;
			ws.Close();
			mState = State.Closed;
		}

		private void Post(Action a)
		{
			lock (events)
			{
				events.Enqueue(a);
			}
			Timers.inst.Add(0, 1, Raise);
		}

		//Timers不保证顺序, 事件按到达的顺序发出
		private void Raise(object param)
		{
			while (true)
			{
				Action a;
				lock (events)
				{
					if (events.Count == 0)
						return;
					a = events.Dequeue();
				}
				a();
			}
		}
	}
}
