// Stand-in of Unity's Shader, Material and MaterialPropertyBlock for running Lorbetor off the engine: properties are kept by name, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static private readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static private readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

		/// <summary>Every shader name is found: the stand-in makes one on first ask.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
	}

	/// <summary>Named property values, shared by Material and MaterialPropertyBlock.</summary>
	internal sealed class PropertySheet
	{
		private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public PropertySheet() { }
		public PropertySheet(PropertySheet inOther)
		{
			foreach (var kv in inOther.m_Values)
				m_Values[kv.Key] = kv.Value;
		}

		public void Set(string name, object value) { m_Values[name] = value; }
		public T Get<T>(string name, T defaultValue)
		{
			object v;
			if (m_Values.TryGetValue(name, out v) && v is T)
				return (T)v;
			return defaultValue;
		}
		public bool Has(string name) { return m_Values.ContainsKey(name); }
		public bool IsEmpty { get { return m_Values.Count == 0; } }
		public void Clear() { m_Values.Clear(); }
		public void CopyTo(PropertySheet inOther)
		{
			foreach (var kv in m_Values)
				inOther.m_Values[kv.Key] = kv.Value;
		}
	}

	public class Material : Object
	{
		internal PropertySheet m_Sheet = new PropertySheet();
		private readonly HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			m_Sheet = new PropertySheet(source.m_Sheet);
			m_Keywords = new HashSet<string>(source.m_Keywords);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// True here only for a name set on this material or copied from its source; Unity's
		/// HasProperty asks the shader, so a property the shader declares counts before any Set.
		/// </summary>
		public bool HasProperty(string name) { return m_Sheet.Has(name); }

		public void SetColor(string name, Color value) { m_Sheet.Set(name, value); }
		public Color GetColor(string name) { return m_Sheet.Get(name, Color.white); }

		public void SetFloat(string name, float value) { m_Sheet.Set(name, value); }
		public float GetFloat(string name) { return m_Sheet.Get(name, 0f); }

		public void SetInt(string name, int value) { m_Sheet.Set(name, value); }
		public int GetInt(string name) { return m_Sheet.Get(name, 0); }

		public void SetVector(string name, Vector4 value) { m_Sheet.Set(name, value); }
		public Vector4 GetVector(string name) { return m_Sheet.Get(name, Vector4.zero); }

		public void SetTexture(string name, Texture value) { m_Sheet.Set(name, value); }
		public Texture GetTexture(string name) { return m_Sheet.Get<Texture>(name, null); }

		public void SetTextureOffset(string name, Vector2 value) { m_Sheet.Set(name + "_ST.offset", value); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly PropertySheet m_Sheet = new PropertySheet();

		public bool isEmpty { get { return m_Sheet.IsEmpty; } }
		public void Clear() { m_Sheet.Clear(); }

		public void SetColor(string name, Color value) { m_Sheet.Set(name, value); }
		public Color GetColor(string name) { return m_Sheet.Get(name, Color.clear); }

		public void SetFloat(string name, float value) { m_Sheet.Set(name, value); }
		public float GetFloat(string name) { return m_Sheet.Get(name, 0f); }

		public void SetInt(string name, int value) { m_Sheet.Set(name, value); }
		public int GetInt(string name) { return m_Sheet.Get(name, 0); }

		public void SetVector(string name, Vector4 value) { m_Sheet.Set(name, value); }
		public Vector4 GetVector(string name) { return m_Sheet.Get(name, Vector4.zero); }

		public void SetTexture(string name, Texture value) { m_Sheet.Set(name, value); }
		public Texture GetTexture(string name) { return m_Sheet.Get<Texture>(name, null); }
	}
}
