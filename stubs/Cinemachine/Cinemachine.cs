// Stand-in of Unity's Cinemachine package for running Lorbetor off the engine: the game imports its namespaces and uses nothing from them (a marker type keeps each namespace in the assembly).
namespace Cinemachine { internal static class NamespaceMarker { } }

namespace Cinemachine.Utility { internal static class NamespaceMarker { } }
