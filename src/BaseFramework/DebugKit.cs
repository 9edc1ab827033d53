/*
 * Passes any message unchanged to Unity's error log.
 */
using UnityEngine;

namespace BaseFramework
{
	public class DebugKit
	{
		public static void LogError(object message)
		{
			Debug.LogError(message);
		}
	}
}
