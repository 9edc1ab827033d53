// Stand-in for the Unity engine: objects, GameObjects, components and transforms.
// Plain: it keeps what it is given, so the project's code runs and its results can be read back.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		//销毁后离开父节点, 并与null相等
		public static void Destroy(Object obj)
		{
			// Destroys at once, where Unity waits until the end of the frame, so here the object
			// already equals null on the next line.
			if (obj != null)
			{
				obj.OnDestroy();
			}
		}

		internal virtual void OnDestroy()
		{
			destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component).gameObject;
			g.transform.root.gameObject.sceneName = "DontDestroyOnLoad";
		}

		//复制整个节点树
		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject g = original as GameObject ?? (original as Component).gameObject;
			GameObject copy = Copy(g, null);
			copy.name = g.name + "(Clone)";
			return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
		}

		private static GameObject Copy(GameObject g, Transform parent)
		{
			GameObject copy = new GameObject(g.name);
			copy.SetActive(g.activeSelf);
			copy.transform.SetParent(parent);
			copy.transform.localPosition = g.transform.localPosition;
			copy.transform.localRotation = g.transform.localRotation;
			copy.transform.localScale = g.transform.localScale;
			for (int i = 1; i < g.components.Count; i++)
			{
				// These are shallow copies: references to other objects in the original tree are
				// not redirected to the copy as in Unity. A MonoBehaviour cloned after its Start
				// keeps started set, so its Start never runs here.
				copy.Attach((Component)g.components[i].MemberwiseClone());
			}
			for (int i = 0; i < g.transform.childCount; i++)
			{
				Copy(g.transform.GetChild(i).gameObject, copy.transform);
			}
			return copy;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed;
			bool bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return this == o as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal string sceneName = "";
		private bool active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Scene scene
		{
			get { return new Scene(transform.root.gameObject.sceneName); }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return GetComponent(typeof(T)) as T;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			Attach(c);
			return c;
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			Component.all.Add(c);
		}

		internal override void OnDestroy()
		{
			base.OnDestroy();
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				transform.GetChild(i).gameObject.OnDestroy();
			}
			transform.SetParent(null);
			foreach (Component c in components)
			{
				c.destroyed = true;
				Component.all.Remove(c);
			}
		}
	}

	public class Component : Object
	{
		//所有存活的组件, 每帧和射线检测从这里找
		internal static List<Component> all = new List<Component>();

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		internal override void OnDestroy()
		{
			base.OnDestroy();
			gameObject.components.Remove(this);
			all.Remove(this);
		}
	}

	public class Transform : Component
	{
		private Transform parentT;
		private List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale = new Vector3(1, 1, 1);

		//读回的角度在0到360之间
		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		//世界坐标: 只累加父节点的偏移
		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
		}

		public Transform parent
		{
			get { return parentT; }
		}

		public Transform root
		{
			get { return parentT == null ? this : parentT.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// Keeps local values, so the world position moves, whereas Unity's SetParent keeps the
		/// world position by default.
		/// </summary>
		public void SetParent(Transform p)
		{
			if (parentT != null)
			{
				parentT.children.Remove(this);
			}
			parentT = p;
			if (p != null)
			{
				p.children.Add(this);
			}
		}

		//按路径"a/b"查找子节点
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}
	}
}
