/*
 * Runs the start-up flow end to end against a published web folder. Each test publishes files and
 * a version answer, then runs Start or InitLoadFiles. It then checks the AppConst flags, the data
 * folder, the loader paths and the log lines the flow writes.
 */
using System.IO;
using System.Linq;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class StartUpTests : GameTest
{
	[Fact]
	public void StartReadsServerXmlAndTheVersionAnswer()
	{
		// With the answer 9.9_1_3, DynamicUpdate and isLoadFile stay on, isHH stays off, and
		// loginUiType takes the last part, 3.
		Publish("9.9_1_3");
		Start();
		Assert.Equal(Url, AppConst.WebUrl);
		Assert.Equal("127.0.0.1", AssetMgr.GetComfigXml("ip"));
		Assert.Equal("", AssetMgr.GetComfigXml("nothing"));
		Assert.False(AppConst.isHH);
		Assert.True(AppConst.DynamicUpdate && AppConst.isLoadFile);
		Assert.Equal(3, AppConst.loginUiType);
	}

	[Fact]
	public void VersionAnswerSetsReviewOrTurnsDynamicUpdateOff()
	{
		Publish(Application.version + "_1_3");
		// isHH is cleared first so the check below can only pass if InitLoadFiles sets it. The
		// answer arrives over later frames, so the test polls for it.
		AppConst.isHH = false;
		Host();
		AssetMgr.InitLoadFiles();
		Assert.True(Frames(() => AppConst.isHH));
		Assert.False(AppConst.DynamicUpdate);

		// The answer 9.9_2 turns both DynamicUpdate and isLoadFile off and leaves isHH unset.
		Write("web/version.txt", "9.9_2");
		AppConst.isHH = false;
		AppConst.DynamicUpdate = AppConst.isLoadFile = true;
		AssetMgr.InitLoadFiles();
		Assert.True(Frames(() => !AppConst.DynamicUpdate));
		Assert.False(AppConst.isLoadFile || AppConst.isHH);
	}

	[Fact]
	public void WebServerThatDoesNotAnswerShowsTheFailure()
	{
		Publish();
		// Nothing listens on a free port, so the version request fails and the loading window
		// stays up with a failure text.
		AppConst.WebPort = FreePort();
		Start("请求出错了");
		Assert.True(StaticLoadingResWin.instance.isShow);
		Assert.StartsWith("更新失败", StaticLoadingResWin.instance.failText);
	}

	[Fact]
	public void NativeUpdateDownloadsWhatChangedThenTheRest()
	{
		var files = Publish();
		Start();
		foreach (var kv in files)
			Assert.Equal(kv.Value, File.ReadAllBytes(Data + kv.Key));
		Assert.True(File.Exists(Data + "files-temp.txt"));
		int xml = logs.FindIndex(l => l.StartsWith("load Xml"));
		// Exactly three downloads run before Xml loading starts, and fonts.unity3d is requested
		// only after the AssetMgr init log.
		Assert.Equal(3, logs.Take(xml).Count(l => l.StartsWith("正在下载文件")));
		Assert.True(logs.FindIndex(l => l.Contains("fonts.unity3d?v")) > logs.FindIndex(l => l.StartsWith("AssetMgr init")));
		Assert.Equal("print(1)", AssetMgr.GetWWWLua("main").text);

		// A second start downloads nothing, a changed local file alone downloads again.
		logs.Clear();
		AssetMgr.isLuaUpdate = false;
		Start();
		Assert.False(Logged("正在下载文件"));
		// Changing protos.bytes and deleting files-temp.txt makes the next start fetch just that
		// one file, which restores the published bytes.
		File.WriteAllText(Data + "protos.bytes", "changed");
		File.Delete(Data + "files-temp.txt");
		logs.Clear();
		AssetMgr.isLuaUpdate = false;
		Start();
		Assert.Equal(1, Count("正在下载文件"));
		Assert.Equal(files["protos.bytes"], File.ReadAllBytes(Data + "protos.bytes"));
	}

	[Fact]
	public void DownloadWhoseMd5DiffersStops()
	{
		Publish();
		// The served protos.bytes no longer matches what was published for it, so the update
		// stops. Even after 20 more frames there is no completion log and no files-temp.txt.
		Write("web/Windows/protos.bytes", "other");
		Start("更新失败");
		Frames(() => false, 20);
		Assert.False(Logged("OnResAllUpdateCom"));
		Assert.False(File.Exists(Data + "files-temp.txt"));
	}

	[Fact]
	public void NewerBundleVersionOrMobileDataDownloadsNothing()
	{
		// a lower part decides, the later parts do not matter
		Application.version = "2.3.1";
		foreach (string v in new[] { "2.4.0", "2.3.2" })
		{
			logs.Clear();
			Publish("9.9_2_1", v);
			Start("版本号不对应");
		}
		Assert.Equal(StaticLoadingResWin.instance, GameFGUI.front);

		logs.Clear();
		// 2.2.5 is lower, so the bundle check passes. On carrier data the start waits, shows the
		// summed size of every published file and downloads nothing.
		var files = Publish("9.9_2_1", "2.2.5");
		Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		Start("使用移动网络");
		Frames(() => false, 20);
		Assert.Equal(Util.CountSize(files.Values.Sum(b => b.Length)), StaticLoadingResWin.instance.sizeText);
		Assert.False(Logged("正在下载文件"));
	}

	[Fact]
	public void PathOutsideTheDataFolderIsRefused()
	{
		Publish();
		// A files.txt entry that climbs out of the data folder is logged as invalid, and nothing
		// is written outside it.
		File.AppendAllText(root + "/web/Windows/files.txt", "../x|0|1\n");
		Start();
		Assert.True(Logged("files.txt中的路径无效==../x"));
		Assert.False(File.Exists(root + "/x"));
	}

	[Fact]
	public void WebStartLoadsFromTheWebWithMd5Versions()
	{
		var files = Publish();
		AppConst.isWeb = true;
		// With the Resources font removed, the default font name still ends up as font, and the
		// web start creates no data folder.
		File.Delete(root + "/Assets/Resources/Fonts/font.ttf");
		Start();
		Assert.Equal(Url + "fonts.unity3d?v=" + Util.md5Byte(files["fonts.unity3d"]), StaticLoadingWin.instance.loader.resPath);
		Assert.Equal(Url + "protos.bytes?v=" + Util.md5Byte(files["protos.bytes"]), LoadingWin.instance.loader.resPath);
		Assert.Equal("font", UIConfig.defaultFont);
		Assert.False(Directory.Exists(Data));

		// a Server.xml that fails to load, or that files.txt lacks, does not stop the start
		File.Delete(root + "/web/Windows/Server.xml");
		// The first pass serves no Server.xml although files.txt lists it. The second pass runs
		// after that line is removed from files.txt.
		for (int i = 0; i < 2; i++)
		{
			logs.Clear();
			AssetMgr.isLuaUpdate = false;
			Start();
			File.WriteAllLines(root + "/web/Windows/files.txt", File.ReadAllLines(root + "/web/Windows/files.txt").Where(l => !l.StartsWith("Server.xml")));
		}
		Assert.False(Logged("加载网络Server.xml出错"));
	}

	[Fact]
	public void ReviewStartLoadsFromStreamingAssets()
	{
		var files = Publish(Application.version + "_2_1");
		foreach (var kv in files)
			Write("Assets/StreamingAssets/" + kv.Key, kv.Value);
		File.Copy(root + "/web/Windows/files.txt", root + "/Assets/StreamingAssets/files.txt");
		Start();
		Assert.True(AppConst.isHH);
		Assert.StartsWith("file://", StaticLoadingWin.instance.loader.resPath);
		Assert.Equal("print(1)", AssetMgr.GetWWWLua("main").text);
	}

	[Fact]
	public void DynamicUpdateReadsAMatchingLocalCopy()
	{
		var files = Publish("9.9_1_0");
		// A local luatemp.bytes matching the published one is read from the data folder, while a
		// stale protos.bytes is neither read nor kept.
		Write("data/luatemp.bytes", files["luatemp.bytes"]);
		Write("data/protos.bytes", "stale");
		Start();
		Assert.True(Logged("LoadDataPath==" + Data + "luatemp.bytes"));
		Assert.False(Logged("LoadDataPath==" + Data + "protos.bytes"));
		Assert.False(File.Exists(Data + "protos.bytes"));
		Assert.Equal("message Login {}", System.Text.Encoding.UTF8.GetString(AssetMgr.GetWWWProto("protos/login")));
		Assert.False(File.Exists(Data + "files-temp.txt"));

		// a native start after it downloads what the data folder lacks
		Write("web/version.txt", "9.9_2_1");
		AssetMgr.isLuaUpdate = false;
		logs.Clear();
		Start();
		Assert.Equal(files["protos.bytes"], File.ReadAllBytes(Data + "protos.bytes"));
	}
}
