// Replacement of BeauCast's MsgType, MsgType<T> and their declaration chain, written from how Lorbetor calls them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BeauCast
{
	/// <summary>
	/// Identifies a kind of message, by its declared name.
	/// Declared once with MsgType.Declare, whose chain sets how it is delivered.
	/// </summary>
	[Serializable]
	public struct MsgType : IEquatable<MsgType>
	{
		[SerializeField] private string m_Name;

		internal MsgType(string inName)
		{
			m_Name = inName;
		}

		static public readonly MsgType Null = default(MsgType);

		public string Name { get { return m_Name; } }

		public bool IsNull { get { return string.IsNullOrEmpty(m_Name); } }

		#region Declaration

		static private readonly Dictionary<string, Info> s_Infos = new Dictionary<string, Info>(StringComparer.Ordinal);

		internal sealed class Info
		{
			public string Name;
			public string EditorName;
			public Type ArgType;
			public Internal.MsgFlags Flags;
		}

		/// <summary>Declares a message type without an argument.</summary>
		static public Declaration Declare(string inName)
		{
			return new Declaration(DeclareInfo(inName, null));
		}

		/// <summary>Declares a message type carrying an argument of type T.</summary>
		static public Declaration<T> Declare<T>(string inName)
		{
			return new Declaration<T>(DeclareInfo(inName, typeof(T)));
		}

		static private Info DeclareInfo(string inName, Type inArgType)
		{
			if (string.IsNullOrEmpty(inName))
				throw new ArgumentException("Message type needs a name", "inName");

			Info info;
			if (!s_Infos.TryGetValue(inName, out info))
			{
				info = new Info();
				info.Name = inName;
				s_Infos.Add(inName, info);
			}
			else if (info.ArgType != inArgType)
			{
				Debug.LogWarning("[MsgType] '" + inName + "' declared again with a different argument type");
			}

			info.ArgType = inArgType;
			info.Flags = inArgType != null ? Internal.MsgFlags.Argument : Internal.MsgFlags.None;
			info.EditorName = inName;
			return info;
		}

		internal Internal.MsgFlags Flags
		{
			get
			{
				Info info;
				if (m_Name != null && s_Infos.TryGetValue(m_Name, out info))
					return info.Flags;
				return Internal.MsgFlags.None;
			}
		}

		/// <summary>Chain returned by MsgType.Declare; converts to the MsgType.</summary>
		public sealed class Declaration
		{
			private readonly Info m_Info;

			internal Declaration(Info inInfo) { m_Info = inInfo; }

			public Declaration Immediate() { SetDelivery(m_Info, Internal.MsgFlags.Immediate); return this; }
			public Declaration Queue() { SetDelivery(m_Info, Internal.MsgFlags.Queue); return this; }
			public Declaration Force() { m_Info.Flags |= Internal.MsgFlags.Force; return this; }
			public Declaration Discard() { m_Info.Flags |= Internal.MsgFlags.Discard; return this; }
			public Declaration Editor(string inEditorName) { m_Info.EditorName = inEditorName; return this; }

			static public implicit operator MsgType(Declaration inDeclaration)
			{
				return new MsgType(inDeclaration.m_Info.Name);
			}
		}

		/// <summary>Chain returned by MsgType.Declare&lt;T&gt;; converts to the MsgType&lt;T&gt;.</summary>
		public sealed class Declaration<T>
		{
			private readonly Info m_Info;

			internal Declaration(Info inInfo) { m_Info = inInfo; }

			public Declaration<T> Immediate() { SetDelivery(m_Info, Internal.MsgFlags.Immediate); return this; }
			public Declaration<T> Queue() { SetDelivery(m_Info, Internal.MsgFlags.Queue); return this; }
			public Declaration<T> Force() { m_Info.Flags |= Internal.MsgFlags.Force; return this; }
			public Declaration<T> Discard() { m_Info.Flags |= Internal.MsgFlags.Discard; return this; }
			public Declaration<T> Editor(string inEditorName) { m_Info.EditorName = inEditorName; return this; }

			static public implicit operator MsgType<T>(Declaration<T> inDeclaration)
			{
				return new MsgType<T>(new MsgType(inDeclaration.m_Info.Name));
			}

			static public implicit operator MsgType(Declaration<T> inDeclaration)
			{
				return new MsgType(inDeclaration.m_Info.Name);
			}
		}

		static private void SetDelivery(Info inInfo, Internal.MsgFlags inDelivery)
		{
			inInfo.Flags = (inInfo.Flags & ~(Internal.MsgFlags.Immediate | Internal.MsgFlags.Queue)) | inDelivery;
		}

		#endregion // Declaration

		#region Equality

		public bool Equals(MsgType other)
		{
			return string.Equals(Normalized(m_Name), Normalized(other.m_Name), StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return obj is MsgType && Equals((MsgType)obj);
		}

		public override int GetHashCode()
		{
			string name = Normalized(m_Name);
			return name == null ? 0 : StringComparer.Ordinal.GetHashCode(name);
		}

		static public bool operator ==(MsgType a, MsgType b) { return a.Equals(b); }
		static public bool operator !=(MsgType a, MsgType b) { return !a.Equals(b); }

		static private string Normalized(string inName)
		{
			return string.IsNullOrEmpty(inName) ? null : inName;
		}

		public override string ToString()
		{
			return IsNull ? "[null]" : m_Name;
		}

		#endregion // Equality
	}

	/// <summary>A message type whose messages carry an argument of type T.</summary>
	[Serializable]
	public struct MsgType<T> : IEquatable<MsgType<T>>
	{
		[SerializeField] private MsgType m_Type;

		internal MsgType(MsgType inType)
		{
			m_Type = inType;
		}

		public string Name { get { return m_Type.Name; } }

		static public implicit operator MsgType(MsgType<T> inType)
		{
			return inType.m_Type;
		}

		public bool Equals(MsgType<T> other) { return m_Type.Equals(other.m_Type); }
		public override bool Equals(object obj) { return obj is MsgType<T> && Equals((MsgType<T>)obj); }
		public override int GetHashCode() { return m_Type.GetHashCode(); }
		public override string ToString() { return m_Type.ToString(); }

		static public bool operator ==(MsgType<T> a, MsgType<T> b) { return a.Equals(b); }
		static public bool operator !=(MsgType<T> a, MsgType<T> b) { return !a.Equals(b); }
	}

	/// <summary>Handler of a message that carries an argument of type T.</summary>
	public delegate void MsgTypedHandler<T>(T inArgs);

	/// <summary>A message being delivered: its type and its argument (null when it has none).</summary>
	public sealed class Message
	{
		public readonly MsgType Type;
		public readonly object Args;

		public Message(MsgType inType, object inArgs)
		{
			Type = inType;
			Args = inArgs;
		}

		public override string ToString()
		{
			return Args == null ? Type.ToString() : Type.ToString() + "(" + Args.ToString() + ")";
		}
	}

	/// <summary>Types that BeauCast's inspector support uses.</summary>
	static public class Internal
	{
		/// <summary>How a message type is delivered, and whether it carries an argument.</summary>
		[Flags]
		public enum MsgFlags
		{
			None = 0,

			/// <summary>Delivered during Broadcast/Send, not at the end of the frame.</summary>
			Immediate = 0x01,

			/// <summary>Delivered at the end of the frame (the default).</summary>
			Queue = 0x02,

			/// <summary>Delivered to messengers whose GameObject is inactive, too.</summary>
			Force = 0x04,

			/// <summary>Dropped for inactive messengers instead of held until they are active again.</summary>
			Discard = 0x08,

			/// <summary>The message carries an argument.</summary>
			Argument = 0x10,
		}

		/// <summary>Limits a MsgType field to the types that have all of the required flags and none of the excluded ones.</summary>
		[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
		public sealed class FilterByFlagAttribute : PropertyAttribute
		{
			public readonly MsgFlags Required;
			public readonly MsgFlags Excluded;

			public FilterByFlagAttribute(MsgFlags inRequired, MsgFlags inExcluded)
			{
				Required = inRequired;
				Excluded = inExcluded;
			}
		}
	}
}
