// Namespaces that the game's files import and use for nothing: each holds a marker so that the import resolves.
namespace Player
{
	/// <summary>
	/// Never referenced: without a type in it the namespace would not exist, and a using directive
	/// naming it would fail to compile.
	/// </summary>
	internal static class NamespaceMarker { }
}

namespace Lorbetor.Player
{
	internal static class NamespaceMarker { }
}

namespace Lorbetor.Scripting.Geometry
{
	internal static class NamespaceMarker { }
}
