// Stand-in of Unity's ScriptableObject for running Lorbetor off the engine.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T) CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject obj = (ScriptableObject) Activator.CreateInstance(type, true);
			SerializedFields.FillDefaults(obj);
			obj.Load();
			return obj;
		}

		/// <summary>Sends Awake and OnEnable, as Unity does when an asset is created or loaded.</summary>
		internal void Load()
		{
			StandIn.Send(this, "Awake");
			StandIn.Send(this, "OnEnable");
		}

		internal override void DestroyNow()
		{
			StandIn.Send(this, "OnDisable");
			StandIn.Send(this, "OnDestroy");
			base.DestroyNow();
		}
	}

	public class TextAsset : Object
	{
		private readonly string m_Text;

		public TextAsset() : this(string.Empty) { }
		public TextAsset(string text) { m_Text = text ?? string.Empty; }

		public string text { get { return m_Text; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_Text); } }
		public override string ToString() { return m_Text; }
	}
}
