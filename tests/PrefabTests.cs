/*
 * Tests BasePrefab windows and the helpers around them. Bag loads two dependency bundles and its
 * own prefab, and the tests check load order and hook order, sharing between windows, and release
 * through the reference counts in PrefabMgr.ResMap. Several checks cover disposing a window while
 * its loading window is still up: nothing loaded so far may stay held. The other tests cover
 * windows given a ready object, window timers, child lookup and caching, PrefabObject's transform
 * helpers and raycast, and GameObjectUtils on both GameObjects and FairyGUI components.
 */
using System.Collections.Generic;
using System.Linq;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class PrefabTests : GameTest
{
	class Win : BasePrefab
	{
		/// <summary>
		/// Records the order of hook calls, which the tests compare as a sequence.
		/// </summary>
		public List<string> calls = new List<string>();

		protected override void InitUI()
		{
			calls.Add("InitUI");
		}

		protected override void OnShown()
		{
			calls.Add("OnShown");
		}
	}

	class Bag : Win
	{
		public Bag()
		{
			SetPath("ui/Bag");
			AddPrefab("ui/Dep1");
			AddPrefab("ui/Dep2");
			// Dep1 is added twice. The first test sees three loads in all and counts of 1 in
			// ResMap, so the repeat is neither loaded nor counted again.
			AddPrefab("ui/Dep1");
			// The test expects the window to be placed under an object named after this layer.
			layer = "Window";
		}
	}

	void PublishBag()
	{
		Publish("9.9_2_1", "1.0", Entry("prefabs@ui@dep1.unity3d", Zip("Assets/Prefabs/ui/Dep1.prefab=")),
			Entry("prefabs@ui@dep2.unity3d", Zip("Assets/Prefabs/ui/Dep2.prefab=")), Entry("prefabs@ui@bag.unity3d", Zip("Assets/Prefabs/ui/Bag.prefab=")));
		Start();
	}

	[Fact]
	public void WindowLoadsShowsHidesAndReleasesItsPrefabs()
	{
		PublishBag();
		Bag w = new Bag();
		// isWeb is off here, so everything happens inside ShowData: InitUI, then OnShown, then the
		// callback.
		w.ShowData(1, () => w.calls.Add("com"));
		string[] loads = logs.Where(l => l.Contains("LoadDataPath==" + Data + "prefabs")).ToArray();
		Assert.Equal(new[] { "dep1", "dep2", "bag" }, loads.Select(l => l.Split('@')[2].Split('.')[0]));
		Assert.Equal(new[] { "InitUI", "OnShown", "com" }, w.calls);
		Assert.Same(w.transform, w.ui.transform.parent);
		Assert.Equal("Bag", w.gameObject.name);
		Assert.Equal("Window", w.transform.parent.gameObject.name);
		w.Show();
		w.ShowData(2, () => w.calls.Add("com"));
		// InitUI runs once only. A later Show runs OnShown alone, and a later ShowData runs
		// OnShown and then its callback.
		Assert.Equal("InitUI OnShown com OnShown OnShown com", string.Join(" ", w.calls));
		w.Hide();
		Assert.False(w.visible);

		Bag other = new Bag();
		other.Show();
		// A second Bag must reuse what the first one loaded: the count of load lines stays at
		// three.
		Assert.Equal(3, logs.Count(l => l.Contains("LoadDataPath==" + Data + "prefabs")));
		GameObject ui = w.ui.gameObject;
		w.Dispose();
		Assert.True(ui == null);
		// After w is disposed, other still holds each of the three entries once. Only its Dispose
		// empties ResMap.
		Assert.Equal(new[] { 1, 1, 1 }, PrefabMgr.ResMap.Values);
		Assert.True(other.ui.gameObject != null);
		other.Dispose();
		Assert.Empty(PrefabMgr.ResMap);
	}

	[Fact]
	public void LoadingWindowShowsProgressAndDisposeWhileLoadingReleases()
	{
		PublishBag();
		// Loading now runs over frames. Right after Show, the test expects the loading window
		// shown with value 3 (Bag has three distinct prefabs) and index 1. Once the UI exists it
		// expects index 2, with the loading window disposed and hidden.
		AppConst.isWeb = true;
		Bag w = new Bag { isShowLoading = true, loadingWin = new LuaLoadingWin() };
		w.Show();
		Assert.True(w.loadingWin.isShow);
		Assert.Equal(3, w.loadingWin.value);
		Assert.Equal(1, w.loadingWin.index);
		Assert.True(Frames(() => w.ui != null));
		Assert.Equal(2, w.loadingWin.index);
		Assert.True(w.loadingWin.isDispose && !w.loadingWin.isShow);
		// The loader is kept so the test can check that Dispose clears its data.
		LoaderBytesVO bag = w.loadingWin.loader;
		w.Dispose();
		Assert.Null(bag.data);

		// Disposed before any frame has run. The test waits for the loading window to hide, then
		// expects ResMap empty and no UI built.
		Bag late = new Bag { isShowLoading = true, loadingWin = new LuaLoadingWin() };
		late.Show();
		late.Dispose();
		Assert.True(Frames(() => !late.loadingWin.isShow));
		Assert.Empty(PrefabMgr.ResMap);
		Assert.Null(late.ui);
		// disposed while the second entry or its own prefab loads: the entries added before go too
		foreach (int added in new[] { 1, 2 })
		{
			Bag mid = new Bag { isShowLoading = true, loadingWin = new LuaLoadingWin() };
			mid.Show();
			// A ResMap count of 1 or 2 shows how many dependencies had finished when Dispose came.
			Assert.True(Frames(() => PrefabMgr.ResMap.Count == added));
			mid.Dispose();
			Assert.True(Frames(() => !mid.loadingWin.isShow));
			Assert.Empty(PrefabMgr.ResMap);
		}
	}

	[Fact]
	public void SetPrefabShowsAnObjectWithoutLoading()
	{
		GameObject panel = new GameObject("Panel");
		Win w = new Win();
		// A ready object means nothing to load: Show acts at once, and the empty log shows that
		// nothing was fetched.
		w.SetPrefab(panel);
		w.Show();
		Assert.Same(panel, w.ui.gameObject);
		Assert.Equal(new[] { "InitUI", "OnShown" }, w.calls);
		Assert.True(w.visible);
		Assert.Empty(logs);
	}

	[Fact]
	public void TimersRunUntilRemovedOrDisposed()
	{
		Win w = new Win();
		w.SetPrefab(new GameObject("Panel"));
		int update = 0, timer = 0, once = 0, kept = 0;
		TimerCallback up = p => update++;
		w.AddUpdate(up);
		w.AddTimer(0.1f, 2, p => timer++);
		w.SetTimerOut(0.1f, p => once++);
		w.AddTimer(0.1f, 0, p => kept++);
		// Each RunFrame advances 0.1 s, so four frames give update 4, the two-repeat timer 2, the
		// one-shot 1, and the repeat-0 timer 4 (repeat 0 means it never runs out).
		for (int i = 0; i < 4; i++)
			MonoBehaviour.RunFrame(0.1f);
		Assert.Equal(new[] { 4, 2, 1, 4 }, new[] { update, timer, once, kept });
		// Removing the update callback stops it, so update stays at 4 on the next frame.
		w.RemoveTimer(up);
		MonoBehaviour.RunFrame(0.1f);
		Assert.Equal(4, update);
		w.Dispose();
		MonoBehaviour.RunFrame(0.1f);
		Assert.Equal(5, kept);
	}

	[Fact]
	public void ChildrenAreFoundDestroyedAndAdded()
	{
		// Prefabs come from Resources, so Show loads and builds at once.
		AppConst.UpdateMode = false;
		foreach (string n in new[] { "Bag", "Dep1", "Dep2" })
			Write("Assets/Resources/Prefabs/ui/" + n + ".prefab", "");
		Bag w = new Bag();
		GameObject early = new GameObject("early");
		// Before Show there is no UI, so the child goes under the window's own transform; after
		// Show, AddChild puts children under ui.
		w.AddChild(early);
		Assert.Same(w.transform, early.transform.parent);
		w.Show();
		GameObject a = new GameObject("a");
		new GameObject("b").transform.SetParent(a.transform);
		w.AddChild(new PrefabObject(a));
		Assert.Same(w.ui.transform, a.transform.parent);

		// The path is relative to ui. The same wrapper is returned while its object lives, a
		// missing name gives null, and DestroyChild removes both the object and the cached
		// wrapper.
		PrefabObject b = w.GetChild("a/b");
		Assert.Equal("b", b.gameObject.name);
		Assert.Same(b, w.GetChild("a/b"));
		Assert.Null(w.GetChild("none"));
		w.DestroyChild("a/b");
		Assert.True(b.gameObject == null);
		Assert.Null(w.GetChild("a/b"));
		// destroyed another way: null, then a fresh wrapper for a new child of that name
		new GameObject("b").transform.SetParent(a.transform);
		Assert.NotNull(w.GetChild("a/b"));
		// Destroying a's children directly leaves a cached wrapper for a dead object. GetChild
		// must report null for it, and then wrap the new b2.
		GameObjectUtils.DisposePrefabChildren(a);
		Assert.Null(w.GetChild("a/b"));
		GameObject b2 = new GameObject("b");
		b2.transform.SetParent(a.transform);
		Assert.Same(b2, w.GetChild("a/b").gameObject);
	}

	[Fact]
	public void PrefabObjectMovesTurnsScalesAndFinds()
	{
		PrefabObject p = new PrefabObject();
		p.CreatePrefab("Hero");
		p.SetLocalPosition(1, 2, 3);
		// Only x changes: (1,2,3) becomes (5,2,3).
		p.SetLocalPositionX(5);
		Assert.Equal(new Vector3(5, 2, 3), p.transform.localPosition);
		p.SetLocalRotation(-30, 10, 0);
		p.SetLocalRotationZ(45);
		// localEulerAngles gives angles in 0 to 360, so -30 reads back as 330. SetLocalRotationZ
		// changes z only.
		Assert.Equal(new Vector3(330, 10, 45), p.transform.localEulerAngles);
		p.transform.localScale = new Vector3(2, 2, 2);
		// The scale is multiplied, not set: 2 × 0.5 = 1 on each axis.
		p.SetAllScale(0.5f);
		Assert.Equal(new Vector3(1, 1, 1), p.transform.localScale);

		PrefabObject child = new PrefabObject(new GameObject("c"));
		child.SetParent(p);
		// On PrefabObject, GetChild and GetChildAt return GameObjects. With one child, index 1 is
		// out of range and throws.
		Assert.Same(child.gameObject, p.GetChild("c"));
		Assert.Same(child.gameObject, p.GetChildAt(0));
		Assert.Throws<System.ArgumentOutOfRangeException>(() => p.GetChildAt(1));
		child.visible = false;
		Assert.False(child.isShow);

		Assert.Null(p.GetAnimation());
		Assert.Null(p.GetNavMeshAgent());
		Assert.Same(p.gameObject.AddComponent<NavMeshAgent>(), p.GetNavMeshAgent());
		// p sits at (5,2,3) with scale 1, and the child is at its origin, so a sphere collider of
		// Unity's default radius 0.5 is met 0.5 before z = 3. The ray from (5,2,0) along +z
		// therefore hits at distance 2.5. The child is shown again first because it was hidden
		// above.
		Ray ray = new Ray(new Vector3(5, 2, 0), new Vector3(0, 0, 1));
		Assert.Null(p.IsRaycast(ray));
		child.gameObject.AddComponent<SphereCollider>();
		child.visible = true;
		Assert.Equal(2.5f, ((RaycastHit)p.IsRaycast(ray)).distance);

		GameObject old = p.gameObject;
		// InitPrefab with a new object destroys the one it held.
		p.InitPrefab(new GameObject("New"));
		Assert.True(old == null);
		p.Destroy();
		Assert.True(p.gameObject == null);
	}

	[Fact]
	public void GameObjectUtilsWorkOnObjectsAndComponents()
	{
		GameObject root = new GameObject("root");
		GameObject c0 = new GameObject("c0"), c1 = new GameObject("c1");
		c0.transform.SetParent(root.transform);
		c1.transform.SetParent(root.transform);
		Assert.Same(c1, GameObjectUtils.GetChildObject(root, "c1"));
		Assert.Null(GameObjectUtils.GetChildObject(root, "none"));
		GameObjectUtils.SetPrefabChildrenVisible(root, false);
		Assert.False(c0.activeSelf || c1.activeSelf);
		GameObjectUtils.SetPrefabPos(c0, 1, 2, 3);
		GameObjectUtils.SetPrefabPosX(c0, 7);
		Assert.Equal(new Vector3(7, 2, 3), c0.transform.localPosition);

		// c0 has no Animator, so nothing is checked there beyond the call not failing; c1's
		// Animator must end in state "run".
		GameObjectUtils.PlayAnimator(c0, "run");
		GameObjectUtils.PlayAnimator(c1.AddComponent<Animator>().gameObject, "run");
		Assert.True(c1.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("run"));
		// With no Animation component, PlayAnimation logs "找不到Animation" instead.
		GameObjectUtils.PlayAnimation(c0, "jump");
		Assert.True(Logged("找不到Animation"));
		GameObjectUtils.PlayAnimation(c1.AddComponent<Animation>().gameObject, "jump");
		Assert.True(c1.GetComponent<Animation>().IsPlaying("jump"));
		// "Color" with 1, 0.5, 0 must end up as the material's _Color, so the helper adds the
		// leading underscore.
		GameObjectUtils.SetFilter(c1.AddComponent<Renderer>().gameObject, "Color", 1, 0.5f, 0);
		Assert.Equal(new Color(1, 0.5f, 0), c1.GetComponent<Renderer>().material.GetColor("_Color"));
		// The test expects the children gone as soon as the call returns: childCount is 0 and c0
		// already compares equal to null.
		GameObjectUtils.DisposePrefabChildren(root);
		Assert.Equal(0, root.transform.childCount);
		Assert.True(c0 == null);

		GComponent com = new GComponent();
		GObject g = com.AddChild(new GObject());
		com.AddChild(new GImage());
		GameObjectUtils.SetChildrenVisible(com, false);
		Assert.False(g.visible || com.GetChildAt(1).visible);
		com.container.gameObject.transform.localPosition = new Vector3(3, 4, 0);
		// Only z is set: (3,4,0) becomes (3,4,500).
		GameObjectUtils.SetLayerToFGui(com);
		Assert.Equal(new Vector3(3, 4, 500), com.container.gameObject.transform.localPosition);
		// Removing the children also clears each one's parent.
		GameObjectUtils.DisposeChildren(com);
		Assert.Equal(0, com.numChildren);
		Assert.Null(g.parent);
	}
}
