// Stand-in for the Unity engine: assets, Resources and AssetBundles.
// Resources reads Assets/Resources under the working folder; an AssetBundle is a zip whose entries are
// assets under their Unity paths (Assets/LuaTemp/main.bytes). One rule makes an asset from a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes;

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}

	public class Font : Object
	{
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Sprite : Object
	{
		public Texture2D texture;
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Path.GetFullPath("Assets/Resources"), Path.GetDirectoryName(path));
			if (Directory.Exists(dir))
			{
				// Returns the first non-.meta file with that name, whatever its extension, and
				// builds it as the asked type, while Unity's Resources.Load returns only an asset
				// of that type.
				foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
				{
					if (!file.EndsWith(".meta"))
					{
						return MakeAsset(file, File.ReadAllBytes(file), systemTypeInstance);
					}
				}
			}
			return null;
		}

		//按要的类型, 否则按扩展名生成资源
		internal static Object MakeAsset(string path, byte[] bytes, Type type)
		{
			string ext = Path.GetExtension(path).ToLower();
			if (type == null || type == typeof(Object) || !typeof(Object).IsAssignableFrom(type))
			{
				// A .prefab becomes an empty GameObject, and a .png or .jpg becomes a Sprite with
				// a blank texture; the file's bytes are used only for TextAsset, unlike Unity,
				// which builds the saved content.
				type = ext == ".prefab" ? typeof(GameObject) : ext == ".ttf" ? typeof(Font) : ext == ".png" || ext == ".jpg" ? typeof(Sprite) : typeof(TextAsset);
			}
			string name = Path.GetFileNameWithoutExtension(path);
			Object o;
			if (type == typeof(GameObject))
			{
				o = new GameObject(name);
			}
			else if (type == typeof(Sprite))
			{
				o = new Sprite { texture = new Texture2D() };
			}
			else if (type == typeof(TextAsset))
			{
				o = new TextAsset { bytes = bytes };
			}
			else
			{
				o = (Object)Activator.CreateInstance(type);
			}
			o.name = name;
			return o;
		}
	}

	public class AssetBundle : Object
	{
		private Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static AssetBundle LoadFromFile(string path)
		{
			return LoadFromMemory(File.ReadAllBytes(path));
		}

		//不是zip时返回null
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			AssetBundle ab = new AssetBundle();
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary)))
				{
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open())
						{
							s.CopyTo(ms);
						}
						ab.entries[e.FullName] = ms.ToArray();
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("AssetBundle数据无效");
				return null;
			}
			return ab;
		}

		public bool isStreamedSceneAssetBundle
		{
			get
			{
				foreach (string k in entries.Keys)
				{
					if (k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				return false;
			}
		}

		public T LoadAsset<T>(string n) where T : Object
		{
			return LoadAsset(n, typeof(T)) as T;
		}

		public Object LoadAsset(string n, Type type)
		{
			Object o;
			if (!loaded.TryGetValue(n, out o) && entries.ContainsKey(n))
			{
				o = Resources.MakeAsset(n, entries[n], type);
				loaded[n] = o;
			}
			return o;
		}

		public Object[] LoadAllAssets()
		{
			List<Object> list = new List<Object>();
			foreach (string k in entries.Keys)
			{
				list.Add(LoadAsset(k, null));
			}
			return list.ToArray();
		}

		//卸载后取不到资源; unloadAllLoadedObjects时销毁已取出的资源
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in loaded.Values)
				{
					Destroy(o);
				}
			}
			entries.Clear();
			loaded.Clear();
			destroyed = true;
		}
	}
}
