// Namespaces of the game's robot, part and inventory files that files import and use nothing from.

namespace Lorbetor.Serialization { }
namespace Lorbetor.RobotController { }
namespace Lorbetor.Definitions { }
namespace Lorbetor.Editor { }
namespace Lorbetor.Player { }
