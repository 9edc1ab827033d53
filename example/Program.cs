// The host's part: what the Unity player does for this project and no more. A GameObject with
// StageScript and AppView, then frames until it is stopped. Start it from the repository's root.
using System.Threading;
using BaseFramework;
using UnityEngine;

class Program
{
	static void Main()
	{
		GameObject main = new GameObject("Main");
		main.AddComponent<StageScript>();
		main.AddComponent<AppView>();
		while (true)
		{
			MonoBehaviour.RunFrame(1f / 30);
			Thread.Sleep(33);
		}
	}
}
