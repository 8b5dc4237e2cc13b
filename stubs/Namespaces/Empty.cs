// Declarations of outside namespaces that Lorbetor imports but uses nothing from, so that its using lines resolve.
// A namespace reaches another assembly only through the types in it, so each holds one internal marker class.
// Not declared here: Player (the game uses a type of that name unqualified), and the namespaces of the other libraries' helpers.

namespace Beau { internal static class NamespaceMarker { } }
namespace Beau.Components { internal static class NamespaceMarker { } }
namespace Beau.Debugging { internal static class NamespaceMarker { } }

namespace Filament.Extensions { internal static class NamespaceMarker { } }
namespace Filament.Math { internal static class NamespaceMarker { } }
namespace Filament.Ui { internal static class NamespaceMarker { } }
namespace Filament.Diagnostics { internal static class NamespaceMarker { } }
namespace FilamentDebugging { internal static class NamespaceMarker { } }
namespace FilamentUI.UI { internal static class NamespaceMarker { } }
namespace FilamentTutorial { internal static class NamespaceMarker { } }

namespace EasyInput { internal static class NamespaceMarker { } }
namespace UI.PropertySheet { internal static class NamespaceMarker { } }
namespace Loc { internal static class NamespaceMarker { } }
namespace UtilityUI { internal static class NamespaceMarker { } }

namespace PixelCrushers { internal static class NamespaceMarker { } }
namespace LumiosPolySonics { internal static class NamespaceMarker { } }
namespace Leaderboards { internal static class NamespaceMarker { } }
namespace Leaderboards.Requests { internal static class NamespaceMarker { } }
namespace LeaderboardUI { internal static class NamespaceMarker { } }
namespace EasyBuildSystem.Features.Scripts.Core.Base.PropertySystem { internal static class NamespaceMarker { } }
namespace EasyBuildSystem.Features.Scripts.Core.Base.Toolbox { internal static class NamespaceMarker { } }
namespace AppUI.Options { internal static class NamespaceMarker { } }
namespace AppUI.UI { internal static class NamespaceMarker { } }
