// Stand-in of Unity namespaces that Lorbetor imports and uses nothing from, for running it off the engine (a marker type keeps each namespace in the assembly).
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }

namespace UnityEngine.Jobs { internal static class NamespaceMarker { } }

namespace UnityEngine.Audio { internal static class NamespaceMarker { } }

namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
