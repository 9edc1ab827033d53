/*
 * Connects to a server over a plain TCP socket or a YLWebSocket WebSocket, reports connection
 * events as strings through rsFun, and splits incoming bytes into framed messages. Data from the
 * background receive thread (TCP) or the WebSocket callback goes through readPacket. readPacket
 * keeps partial frames in cDataBuff and queues each complete message under a lock. The owner must
 * call ExtendsRecvFun repeatedly to pass up to exeIndex queued messages to dataFun on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FairyGUI;
using UnityEngine;

public class SocketClient
{
	public static SocketClient GetSocket()
	{
		// Always returns a new TCP-mode client; no shared instance is kept.
		return new SocketClient();
	}

	//协议数据范围
	public int minDataSize = 8; //基础长度
	/// <summary>
	/// Also sizes the TCP receive buffer and caps the body length a frame may declare. readPacket
	/// waits for at least the larger of minDataSize and 10 bytes.
	/// </summary>
	public int maxDataSize = 1024 * 1024; //1M

	private Socket m_socket;
	private YLWebSocket.WebSocket m_webSocket;
	//监听线程
	private Thread ReceiveThread;
	/// <summary>
	/// Loop flag for ReceiveSocket. Close clears it, and so does the thread itself on disconnect or
	/// error.
	/// </summary>
	private bool isRs;
	//是否是web
	public bool isWeb;
	//web链接字符
	public string WebWs = "wss://";
	public string Websocket = "/websocket";
	//回调方法
	private Action<string> OnRsFun;
	/// <summary>
	/// Receives the index, command id and body of each message, in that order.
	/// </summary>
	private Action<int,int,byte[]> OnDataFun;
	//数据缓存区
	private byte[] receiveBytes;
	//链接参数
	private string cHost;
	private int cPort;
	//数据缓存区--粘包用
	private byte[] cDataBuff;
	//数据队列--处理数据队列用
	List<ProtobufMsg> m_RecvBuffQueue = new List<ProtobufMsg>();
	//数据队列锁
	object m_RecvLocker = new object();
	//一次性处理掉队列数据
	public int exeIndex = 2;

	public SocketClient(bool isWeb = false)
	{
		this.isWeb = isWeb;
		if(isWeb)
		{
			receiveBytes = null;
		}
		else
		{
			// Only the TCP path reads into this buffer. The WebSocket path receives whole arrays
			// from its callback.
			receiveBytes = new byte[maxDataSize];
		}
		
	}

	public void SendData(byte[] data)
	{
		if(isWeb)
		{
			if(m_webSocket!=null && m_webSocket.state == YLWebSocket.WebSocket.State.Connected)
			{
				m_webSocket.Send(data);
			}
		}
		else
		{
			if(m_socket!=null && m_socket.Connected)
			{
				// A send error closes the connection, which reports "onClose". While not
				// connected, data is dropped silently.
				try
				{
					m_socket.Send(data);
				}
				catch (System.Exception exp)
				{
					Close();
				}
			}
		}
	}

	public void Connect(string strHost, int nPort, Action<string> rsFun, Action<int,int,byte[]> dataFun)
	{
		OnRsFun = rsFun;
		OnDataFun = dataFun;
		cHost = strHost;
		cPort = nPort;

		if(isWeb)
		{
			if(m_webSocket!=null)
			{
				// Closing an old socket also reports "onClose" before the new connection starts.
				Close();
			}

			m_webSocket = YLWebSocket.WebSocketManager.instance.GetSocket(WebWs + strHost +":"+ nPort + Websocket);

			// Handlers are attached and Connect is called only when the socket is in state None. A
			// socket in any other state is returned as is.
			if(m_webSocket.state == YLWebSocket.WebSocket.State.None)
			{
				m_webSocket.onConnected += OnWebConnected;
				m_webSocket.onClosed += OnWebClosed;
				m_webSocket.onReceived += OnReceived;

				Debug.Log("connect to " + m_webSocket.address);
				m_webSocket.Connect();
			}
		}
		else
		{
			if (m_socket != null)
			{
			    Close();
			}

			IPEndPoint ip = null;
			
			string[] ips = strHost.Split('.');

			bool isIP = true;

			// A host with four or more dot-separated parts whose last part is a positive number,
			// such as four numeric parts ending in 20, skips DNS and is parsed directly. Other
			// hosts are resolved through DNS, including ones ending in 0.
			if(ips.Length>3)
			{
				int num = 0;
				int.TryParse(ips[ips.Length-1],out num);
				if(num>0)
				{
					isIP = false;
				}
			}
			
			bool isIPv6 = false;
			if ((strHost.IndexOf("www") != -1) || (strHost.IndexOf(".c") != -1) || isIP)
			{
				try
				{
					IPHostEntry e = Dns.GetHostEntry(strHost);
					// The endpoint uses the first resolved address, and its family picks the socket's.
					// The loop below only logs each address.
					ip = new IPEndPoint(e.AddressList[0], nPort);
					isIPv6 = ip.AddressFamily == AddressFamily.InterNetworkV6;
					for (int i = 0; i < e.AddressList.Length; i++)
					{
						if (e.AddressList[i].AddressFamily == AddressFamily.InterNetwork) //IPv4
						{
							Debug.Log(e.AddressList[i].ToString());
						}
						else if (e.AddressList[i].AddressFamily == AddressFamily.InterNetworkV6) //IPv6
						{
							Debug.Log(e.AddressList[i].ToString());
						}
					}

				}
				catch (Exception err)
				{
					Debug.Log("获取wwwIP出错:" + err.Message);

					// A DNS failure is reported as "onTimerOut" through a one-shot 0.5 s timer
					// rather than immediately.
					Timers.inst.Add(0.5f, 1, (object param) =>
					{
						ConnectrRs("onTimerOut");
					});
					return;
				}
			}
			else
			{
				ip = new IPEndPoint(IPAddress.Parse(strHost), nPort);
			}

			if (isIPv6)
			{
				Debug.Log("IPV6:");
				m_socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
			}
			else
			{
				Debug.Log("IPV4:");
				m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}

			//超时连接
			IAsyncResult result = m_socket.BeginConnect(ip, OnConnected, m_socket);
			// Blocks the calling thread for up to 3000 ms. On timeout "onTimerOut" is reported and
			// no receive thread starts.
			if (!result.AsyncWaitHandle.WaitOne(3000, true))
			{
				Debug.Log("连接超时");
				ConnectrRs("onTimerOut");
				return;
			}

			if(ReceiveThread!=null)
			{
				// A receive thread left from an earlier connection is aborted before a new one
				// starts reading.
				ReceiveThread.Abort();
				ReceiveThread =null;
			}
			
			ReceiveThread = new Thread(ReceiveSocket);
			ReceiveThread.IsBackground = true;
			// isRs and cDataBuff are reset before the thread starts. This keeps it from stopping
			// at once and from joining leftover bytes to the new stream.
			isRs = true;
			cDataBuff = null;
			ReceiveThread.Start(m_socket);
			//执行连接回调
			if(m_socket.Connected)
			{
				ConnectrRs("onConnect");
			}
			else
			{
				ConnectrRs("onConnectFailure");
			}
		}
	}

	public void Reconnection()
	{
		// Reuses the host, port and callbacks from the last Connect. Does nothing when already
		// open; in WebSocket mode that includes Connecting.
		if(isWeb)
		{
			if(IsOpen())
			{
				return;
			}
			else
			{
				Connect(cHost,cPort,OnRsFun,OnDataFun);
			}
		}
		else
		{
			if(m_socket==null)
			{
				Connect(cHost,cPort,OnRsFun,OnDataFun);
			}
			else
			{
				if(m_socket.Connected)
				{
					return;
				}
				else
				{
					Connect(cHost,cPort,OnRsFun,OnDataFun);
				}
			}

		}

	}

	private void OnConnected(System.Object result = null)
	{
		// The BeginConnect callback only logs the IAsyncResult.
		Debug.Log(result);
	}

	public void OnWebConnected()
	{
		// Connecting also counts as success here.
		if((m_webSocket!=null && m_webSocket.state == YLWebSocket.WebSocket.State.Connected) || (m_webSocket!=null && m_webSocket.state == YLWebSocket.WebSocket.State.Connecting))
		{
			cDataBuff = null;
			ConnectrRs("onConnect");
		}
		else
		{
			ConnectrRs("onConnectFailure");
		}
	}

	/// <summary>
	/// Takes an ignored object argument, the same shape as the Timers callbacks used in this class.
	/// </summary>
	public void CheakWebConnected(object data = null)
	{
		OnWebConnected();
	}

	public void OnWebClosed()
	{
		// Detaches the three handlers attached in Connect before reporting "onClose".
		m_webSocket.onConnected -= OnWebConnected;
		m_webSocket.onClosed -= OnWebClosed;
		m_webSocket.onReceived -= OnReceived;
		ConnectrRs("onClose");
	}

	public void ConnectrRs(string type)
	{
		if(OnRsFun!=null)
		{
			OnRsFun(type);
		}
	}
	public void OnReceived(byte[] rsData)
	{
		// Data arriving while not Connected is dropped. Chunks under 3 bytes are ignored outright.
		// Longer ones still shorter than a header are buffered by readPacket.
		if (m_webSocket == null || m_webSocket.state != YLWebSocket.WebSocket.State.Connected)
		{
			return;
		}

		try
		{
			if (rsData == null)
				return;

			if (rsData.Length < 3)
				return;

			readPacket(rsData);
		}
		catch (Exception exp)
		{
			Debug.LogError("执行数据出错" + exp);
		}
	}

	/// <summary>
	/// Runs on the background thread. Each pass sleeps 100 ms, then blocks in Receive and joins up
	/// to 50 reads into one array; a read shorter than maxDataSize ends the batch. Example: reads
	/// of 1048576 and then 300 bytes give one 1048876-byte array.
	/// </summary>
	void ReceiveSocket(System.Object t_socket)
	{
		while (isRs)
		{
			Thread.Sleep(100); //线程等待
			if(t_socket==null)
			{
				break;
			}
			Socket skt = t_socket as Socket;
			if (skt == null || !skt.Connected)
			{
				isRs = false;
				return;
			}
			try
			{
				byte[] data = null;
				for (var i = 0; i < 50; i++)
				{
					int length = skt.Receive(receiveBytes);
					// A zero-byte Receive means the peer closed. The thread ends without any rsFun
					// event.
					if (length <= 0)
						return;

					if (data == null)
					{
						data = new byte[length];
						Array.Copy(receiveBytes, 0, data, 0, length);
					}
					else
					{
						byte[] res = new byte[data.Length + length];
						Array.Copy(data, 0, res, 0, data.Length);
						Array.Copy(receiveBytes, 0, res, data.Length, length);
						data = res;
					}
					if (length < maxDataSize)
						break;
				}
				readPacket(data);
			}
			catch (Exception exp)
			{
				// Socket errors are reported as "error_" plus the error code through a 0.5 s
				// one-shot timer. Thread aborts and other exceptions are only logged.
				isRs = false;

				string expType = "";
				if (exp.GetType() != null)
				{
					expType = exp.GetType().ToString();
				}

				
				if (exp is SocketException)
				{
					Debug.LogWarning("执行数据出错" + exp);
					SocketException se = exp as SocketException;
					if (se != null)
					{
						Debug.LogWarning("执行数据出错_" + se.ErrorCode);

						Timers.inst.Add(0.5f, 1, (object param) =>
						{
							ConnectrRs("error_" + se.ErrorCode);
						});
					}

				}

				//线程被关闭
				else if (expType == "System.Threading.ThreadAbortException")
				{
					Debug.Log("线程被关闭" + exp);
				}

				else
				{
					Debug.LogWarning("网络出错" + exp);
				}
	
				break;
			}

		}
	}

	/// <summary>
	/// A frame is a 10-byte header of a 2-byte index, a 4-byte command and a 4-byte body length,
	/// then the body. Each header field is big-endian and reversed for BitConverter on a
	/// little-endian machine. Example: header 00 01, 00 00 00 07, 00 00 00 03 plus 3 body bytes
	/// gives index 1, command 7, a 13-byte frame.
	/// </summary>
	private void readPacket(byte[] newData)
	{
		byte[] data = null;
		if (cDataBuff != null)
		{
			byte[] res = new byte[cDataBuff.Length + newData.Length];
			Array.Copy(cDataBuff, 0, res, 0, cDataBuff.Length);
			Array.Copy(newData, 0, res, cDataBuff.Length, newData.Length);
			cDataBuff = null;
			data = res;
		}
		else
		{
			data = newData;
		}

		// Fewer bytes than a header are kept for the next chunk.
		if (data.Length < minDataSize || data.Length < 10)
		{
			cDataBuff = data;
			return;
		}
		byte[] index = new byte[2];
		Array.Copy(data, 0, index, 0, 2);
		Array.Reverse(index);

		byte[] cmdID = new byte[4];
		Array.Copy(data, 2, cmdID, 0, 4);
		Array.Reverse(cmdID);

		byte[] cmdLength = new byte[4];
		Array.Copy(data, 6, cmdLength, 0, 4);
		Array.Reverse(cmdLength);

		int shortIndex = BitConverter.ToInt16(index, 0);
		int command = BitConverter.ToInt32(cmdID, 0);
		int cmdItemLength = BitConverter.ToInt32(cmdLength, 0);

		//协议长度超出范围,丢弃缓存数据
		if (cmdItemLength < 0 || cmdItemLength > maxDataSize)
		{
			Debug.LogWarning("协议长度超出范围:" + cmdItemLength);
			cDataBuff = null;
			return;
		}

		// The header is complete but the body is not, so the whole frame so far is kept and parsed
		// again when more bytes arrive.
		if (data.Length < cmdItemLength + 10)
		{
			cDataBuff = data;
			return;
		}

		// Frames with command 0 or below are consumed but not queued. An empty body is queued with
		// null data.
		if (command > 0)
		{
			ProtobufMsg msg = null;
			if (cmdItemLength > 0)
			{
				byte[] dataList = new byte[cmdItemLength];
				Array.Copy(data, 10, dataList, 0, cmdItemLength);
				msg = new ProtobufMsg(shortIndex, command, dataList);
			}
			else
			{
				msg = new ProtobufMsg(shortIndex, command, null);
			}

			lock (m_RecvLocker)
			{
				m_RecvBuffQueue.Add(msg);
			}

		}

		// Bytes after this frame are parsed recursively, once for each further frame in the chunk.
		int nDL = data.Length - (10 + cmdItemLength);
		if (nDL > 0)
		{
			byte[] newNewData = new byte[nDL];
			Array.Copy(data, 10 + cmdItemLength, newNewData, 0, nDL);
			readPacket(newNewData);
		}
		
	}

	public void ExtendsRecvFun()
	{
		// Takes at most exeIndex messages per call, oldest first. The lock covers only the
		// dequeue, so dataFun runs outside it.
		for(int i=0;i<exeIndex;i++)
		{
			ProtobufMsg msg = null;
			lock (m_RecvLocker)
			{
				if (m_RecvBuffQueue.Count > 0)
				{
					msg = m_RecvBuffQueue[0];
					m_RecvBuffQueue.RemoveAt(0);
				}
			}

			if(msg!=null)
			{
				// With IsExceptionLog, a handler exception goes to AppView.OnExceptionFun and the
				// loop continues. Otherwise it propagates, and the remaining messages wait for the
				// next call.
				if (BaseFramework.AppConst.IsExceptionLog)
				{
					try
					{
						OnDataFun(msg.index, msg.cmdId, msg.data);
					}
					catch (Exception exp)
					{
						BaseFramework.AppView.OnExceptionFun(exp.Message);
					}
				}
				else
				{
					OnDataFun(msg.index, msg.cmdId, msg.data);
				}
			}

		}
	}

	public void Close()
	{
		// Reports "onClose" every time, even when nothing was open. In TCP mode the receive thread
		// is aborted before the socket is shut down and closed.
		isRs = false;
		if(isWeb)
		{
			if(m_webSocket!=null)
			{
				if (m_webSocket.state == YLWebSocket.WebSocket.State.Connecting || m_webSocket.state == YLWebSocket.WebSocket.State.Connected)
				{
					Debug.Log("close link " + m_webSocket.address);
					m_webSocket.Close();
				}
				
				m_webSocket = null;
			}
		}
		else
		{
			if(m_socket!=null)
			{
				if(ReceiveThread!=null)
				{
					ReceiveThread.Abort();
					ReceiveThread = null;
				}

				if (m_socket.Connected)
				{
					m_socket.Shutdown(SocketShutdown.Both);
				}
				m_socket.Close();

				m_socket = null;
			}
			
		}
		
		ConnectrRs("onClose");
	}

	public bool IsOpen()
	{
		if(isWeb)
		{
			if(m_webSocket==null)
			{
				return false;
			}
			else
			{
				// In WebSocket mode Connecting counts as open. TCP requires Socket.Connected.
				if(m_webSocket.state!=YLWebSocket.WebSocket.State.Connecting && m_webSocket.state != YLWebSocket.WebSocket.State.Connected)
				{
					return false;
				}
				return true;
			}
		}
		else
		{
			if(m_socket == null || !m_socket.Connected)
			{
				return false;
			}
			return true;
		}
	}
}
