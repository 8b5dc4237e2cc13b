// Stand-in of the Unity members that the library replacements need before the engine stand-in's areas hold them.
// (unity helper: fold these into your area files and delete this file.)
namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public partial class Collision
	{
		public Collider collider { get; internal set; }
	}

	public partial class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material();
	}

	public partial class Material : Object
	{
		public Color color { get; set; } = Color.white;
	}

	public partial class Rigidbody : Component { }

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
	}

	public partial class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public partial class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }
	}

	public partial struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }
	}

	public partial class Animator : Behaviour
	{
		public bool IsInTransition(int layerIndex) { return false; }
		// No animation runs off the engine: the current state counts as played through.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo() { normalizedTime = 1 }; }
	}
}

namespace UnityEngine.UI
{
	public partial class Graphic : MonoBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}
}

namespace UnityEngine.UI
{
	public partial class Text : Graphic
	{
		public virtual string text { get; set; }
	}
}

namespace TMPro
{
	public partial class TMP_Text : UnityEngine.UI.Graphic
	{
		public virtual string text { get; set; }
	}
}
