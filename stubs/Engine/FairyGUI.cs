// Stand-in for the FairyGUI library: objects, components, loaders, textures and Timers.
// Timers is ticked by the frame (MonoBehaviour.RunFrame) and may be called from any thread.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
	public delegate void TimerCallback(object param);

	public class UIConfig
	{
		public static string defaultFont = "";
	}

	public class NTexture
	{
		public Texture nativeTexture;

		public NTexture(Texture texture)
		{
			nativeTexture = texture;
		}
	}

	public class Container
	{
		public GameObject gameObject = new GameObject("Container");
	}

	public class GObject
	{
		public GComponent parent;
		public bool visible = true;

		//离开父组件
		public virtual void Dispose()
		{
			// Only detaches from the parent, so the object stays usable, whereas FairyGUI's
			// Dispose also destroys its display object.
			if (parent != null)
			{
				parent.children.Remove(this);
				parent = null;
			}
		}
	}

	public class GComponent : GObject
	{
		internal List<GObject> children = new List<GObject>();
		public Container container = new Container();

		public int numChildren
		{
			get { return children.Count; }
		}

		public GObject GetChildAt(int index)
		{
			return children[index];
		}

		public GObject AddChild(GObject child)
		{
			child.Dispose();
			child.parent = this;
			children.Add(child);
			return child;
		}
	}

	public class GLoader : GObject
	{
		public NTexture texture;
	}

	public class GImage : GObject
	{
		public NTexture texture;
	}

	public class Timers
	{
		class Item
		{
			public float interval;
			public int repeat;
			public object param;
			public float elapsed;
		}

		public static readonly Timers inst = new Timers();
		private Dictionary<TimerCallback, Item> items = new Dictionary<TimerCallback, Item>();

		//repeat为0时一直执行
		public void Add(float interval, int repeat, TimerCallback callback, object callbackParam = null)
		{
			lock (items)
			{
				items[callback] = new Item { interval = interval, repeat = repeat, param = callbackParam };
			}
		}

		public void AddUpdate(TimerCallback callback)
		{
			Add(0, 0, callback);
		}

		public void Remove(TimerCallback callback)
		{
			lock (items)
			{
				items.Remove(callback);
			}
		}

		internal void Update(float deltaTime)
		{
			List<KeyValuePair<TimerCallback, Item>> list;
			lock (items)
			{
				list = new List<KeyValuePair<TimerCallback, Item>>(items);
			}
			foreach (KeyValuePair<TimerCallback, Item> kv in list)
			{
				Item t = kv.Value;
				lock (items)
				{
					Item cur;
					if (!items.TryGetValue(kv.Key, out cur) || cur != t)
					{
						continue;
					}
					t.elapsed += deltaTime;
					if (t.elapsed < t.interval)
					{
						continue;
					}
					t.elapsed = 0;
					if (t.repeat > 0 && --t.repeat == 0)
					{
						items.Remove(kv.Key);
					}
				}
				try
				{
					kv.Key(t.param);
				}
				catch (System.Exception e)
				{
					Debug.LogError(e);
				}
			}
		}
	}
}
