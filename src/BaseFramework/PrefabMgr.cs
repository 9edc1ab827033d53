/*
 * Counts uses per path: AddRes adds one and may remember the loader. RemoveRes takes one away, and
 * when the count reaches zero it disposes that loader and calls AssetMgr.RemoveLoad. CreatePrefab
 * clones a remembered loader's GameObject, and ShowView parents views under one root GameObject
 * per layer, made on first use.
 */
using UnityEngine;

namespace BaseFramework
{
	public class PrefabMgr
	{
		//每个缓存路径的使用次数
		public static HashMap<string, int> ResMap = new HashMap<string, int>();
		private static HashMap<string, LoaderBytesVO> LoaderMap = new HashMap<string, LoaderBytesVO>();
		private static HashMap<string, GameObject> LayerMap = new HashMap<string, GameObject>();

		public static void AddRes(string path, LoaderBytesVO loader)
		{
			ResMap.Put(path, ResMap.Get(path) + 1);
			if (loader != null)
			{
				LoaderMap.Put(path, loader);
			}
		}

		//没人用了就释放
		public static void RemoveRes(string path)
		{
			if (!ResMap.ContainsKey(path))
			{
				return;
			}
			int count = ResMap.Get(path) - 1;
			if (count > 0)
			{
				ResMap.Put(path, count);
				return;
			}
			ResMap.Remove(path);
			//网上加载的不在AssetMgr的缓存里, 这里释放
			LoaderBytesVO loader = LoaderMap.Get(path);
			if (loader != null)
			{
				loader.Dispose();
			}
			LoaderMap.Remove(path);
			AssetMgr.RemoveLoad(path);
		}

		public static GameObject CreatePrefab(string path)
		{
			// Looks up AppConst.PrefabsPath + path, so with the default prefix
			// CreatePrefab("Hero") needs a loader added under "Prefabs/Hero" that holds a
			// GameObject.
			LoaderBytesVO loader = LoaderMap.Get(AppConst.PrefabsPath + path);
			return Object.Instantiate(loader.data as GameObject);
		}

		public static void AddChild(PrefabObject child, PrefabObject parent)
		{
			child.SetParent(parent);
		}

		public static void AddChild(GameObject child, GameObject parent)
		{
			child.transform.SetParent(parent.transform);
		}

		//放到层的根节点下
		public static void ShowView(PrefabObject view, string layer)
		{
			GameObject root = LayerMap.Get(layer);
			if (root == null)
			{
				root = new GameObject(layer);
				LayerMap.Put(layer, root);
			}
			view.SetParent(root);
		}
	}
}
