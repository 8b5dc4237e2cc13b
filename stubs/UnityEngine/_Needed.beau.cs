// Minimal stand-ins of Unity types that the BeauUtil replacement needs until the engine stand-in has them (for the lead to fold in).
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
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract partial class UnityEvent<T0>
	{
		private readonly System.Collections.Generic.List<UnityAction<T0>> m_Calls = new System.Collections.Generic.List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
		public void Invoke(T0 arg0) { foreach (var call in m_Calls.ToArray()) call(arg0); }
	}
}
