// Replacement of BeauUtil's inspector attributes, written from how Lorbetor calls them.
using System;
using UnityEngine;

namespace BeauUtil
{
	/// <summary>Hides a serialized field in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class HideInEditorAttribute : PropertyAttribute { }

	/// <summary>Draws an enum field as a flags or labeled popup, as the enum's type asks.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class AutoEnumAttribute : PropertyAttribute { }

	/// <summary>Shows the field only while the named boolean field is set.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class ShowIfFieldAttribute : PropertyAttribute
	{
		public readonly string FieldName;

		public ShowIfFieldAttribute(string inFieldName)
		{
			FieldName = inFieldName;
		}
	}

	/// <summary>Hides the field while the named boolean field is set.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class HideIfFieldAttribute : PropertyAttribute
	{
		public readonly string FieldName;

		public HideIfFieldAttribute(string inFieldName)
		{
			FieldName = inFieldName;
		}
	}

	/// <summary>Marks an enum whose members carry [Label], [Order] and [Hidden].</summary>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
	public sealed class LabeledEnumAttribute : Attribute
	{
		public readonly bool Sorted;

		public LabeledEnumAttribute(bool inbSorted = true)
		{
			Sorted = inbSorted;
		}
	}

	/// <summary>Display name of an enum member or field.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class LabelAttribute : Attribute
	{
		public readonly string Name;

		public LabelAttribute(string inName)
		{
			Name = inName;
		}
	}

	/// <summary>Display order of an enum member.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class OrderAttribute : Attribute
	{
		public readonly int Order;

		public OrderAttribute(int inOrder)
		{
			Order = inOrder;
		}
	}

	/// <summary>Keeps an enum member out of the inspector's choices.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class HiddenAttribute : Attribute { }

	/// <summary>The field can be edited only outside play mode.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class EditModeOnlyAttribute : PropertyAttribute { }

	/// <summary>The field can be edited only on the prefab asset.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class PrefabModeOnlyAttribute : PropertyAttribute { }

	/// <summary>Draws each element of a list of key/value entries on one line.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class KeyValuePairAttribute : PropertyAttribute { }
}
