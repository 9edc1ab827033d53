/*
 * Tests SocketClient against GameServer, which echoes each TCP byte and each WebSocket message, so
 * what a test sends comes back and is parsed into frames. Each test runs its own GameServer on two
 * free ports and stops it in Dispose. Status strings from the client go to rs, and frames reach
 * OnData only inside ExtendsRecvFun, which the tests call after waiting (a sleep for TCP, Frames
 * for WebSocket). The tests cover frames joined in one read and split over several, frames that
 * are skipped or too large, reconnecting, failures, a throwing handler, and a server-side close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BaseFramework;
using UnityEngine;
using Xunit;

public class SocketTests : GameTest
{
	int tcpPort = FreePort(), wsPort = FreePort();
	Server.GameServer game;
	List<string> rs = new List<string>();
	List<string> got = new List<string>();

	public SocketTests()
	{
		game = new Server.GameServer(tcpPort, wsPort);
		game.Start();
	}

	/// <summary>
	/// The game server stops before the base class stops the web server.
	/// </summary>
	public override void Dispose()
	{
		game.Stop();
		base.Dispose();
	}

	void OnData(int index, int cmdId, byte[] data)
	{
		// A null body is shown as nothing after the last colon, so every frame gives one
		// "index:cmd:body" string.
		got.Add(index + ":" + cmdId + ":" + (data == null ? "" : Encoding.UTF8.GetString(data)));
	}

	// index (2 bytes), command id and body length (4 bytes each), big-endian, then the body.
	static byte[] Frame(int index, int cmdId, string body, int length = -1)
	{
		byte[] b = Encoding.UTF8.GetBytes(body);
		// BitConverter uses the machine's byte order, little-endian on x86 and x64, so Reverse
		// makes the numbers big-endian. Frame(1, 5, "abc") is 00 01, 00 00 00 05, 00 00 00 03,
		// then 61 62 63: a 10-byte header and a 3-byte body. A length of 0 or more lets the header
		// claim a size other than the body sent.
		byte[] len = BitConverter.GetBytes(length < 0 ? b.Length : length).Reverse().ToArray();
		return new[] { (byte)(index >> 8), (byte)index }.Concat(BitConverter.GetBytes(cmdId).Reverse()).Concat(len).Concat(b).ToArray();
	}

	[Fact]
	public void TcpFramesComeBackInOrder()
	{
		SocketClient c = new SocketClient();
		c.Connect("127.0.0.1", tcpPort, rs.Add, OnData);
		// Over TCP the connect is reported before Connect returns.
		Assert.Equal(new[] { "onConnect" }, rs);
		Assert.True(c.IsOpen());
		// Three frames in one send. The command 0 frame is not passed on, so only frames 1 and 3
		// reach OnData.
		c.SendData(Frame(1, 5, "abc").Concat(Frame(2, 0, "zero")).Concat(Frame(3, 6, "de")).ToArray());
		byte[] split = Frame(4, 7, "xyz");
		Thread.Sleep(300);
		c.SendData(split.Take(4).ToArray());
		Thread.Sleep(300);
		c.SendData(split.Skip(4).ToArray());
		Thread.Sleep(300);
		c.ExtendsRecvFun();
		// The test expects the first call to hand over only frames 1 and 3, and the next call the
		// joined frame 4, whose header had arrived in two pieces.
		Assert.Equal(new[] { "1:5:abc", "3:6:de" }, got);
		c.ExtendsRecvFun();
		Assert.Equal("4:7:xyz", got.Last());

		c.maxDataSize = 100;
		// The header claims 1000 bytes with a limit of 100. The test expects that frame dropped
		// and frame 6 sent after it to arrive intact.
		c.SendData(Frame(5, 8, "", 1000));
		Thread.Sleep(300);
		c.SendData(Frame(6, 9, "ok"));
		Thread.Sleep(300);
		c.ExtendsRecvFun();
		Assert.Equal("6:9:ok", got.Last());
		// a command 0 frame whose body comes in a later read is skipped whole
		byte[] zero = Frame(7, 0, "zero");
		// 12 bytes is the 10-byte header and two bytes of "zero". The other two follow in the same
		// send as frame 8.
		c.SendData(zero.Take(12).ToArray());
		Thread.Sleep(300);
		c.SendData(zero.Skip(12).Concat(Frame(8, 9, "next")).ToArray());
		Thread.Sleep(300);
		c.ExtendsRecvFun();
		Assert.Equal("8:9:next", got.Last());

		c.Reconnection();
		// Reconnecting while connected reports nothing new.
		Assert.Single(rs);
		// part of a frame left from the old connection does not come before the new one's
		c.SendData(split.Take(4).ToArray());
		Thread.Sleep(300);
		// The four echoed bytes of a split header are left when the link closes. Frame 9 on the
		// new link must still parse, so they are dropped.
		c.Close();
		Assert.False(c.IsOpen());
		c.Reconnection();
		Assert.Equal(new[] { "onConnect", "onClose", "onConnect" }, rs);
		c.SendData(Frame(9, 9, "new"));
		Thread.Sleep(300);
		c.ExtendsRecvFun();
		Assert.Equal("9:9:new", got.Last());
		c.Close();
	}

	[Fact]
	public void EveryTcpConnectionReceives()
	{
		for (int i = 0; i < 10; i++)
		{
			SocketClient c = new SocketClient();
			c.Connect("127.0.0.1", tcpPort, rs.Add, OnData);
			c.SendData(Frame(i, 5, ""));
			// Each connection sends one frame, so after i+1 connections got holds i+1 entries.
			// Each gets up to 100 frames.
			Assert.True(Frames(() => { c.ExtendsRecvFun(); return got.Count > i; }, 100));
			c.Close();
		}
	}

	[Fact]
	public void TcpFailuresAreReported()
	{
		SocketClient c = new SocketClient();
		// Nothing listens on a port just released by FreePort, so the failure is reported at once.
		c.Connect("127.0.0.1", FreePort(), rs.Add, OnData);
		Assert.Equal(new[] { "onConnectFailure" }, rs);

		// A 300-character label is not a valid host name, so the connect cannot succeed. The test
		// expects no status after 0.3 s of frame time and onTimerOut once 0.6 s has passed.
		new SocketClient().Connect("www." + new string('x', 300), tcpPort, rs.Add, OnData);
		MonoBehaviour.RunFrame(0.3f);
		Assert.Single(rs);
		MonoBehaviour.RunFrame(0.3f);
		Assert.Equal("onTimerOut", rs.Last());
	}

	[Fact]
	public void ThrowingHandlerIsReportedAndTheNextFrameStillComes()
	{
		// With exception logging on, the handler's throw on frame 1 must be logged with this text,
		// and frame 2 from the same read must still be delivered.
		AppConst.IsExceptionLog = true;
		SocketClient c = new SocketClient();
		c.Connect("127.0.0.1", tcpPort, rs.Add, (i, cmd, data) =>
		{
			if (i == 1)
				throw new InvalidOperationException("bad frame");
			OnData(i, cmd, data);
		});
		c.SendData(Frame(1, 5, "a").Concat(Frame(2, 5, "b")).ToArray());
		Thread.Sleep(300);
		c.ExtendsRecvFun();
		Assert.True(Logged("AppView.OnExceptionFun: bad frame"));
		Assert.Equal(new[] { "2:5:b" }, got);
		c.Close();
	}

	[Fact]
	public void WebSocketFramesComeBackAndCloses()
	{
		SocketClient c = new SocketClient(true) { WebWs = "ws://" };
		c.Connect("127.0.0.1", wsPort, rs.Add, OnData);
		// Over WebSocket the connect is reported through frame events, so the test waits across
		// frames.
		Assert.True(Frames(() => rs.Contains("onConnect")));
		// The test expects this two-byte message to give no frame and to leave the frame after it
		// intact.
		c.SendData(new byte[] { 0, 1 });
		c.SendData(Frame(1, 5, "abc"));
		Assert.True(Frames(() => { c.ExtendsRecvFun(); return got.Count > 0; }));
		Assert.Equal(new[] { "1:5:abc" }, got);
		// messages that arrive within one frame come out oldest first, and a frame split over two is joined
		for (int r = 2; r < 5; r++)
		{
			for (int i = 1; i < 5; i++)
				c.SendData(Frame(r * 10 + i, 5, "m"));
			Thread.Sleep(300);
			// After round r, got holds the first frame plus four per round: 1 + 4 × (r − 1) = 4r −
			// 3, so 5, 9 and 13.
			Assert.True(Frames(() => { c.ExtendsRecvFun(); return got.Count == r * 4 - 3; }));
		}
		byte[] split = Frame(50, 7, "xyz");
		c.SendData(split.Take(4).ToArray());
		c.SendData(split.Skip(4).ToArray());
		// 14 = 13 from the rounds plus the split frame 50, whose two halves arrive as separate
		// messages.
		Assert.True(Frames(() => { c.ExtendsRecvFun(); return got.Count == 14; }));
		Assert.Equal(new[] { "1:5:abc", "21:5:m", "22:5:m", "23:5:m", "24:5:m", "31:5:m", "32:5:m", "33:5:m", "34:5:m",
			"41:5:m", "42:5:m", "43:5:m", "44:5:m", "50:7:xyz" }, got);

		c.Reconnection();
		c.Close();
		Assert.False(c.IsOpen());
		c.Reconnection();
		Assert.True(Frames(() => rs.Count == 3));
		Assert.Equal(new[] { "onConnect", "onClose", "onConnect" }, rs);
		// Stopping the server closes the link from its side. This must come through as a fourth
		// status, onClose, and IsOpen must turn false.
		game.Stop();
		Assert.True(Frames(() => rs.Count == 4));
		Assert.Equal("onClose", rs.Last());
		Assert.False(c.IsOpen());
	}
}
