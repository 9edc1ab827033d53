/*
 * Base fixture for the game tests. Each test gets its own temporary folder, made the process's
 * current directory, and a web server on a free loopback port that serves the folder's web/. The
 * constructor clears the static state of the game's types by reflection and sets AppConst back to
 * fixed values, so no test sees another test's leftovers. Tests build content with Write, Zip and
 * Publish, start the game with Start, and then drive it with Frames, which runs MonoBehaviour
 * frames until a condition holds. Parallel test runs are turned off for the assembly because every
 * test changes the current directory and shared static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the game in a folder of its own (the working folder, beside Assets/), with the stand-in
// web server on a free port serving web/, and the game's static state as a new start has it.
public class GameTest : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so every test gets its own root, log
	/// list and port.
	/// </summary>
	protected string root = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
	protected List<string> logs = new List<string>();
	protected int port = FreePort();
	Server.WebServer server;

	public GameTest()
	{
		// web/Windows is what Url points at and where Publish puts the game's files.
		Directory.CreateDirectory(root + "/web/Windows");
		// Relative paths now resolve inside this test's folder, next to the Assets/ tree that
		// Write fills.
		Directory.SetCurrentDirectory(root);
		Application.persistentDataPath = root + "/data";
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.version = "1.0";
		// Each closed generic type such as GameFGUI<LoadingWin> has its own static fields, so each
		// one used must be listed; clearing GameFGUI or one instantiation leaves the others
		// untouched.
		foreach (Type t in new[] { typeof(AssetMgr), typeof(PrefabMgr), typeof(Component), typeof(MonoBehaviour), typeof(GameFGUI), typeof(GameFGUI<StaticLoadingResWin>), typeof(GameFGUI<LoadingWin>), typeof(GameFGUI<StaticLoadingWin>) })
		{
			Reset(t, null);
		}
		// Timers keeps its state on the inst object, so that object's instance fields are reset
		// rather than static ones.
		Reset(typeof(Timers), Timers.inst);
		AppConst.WebPort = port;
		AppConst.WebUrl = Url;
		AppConst.UpdateMode = true;
		// A chained assignment: all six flags end up false.
		AppConst.isHH = AppConst.isWeb = AppConst.DynamicUpdate = AppConst.isLoadFile = AppConst.DebugMode = AppConst.IsExceptionLog = false;
		// Every message is kept in logs, under the same lock that Count takes while searching the
		// list.
		Application.logMessageReceived = (s, st, type) => { lock (logs) logs.Add(s); };
		// Serves root/web. Files come from web/Windows, and the version request is answered from
		// web/version.txt.
		server = new Server.WebServer(port, root + "/web");
		server.Start();
	}

	public virtual void Dispose()
	{
		// Closing the listener makes GetContext throw in the server's Loop thread, which then
		// returns and ends.
		server.Stop();
	}

	/// <summary>
	/// With o null, resets the static fields of t; otherwise resets the instance fields of o.
	/// Dictionaries and lists are emptied in place, so even readonly ones end empty. Other fields
	/// are set to their default (0, false or null) unless they are readonly or const. Arrays are
	/// IList but are skipped by the second test, so they are set to null. A collection implementing
	/// neither IDictionary nor IList (a HashSet, say) is also set to null, or kept with its
	/// contents if readonly.
	/// </summary>
	static void Reset(Type t, object o)
	{
		foreach (FieldInfo f in t.GetFields((o == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public | BindingFlags.NonPublic))
		{
			object v = f.GetValue(o);
			if (v is IDictionary)
				((IDictionary)v).Clear();
			else if (v is IList && !(v is Array))
				((IList)v).Clear();
			else if (!f.IsInitOnly && !f.IsLiteral)
				f.SetValue(o, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		}
	}

	/// <summary>
	/// Binding port 0 lets the OS choose a free loopback port. The listener is stopped again at
	/// once, so the caller can bind that port itself.
	/// </summary>
	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int p = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return p;
	}

	protected string Url
	{
		// Ends in /Windows/ to match the web/Windows folder, so a file published as name is
		// fetched at Url + name.
		get { return "http://127.0.0.1:" + port + "/Windows/"; }
	}

	protected string Data
	{
		get { return Util.DataPath; }
	}

	protected void Write(string path, string text)
	{
		Write(path, Encoding.UTF8.GetBytes(text));
	}

	protected void Write(string path, byte[] data)
	{
		// The parent folders are made first because WriteAllBytes does not create them.
		Directory.CreateDirectory(Path.GetDirectoryName(root + "/" + path));
		File.WriteAllBytes(root + "/" + path, data);
	}

	// A bundle: a zip of "Unity path=text" entries.
	protected static byte[] Zip(params string[] entries)
	{
		MemoryStream ms = new MemoryStream();
		// The archive must be disposed before ms.ToArray, because only then is the zip's central
		// directory written; bytes taken earlier would not open as a zip.
		using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Create))
		{
			foreach (string e in entries)
			{
				// Splits on '=', so the text may not contain '=': only the part before a second
				// '=' would be written. "Assets/ui/Bag.bytes=bag" gives an entry
				// Assets/ui/Bag.bytes holding "bag", and "Assets/Prefabs/ui/Bag.prefab=" gives an
				// empty one.
				string[] kv = e.Split('=');
				using (StreamWriter w = new StreamWriter(z.CreateEntry(kv[0]).Open()))
					w.Write(kv[1]);
			}
		}
		return ms.ToArray();
	}

	// The game's files: Server.xml, luatemp, protos, fonts and the extra ones, under web/Windows with
	// their files.txt (first line "BundleVersion|<version>|<DownUrl>"), and Server.xml in StreamingAssets.
	protected Dictionary<string, byte[]> Publish(string version = "9.9_2_1", string bundleVersion = "1.0", params KeyValuePair<string, byte[]>[] extra)
	{
		// The same XML is written to StreamingAssets and also published as Server.xml; its WebUrl
		// is this test's server root.
		string xml = "<Server><ip>127.0.0.1</ip><port>1</port><WebUrl>http://127.0.0.1:" + port + "/</WebUrl></Server>";
		Write("Assets/StreamingAssets/comfig/Server.xml", xml);
		// WebServer answers the cmdid=1009 request with {"value": <this text>}, so this sets the
		// version the game sees.
		Write("web/version.txt", version);
		Write("Assets/Resources/Fonts/font.ttf", "");
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
		{
			{ "luatemp.bytes", Zip("Assets/LuaTemp/main.bytes=print(1)") },
			{ "protos.bytes", Zip("Assets/Resources/protos/login.bytes=message Login {}") },
			{ "Server.xml", Encoding.UTF8.GetBytes(xml) },
			{ "fonts.unity3d", Zip("Assets/Resources/Fonts/font.TTF=") },
		};
		// An extra entry with the name of a default file replaces it.
		foreach (KeyValuePair<string, byte[]> kv in extra)
			files[kv.Key] = kv.Value;
		// Lines after the header read name|md5|length. For luatemp.bytes that is the name, the md5
		// of its zip bytes, and their count, so the list matches exactly what is served.
		StringBuilder list = new StringBuilder("BundleVersion|" + bundleVersion + "|http://127.0.0.1/\n");
		foreach (KeyValuePair<string, byte[]> kv in files)
		{
			Write("web/Windows/" + kv.Key, kv.Value);
			list.Append(kv.Key + "|" + Util.md5Byte(kv.Value) + "|" + kv.Value.Length + "\n");
		}
		Write("web/Windows/files.txt", list.ToString());
		return files;
	}

	protected static KeyValuePair<string, byte[]> Entry(string name, byte[] data)
	{
		return new KeyValuePair<string, byte[]>(name, data);
	}

	// Starts the game as example/ does and runs frames until it has logged what is asked.
	protected void Start(string until = "OnResAllUpdateCom")
	{
		// The failure message lists every log line, so a start that stalls shows how far it got.
		GameObject main = new GameObject("Main");
		main.AddComponent<StageScript>();
		main.AddComponent<AppView>();
		Assert.True(Frames(() => Logged(until)), "not logged: " + until + "\n" + string.Join("\n", logs));
	}

	// A host for coroutines that starts nothing.
	protected static void Host()
	{
		GameObject g = new GameObject("Host");
		g.SetActive(false);
		AssetMgr.LoadMonoBehaviour = g.AddComponent<AppView>();
	}

	/// <summary>
	/// Checks until after each frame and sleeps 10 ms between frames, which lets request and socket
	/// threads progress. With the default of 500 that allows about five seconds. Returns false if
	/// until never holds, and callers wrap the call in Assert.True.
	/// </summary>
	protected static bool Frames(Func<bool> until, int max = 500)
	{
		for (int i = 0; i < max; i++)
		{
			MonoBehaviour.RunFrame();
			if (until())
				return true;
			Thread.Sleep(10);
		}
		return false;
	}

	protected bool Logged(string s)
	{
		return Count(s) > 0;
	}

	protected int Count(string s)
	{
		// Matches on substrings, so Logged("X") is also true for a longer message that contains X.
		lock (logs)
			return logs.Count(l => l.Contains(s));
	}
}
