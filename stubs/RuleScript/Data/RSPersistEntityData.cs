// Replacement of RuleScript's RSPersistEntityData, written from how Lorbetor calls it.
using System.Collections.Generic;
using BeauData;
using RuleScript.Runtime;

namespace RuleScript.Data
{
	/// <summary>
	/// A snapshot of an entity's state: its custom data and, per component,
	/// the [RSPersistField] fields and custom data. Written to disk through BeauData.
	/// </summary>
	public sealed class RSPersistEntityData : ISerializedObject, ISerializedVersion
	{
		public RSEntityId EntityId;
		public IRSCustomPersistData CustomData;
		public List<RSPersistComponentData> Components = new List<RSPersistComponentData>();

		/// <summary>
		/// Returns the data of the component with the given id, or null.
		/// </summary>
		public RSPersistComponentData FindComponent(string inComponentId)
		{
			if (Components == null)
				return null;

			for (int i = 0; i < Components.Count; i++)
			{
				if (Components[i] != null && Components[i].ComponentId == inComponentId)
					return Components[i];
			}
			return null;
		}

		ushort ISerializedVersion.Version { get { return 1; } }

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			ioSerializer.Object("id", ref EntityId);
			ioSerializer.Object("custom", ref CustomData);
			ioSerializer.ObjectArray("components", ref Components);
		}
	}

	/// <summary>
	/// The persisted state of one component.
	/// </summary>
	public sealed class RSPersistComponentData : ISerializedObject
	{
		public string ComponentId;
		public Dictionary<string, RSValue> Fields = new Dictionary<string, RSValue>();
		public IRSCustomPersistData CustomData;

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			ioSerializer.Serialize("id", ref ComponentId);
			ioSerializer.ObjectMap("fields", ref Fields);
			ioSerializer.Object("custom", ref CustomData);
		}
	}
}
