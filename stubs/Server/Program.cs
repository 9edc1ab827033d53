// Starts the stand-in servers: Server.exe [webPort] [tcpPort] [wsPort] [folder]
using System;
using System.Threading;

namespace Server
{
	class Program
	{
		static void Main(string[] args)
		{
			int webPort = args.Length > 0 ? int.Parse(args[0]) : 8800;
			int tcpPort = args.Length > 1 ? int.Parse(args[1]) : 8801;
			int wsPort = args.Length > 2 ? int.Parse(args[2]) : 8802;
			string folder = args.Length > 3 ? args[3] : "stubs/web";
			new WebServer(webPort, folder).Start();
			new GameServer(tcpPort, wsPort).Start();
			Console.WriteLine("web http://127.0.0.1:" + webPort + "/ serves " + folder + ", game server tcp " + tcpPort + ", ws " + wsPort);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
