// Replacement of BeauData's serialization contracts, written from how Lorbetor calls them.

namespace BeauData
{
	/// <summary>
	/// An object that reads and writes its own fields through a Serializer.
	/// </summary>
	public interface ISerializedObject
	{
		void Serialize(Serializer ioSerializer);
	}

	/// <summary>
	/// An object whose serialized layout has a version; the version written is the one read back as Serializer.ObjectVersion.
	/// </summary>
	public interface ISerializedVersion
	{
		ushort Version { get; }
	}

	/// <summary>
	/// How text formats are laid out.
	/// </summary>
	public enum OutputOptions
	{
		None = 0,
		PrettyPrint = 1,
	}
}
