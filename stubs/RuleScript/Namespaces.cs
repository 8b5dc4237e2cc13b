// Declarations of RuleScript's namespaces that Lorbetor imports and uses nothing from (an internal type keeps each namespace in the assembly), written from how Lorbetor calls it.
namespace RuleScript.Parsing { internal static class NamespaceMarker { } }
namespace RuleScript.Global { internal static class NamespaceMarker { } }
namespace RuleScript.Errors { internal static class NamespaceMarker { } }
namespace RuleScript.Codegen { internal static class NamespaceMarker { } }
