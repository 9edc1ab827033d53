// Stand-in for the Unity engine: values, physics, animation, rendering, the log and the application.
// Each keeps what it was given and gives it back through the engine's own member names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void Scale(Vector3 s)
		{
			x *= s.x;
			y *= s.y;
			z *= s.z;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public Vector3 normalized
		{
			// A zero vector gives NaN components here (0 times infinity), while Unity returns a
			// zero vector for very small lengths.
			get { return this * (1 / (float)Math.Sqrt(Dot(this, this))); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	//只记欧拉角, 读回时在0到360之间
	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion Euler(Vector3 v)
		{
			return new Quaternion { eulerAngles = new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z)) };
		}

		private static float Wrap(float a)
		{
			return (a % 360 + 360) % 360;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
		public Vector3 point;

		public Transform transform
		{
			get { return collider.transform; }
		}
	}

	public class Collider : Component
	{
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public static class Physics
	{
		//射线与激活物体上的球形碰撞体求交, 取最近的
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			foreach (Component c in Component.all)
			{
				SphereCollider s = c as SphereCollider;
				if (s == null || !s.gameObject.activeInHierarchy)
				{
					continue;
				}
				Vector3 oc = s.transform.position - ray.origin;
				float t = Vector3.Dot(oc, ray.direction);
				float d2 = Vector3.Dot(oc, oc) - t * t;
				// Uses radius as is, ignoring the object's scale, which Unity applies to a
				// SphereCollider's radius.
				float r2 = s.radius * s.radius;
				if (d2 > r2)
				{
					continue;
				}
				t -= (float)Math.Sqrt(r2 - d2);
				if (t >= 0 && t < hitInfo.distance)
				{
					hitInfo = new RaycastHit { collider = s, distance = t, point = ray.origin + ray.direction * t };
				}
			}
			return hitInfo.collider != null;
		}
	}

	public class Animation : Behaviour
	{
		private string playing;

		public bool Play(string animation)
		{
			// Any name plays and gives true, whereas Unity returns false when the Animation has no
			// clip of that name.
			playing = animation;
			return true;
		}

		public bool IsPlaying(string n)
		{
			return playing == n;
		}
	}

	public struct AnimatorStateInfo
	{
		internal string state;

		public bool IsName(string n)
		{
			return state == n;
		}
	}

	public class Animator : Behaviour
	{
		private string state;

		public void Play(string stateName)
		{
			state = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			// Ignores layerIndex and reports a played state at once; Unity shows the state from
			// Play only after the next Animator update.
			return new AnimatorStateInfo { state = state };
		}
	}

	public class Material : Object
	{
		private Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string n, Color color)
		{
			colors[n] = color;
		}

		public Color GetColor(string n)
		{
			Color c;
			colors.TryGetValue(n, out c);
			return c;
		}
	}

	public class Renderer : Component
	{
		private Material m;

		//读取时给这个Renderer自己的材质
		public Material material
		{
			get { return m ?? (m = new Material()); }
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		private static void Write(object message, LogType type)
		{
			string s = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? s : type + ": " + s);
			Application.LogCallback f = Application.logMessageReceived;
			if (f != null)
			{
				// Hands listeners no stack trace text, where Unity passes the log's stack trace.
				f(s, "", type);
			}
		}
	}

	public enum RuntimePlatform
	{
		WindowsPlayer,
		LinuxPlayer
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	//玩家设置和运行环境; 由宿主(或测试)设置
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static LogCallback logMessageReceived;

		public static string version = "1.0";
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		//工作目录下的Assets/StreamingAssets
		public static string streamingAssetsPath
		{
			get { return Path.GetFullPath("Assets/StreamingAssets"); }
		}

		public static RuntimePlatform platform
		{
			get { return Path.DirectorySeparatorChar == '/' ? RuntimePlatform.LinuxPlayer : RuntimePlatform.WindowsPlayer; }
		}
	}

	public static class Random
	{
		private static System.Random rnd = new System.Random();

		//max不包含在内
		public static int Range(int min, int max)
		{
			lock (rnd)
			{
				return rnd.Next(min, max);
			}
		}
	}
}
