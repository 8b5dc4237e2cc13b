// Stand-in of Unity's Animator for running Lorbetor off the engine: parameters are kept; there are no clips, so every state is complete as soon as it is entered, and the one thing that its states animate is an object shown while a bool parameter is set (StandIn.AnimateActive).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public struct AnimatorStateInfo
	{
		internal int m_FullPathHash;
		internal int m_ShortNameHash;

		/// <summary>Always 1: without clips, a state has played through once it is entered.</summary>
		public float normalizedTime { get { return 1f; } }
		public float length { get { return 0f; } }
		public bool loop { get { return false; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPathHash || hash == m_ShortNameHash;
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		private readonly List<string> m_Layers = new List<string> { "Base Layer" };
		private readonly List<int> m_ShownWhile = new List<int>();
		private readonly List<GameObject> m_Shown = new List<GameObject>();

		public AnimatorUpdateMode updateMode { get; set; }
		public float speed { get; set; } = 1f;
		public bool keepAnimatorControllerStateOnDisable { get; set; }

		/// <summary>
		/// Ids from this hash differ from those Unity gives for the same name, so an id saved from
		/// the engine will not match.
		/// </summary>
		public static int StringToHash(string name)
		{
			// FNV-1a: stable across runs
			unchecked
			{
				uint hash = 2166136261u;
				foreach (char c in name ?? string.Empty)
				{
					hash ^= c;
					hash *= 16777619u;
				}
				return (int)hash;
			}
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>
		/// Nothing consumes a trigger in this stub, so it stays set until ResetTrigger; in Unity, a
		/// transition that uses it clears it.
		/// </summary>
		public void SetTrigger(int id) { m_Parameters[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_Parameters[id] = false; }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value)
		{
			m_Parameters[id] = value;
			for (int i = 0; i < m_Shown.Count; i++)
				if (m_ShownWhile[i] == id)
					m_Shown[i].SetActive(value);
		}
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return Get(id, false); }

		public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Parameters[id] = value; }

		public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Parameters[id] = value; }
		public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
		public float GetFloat(int id) { return Get(id, 0f); }

		private T Get<T>(int inId, T inDefault)
		{
			object v;
			return m_Parameters.TryGetValue(inId, out v) && v is T ? (T)v : inDefault;
		}

		/// <summary>The states' clips show the object while the bool parameter is set, and hide it while it is not.</summary>
		internal void ShowWhile(string parameter, GameObject shown)
		{
			m_ShownWhile.Add(StringToHash(parameter));
			m_Shown.Add(shown);
			shown.SetActive(GetBool(parameter));
		}

		/// <summary>Layers are known by the names they are asked for, in order of asking after the base layer.</summary>
		public int GetLayerIndex(string layerName)
		{
			int index = m_Layers.IndexOf(layerName);
			// In this stub an unknown name becomes a new layer; Unity returns -1.
			if (index < 0)
			{
				m_Layers.Add(layerName);
				index = m_Layers.Count - 1;
			}
			return index;
		}

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			// In this stub, layer -1 means the base layer and normalizedTime is ignored; Unity
			// plays the first state of that name on any layer.
			int l = layer < 0 ? 0 : layer;
			string shortName = stateName;
			int dot = stateName.LastIndexOf('.');
			if (dot >= 0)
				shortName = stateName.Substring(dot + 1);
			string layerName = l < m_Layers.Count ? m_Layers[l] : "Base Layer";
			m_States[l] = new AnimatorStateInfo { m_FullPathHash = StringToHash(dot >= 0 ? stateName : layerName + "." + stateName), m_ShortNameHash = StringToHash(shortName) };
		}

		/// <summary>Evaluates the animator for a time step: without clips there is nothing to evaluate.</summary>
		public void Update(float deltaTime) { }

		/// <summary>No transitions run: a state is entered at once.</summary>
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			m_States.TryGetValue(layerIndex, out info);
			return info;
		}
	}
}
