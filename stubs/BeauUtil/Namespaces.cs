// Declarations of BeauUtil sub-namespaces that Lorbetor imports and uses nothing from (an internal type keeps each namespace in the assembly).
namespace BeauUtil.Debugger { internal static class NamespaceMarker { } }
namespace BeauUtil.Variants { internal static class NamespaceMarker { } }
namespace BeauUtil.Tags { internal static class NamespaceMarker { } }
namespace BeauUtil.Blocks { internal static class NamespaceMarker { } }
namespace BeauUtil.Services { internal static class NamespaceMarker { } }
namespace BeauUtil.Variables { internal static class NamespaceMarker { } }
