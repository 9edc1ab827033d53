// Stand-in for the Unity engine: the few types of its other namespaces that the project uses.
namespace UnityEngine.AI
{
	public class NavMeshAgent : Behaviour
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;

		public Scene(string name)
		{
			this.name = name;
		}
	}
}

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Sprite overrideSprite;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
	}
}
