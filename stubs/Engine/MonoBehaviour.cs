// Stand-in for the Unity engine: behaviours, coroutines and the frame.
// RunFrame is the stand-in's own call: the host (example/) and the tests run every frame through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone
		{
			get { return true; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;

		//执行一步, 等待中的请求未完成时不动; 结束时返回false
		internal bool Step()
		{
			// Only an unfinished AsyncOperation holds the routine back; any other yielded value, a
			// Coroutine included, waits a single frame, whereas Unity waits for a yielded
			// coroutine to finish.
			AsyncOperation op = routine.Current as AsyncOperation;
			if (op != null && !op.isDone)
			{
				return true;
			}
			return routine.MoveNext();
		}
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public class MonoBehaviour : Behaviour
	{
		private static List<Coroutine> coroutines = new List<Coroutine>();
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			if (routine.MoveNext())
			{
				coroutines.Add(c);
			}
			return c;
		}

		//跑一帧: 新组件的Start, 激活组件的Update, 每个协程一步, 再驱动FairyGUI的Timers
		public static void RunFrame(float deltaTime = 1f / 60)
		{
			Time.deltaTime = deltaTime;
			foreach (Component c in Component.all.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || !b.enabled || !b.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (!b.started)
				{
					b.started = true;
					b.Call("Start");
				}
				b.Call("Update");
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				try
				{
					if (co.owner == null || !co.Step())
					{
						coroutines.Remove(co);
					}
				}
				catch (Exception e)
				{
					coroutines.Remove(co);
					Debug.LogError(e);
				}
			}
			FairyGUI.Timers.inst.Update(deltaTime);
		}

		private void Call(string method)
		{
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				if (m != null && !destroyed)
				{
					m.Invoke(this, null);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}
}
