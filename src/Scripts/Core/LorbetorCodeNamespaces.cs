// Namespaces of the game's robot-code and script layers that files import and use nothing from.

namespace LorbetorCode { }
namespace Lorbetor.LorbetorCode { }
namespace Lorbetor.LorbetorCode.Python { }
namespace Lorbetor.LorbetorCode.Runtime { }
namespace Lorbetor.LorbetorCode.Runtime.Features { }
namespace Lorbetor.LorbetorScript { }
namespace Lorbetor.Robocode { }
