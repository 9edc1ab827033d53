using System.Collections.Generic;
using System.Text;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class AssetTests : GameTest
{
	/// <summary>
	/// Set only by Got, so it stays null until a load's callback has run; tests that load from the
	/// web poll it across frames.
	/// </summary>
	LoaderBytesVO got;

	void Got(LoaderBytesVO loader)
	{
		got = loader;
	}

	/// <summary>
	/// Uses app version 9.9_2_1 and bundle version 1.0. Start then runs frames until
	/// OnResAllUpdateCom is logged, so the extra bundles are in place before the test loads
	/// anything.
	/// </summary>
	void StartWith(params KeyValuePair<string, byte[]>[] extra)
	{
		Publish("9.9_2_1", "1.0", extra);
		Start();
	}

	[Fact]
	public void LoadAssetBundleFromResourcesOrTheDataFolder()
	{
		// An empty file is enough for a prefab in Resources. With UpdateMode off, the test expects
		// the callback to have run before LoadAssetBundle returns, because got is read with no
		// frames in between.
		Write("Assets/Resources/Prefabs/ui/Bag.prefab", "");
		AppConst.UpdateMode = false;
		AssetMgr.LoadAssetBundle("Prefabs/ui/Bag", Got, typeof(GameObject));
		Assert.Equal("Bag", (got.data as GameObject).name);

		AppConst.UpdateMode = true;
		// The zip entry with nothing after '=' holds an empty prefab, and the test expects the
		// loaded object to be named after it (Bag).
		StartWith(Entry("prefabs@ui@bag.unity3d", Zip("Assets/Prefabs/ui/Bag.prefab=")));
		LoaderBytesVO first = AssetMgr.LoadAssetBundle("Prefabs/ui/Bag", null, typeof(GameObject));
		Assert.Equal("Bag", (first.data as GameObject).name);
		// A second load of the same path must give back the same LoaderBytesVO. RemoveLoad must
		// clear its data and drop it from the cache, so the next load builds a new one.
		Assert.Same(first, AssetMgr.LoadAssetBundle("Prefabs/ui/Bag", null, typeof(GameObject)));
		AssetMgr.RemoveLoad("Prefabs/ui/Bag");
		Assert.Null(first.data);
		Assert.NotSame(first, AssetMgr.LoadAssetBundle("Prefabs/ui/Bag", null, typeof(GameObject)));

		// A path that has no bundle returns null and logs the message below, with the path at its
		// end.
		Assert.Null(AssetMgr.LoadAssetBundle("Prefabs/ui/None"));
		Assert.True(Logged("找不到AssetBundle: Prefabs/ui/None"));
	}

	[Fact]
	public void LoadAssetBundleFromTheWebAndLoadScene()
	{
		StartWith(Entry("prefabs@ui@bag.unity3d", Zip("Assets/Prefabs/ui/Bag.prefab=")), Entry("scenes@main.unity3d", Zip("Assets/Scenes/Main.unity=")));
		// With isWeb set, the bundle comes over HTTP from the local server, so the callback
		// arrives in a later frame.
		AppConst.isWeb = true;
		AssetMgr.LoadAssetBundle("Prefabs/ui/Bag", Got, typeof(GameObject));
		Assert.True(Frames(() => got != null));
		Assert.Equal("Bag", (got.data as GameObject).name);

		string scene = null;
		AssetMgr.LoadScene("Main", null, s => scene = s);
		Assert.True(Frames(() => scene != null));
		Assert.Equal("Main", scene);
	}

	[Fact]
	public void LoadResKeepsOnePackageUntilRemoved()
	{
		StartWith(Entry("ui@bag.unity3d", Zip("Assets/ui/Bag.bytes=bag")));
		List<string> done = new List<string>();
		// Both calls for the same path run their callback, and each gets the path. GetRes must
		// then hold one entry whose data is the AssetBundle itself.
		AssetMgr.LoadRes("ui/Bag", done.Add);
		AssetMgr.LoadRes("ui/Bag", done.Add);
		Assert.Equal(new[] { "ui/Bag", "ui/Bag" }, done);
		AssetBundle ab = AssetMgr.GetRes("ui/Bag").data as AssetBundle;
		Assert.Equal("bag", ab.LoadAsset<TextAsset>("Assets/ui/Bag.bytes").text);
		AssetMgr.RemoveResLoad("ui/Bag");
		Assert.Null(AssetMgr.GetRes("ui/Bag"));
		// Compared with == rather than Assert.Null, because UnityEngine.Object's == reports a
		// destroyed object as null even though the reference is still set. This shows that
		// RemoveResLoad unloads the bundle.
		Assert.True(ab == null);
	}

	[Fact]
	public void LoadModelDownloadsOnceForCallsMadeWhileLoading()
	{
		StartWith(Entry("hero.unity3d", Zip("Assets/Models/hero.prefab=")));
		List<LoaderBytesVO> done = new List<LoaderBytesVO>();
		// Both calls come before any frame has run, so neither callback can have run yet. The test
		// expects one shared download: both callbacks get the same LoaderBytesVO.
		AssetMgr.LoadModel("hero.unity3d", done.Add);
		AssetMgr.LoadModel("hero.unity3d", done.Add);
		Assert.Empty(done);
		Assert.True(Frames(() => done.Count == 2));
		Assert.Same(done[0], done[1]);
		Assert.Equal("hero", (done[0].data as GameObject).name);
		// Once the model is loaded, a further call answers at once with the cached object, since
		// no frame runs before done[2] is read.
		AssetMgr.LoadModel("hero.unity3d", done.Add);
		Assert.Same(done[0], done[2]);

		// ClearModel empties the cache, so the next load downloads again and hands back a new
		// object.
		AssetMgr.ClearModel();
		AssetMgr.LoadModel("hero.unity3d", done.Add);
		Assert.True(Frames(() => done.Count == 4));
		Assert.NotSame(done[0], done[3]);
	}

	[Fact]
	public void LoadAndSetSpriteSetsImageLoaderAndGImage()
	{
		StartWith(Entry("icon.unity3d", Zip("Assets/Icons/icon.png=")), Entry("map.unity3d", Zip("Assets/Scenes/Map.unity=")));
		// Covers three kinds of target. A UI Image gets overrideSprite, a GLoader gets texture,
		// and a GImage gets a texture whose nativeTexture must be a Texture2D.
		UnityEngine.UI.Image image = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
		GLoader loader = new GLoader();
		GImage gimage = new GImage();
		AssetMgr.LoadAndSetSprite("icon.unity3d", image);
		AssetMgr.LoadAndSetSprite("icon.unity3d", loader);
		AssetMgr.LoadAndSetSprite("icon.unity3d", gimage);
		Assert.True(Frames(() => image.overrideSprite != null && loader.texture != null && gimage.texture != null));
		Assert.IsType<Texture2D>(gimage.texture.nativeTexture);
		Assert.Equal("icon", image.overrideSprite.name);

		UnityEngine.UI.Image other = new GameObject("Other").AddComponent<UnityEngine.UI.Image>();
		// map.unity3d holds a scene, not an image. The test expects the load to log the
		// not-a-Sprite message for that bundle and to leave the Image's overrideSprite unset.
		AssetMgr.LoadAndSetSprite("map.unity3d", other);
		Assert.True(Frames(() => Logged("map.unity3d_不是Sprite类型_")));
		Assert.Null(other.overrideSprite);
	}

	[Fact]
	public void ScriptsProtocolsAndFontsAreReadFromTheirBundles()
	{
		// Only the default files are published. main comes from the Assets/LuaTemp entry of
		// luatemp.bytes, the proto comes from protos.bytes, and the font comes from fonts.unity3d.
		StartWith();
		Assert.Equal("print(1)", AssetMgr.GetWWWLua("main").text);
		Assert.Equal("message Login {}", Encoding.UTF8.GetString(AssetMgr.GetWWWProto("protos/login")));
		Write("Assets/Resources/protos/login.bytes", "debug");
		// With DebugMode on, the file under Assets/Resources must win over the bundle, so the same
		// call now returns "debug".
		AppConst.DebugMode = true;
		Assert.Equal("debug", Encoding.UTF8.GetString(AssetMgr.GetWWWProto("protos/login")));
		Assert.Equal("font", AssetMgr.GetFonts("font").name);
	}
}
