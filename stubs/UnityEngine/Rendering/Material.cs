// Stand-in of Unity's Shader, Material and MaterialPropertyBlock for running Lorbetor off the engine: properties are kept by name, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static private readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static private readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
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

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
			{
				id = s_Ids.Count + 1;
				s_Ids[name] = id;
			}
			return id;
		}

		static internal string NameOfID(int id)
		{
			foreach (var kv in s_Ids)
				if (kv.Value == id)
					return kv.Key;
			return "#" + id;
		}

		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[NameOfID(nameID)] = value; }
		public static Vector4 GetGlobalVector(string name)
		{
			object v;
			return s_Globals.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero;
		}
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

		public bool HasProperty(string name) { return m_Sheet.Has(name); }
		public bool HasProperty(int nameID) { return m_Sheet.Has(Shader.NameOfID(nameID)); }

		public void SetColor(string name, Color value) { m_Sheet.Set(name, value); }
		public void SetColor(int nameID, Color value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Color GetColor(string name) { return m_Sheet.Get(name, Color.white); }
		public Color GetColor(int nameID) { return GetColor(Shader.NameOfID(nameID)); }

		public void SetFloat(string name, float value) { m_Sheet.Set(name, value); }
		public void SetFloat(int nameID, float value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public float GetFloat(string name) { return m_Sheet.Get(name, 0f); }
		public float GetFloat(int nameID) { return GetFloat(Shader.NameOfID(nameID)); }

		public void SetInt(string name, int value) { m_Sheet.Set(name, value); }
		public void SetInt(int nameID, int value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public int GetInt(string name) { return m_Sheet.Get(name, 0); }
		public int GetInt(int nameID) { return GetInt(Shader.NameOfID(nameID)); }

		public void SetVector(string name, Vector4 value) { m_Sheet.Set(name, value); }
		public void SetVector(int nameID, Vector4 value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Vector4 GetVector(string name) { return m_Sheet.Get(name, Vector4.zero); }
		public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOfID(nameID)); }

		public void SetTexture(string name, Texture value) { m_Sheet.Set(name, value); }
		public void SetTexture(int nameID, Texture value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Texture GetTexture(string name) { return m_Sheet.Get<Texture>(name, null); }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfID(nameID)); }

		public void SetTextureOffset(string name, Vector2 value) { m_Sheet.Set(name + "_ST.offset", value); }
		public Vector2 GetTextureOffset(string name) { return m_Sheet.Get(name + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { m_Sheet.Set(name + "_ST.scale", value); }
		public Vector2 GetTextureScale(string name) { return m_Sheet.Get(name + "_ST.scale", Vector2.one); }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

		public void CopyPropertiesFromMaterial(Material mat) { mat.m_Sheet.CopyTo(m_Sheet); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly PropertySheet m_Sheet = new PropertySheet();

		public bool isEmpty { get { return m_Sheet.IsEmpty; } }
		public void Clear() { m_Sheet.Clear(); }

		public void SetColor(string name, Color value) { m_Sheet.Set(name, value); }
		public void SetColor(int nameID, Color value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Color GetColor(string name) { return m_Sheet.Get(name, Color.clear); }
		public Color GetColor(int nameID) { return GetColor(Shader.NameOfID(nameID)); }

		public void SetFloat(string name, float value) { m_Sheet.Set(name, value); }
		public void SetFloat(int nameID, float value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public float GetFloat(string name) { return m_Sheet.Get(name, 0f); }
		public float GetFloat(int nameID) { return GetFloat(Shader.NameOfID(nameID)); }

		public void SetInt(string name, int value) { m_Sheet.Set(name, value); }
		public void SetInt(int nameID, int value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public int GetInt(string name) { return m_Sheet.Get(name, 0); }
		public int GetInt(int nameID) { return GetInt(Shader.NameOfID(nameID)); }

		public void SetVector(string name, Vector4 value) { m_Sheet.Set(name, value); }
		public void SetVector(int nameID, Vector4 value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Vector4 GetVector(string name) { return m_Sheet.Get(name, Vector4.zero); }
		public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOfID(nameID)); }

		public void SetTexture(string name, Texture value) { m_Sheet.Set(name, value); }
		public void SetTexture(int nameID, Texture value) { m_Sheet.Set(Shader.NameOfID(nameID), value); }
		public Texture GetTexture(string name) { return m_Sheet.Get<Texture>(name, null); }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfID(nameID)); }
	}
}
