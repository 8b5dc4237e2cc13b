// Namespaces of the game that files import and use nothing from.

namespace Lorbetor.Data { }
namespace Lorbetor.Console { }
namespace Lorbetor.Properties { }
namespace Lorbetor.Editor { }
namespace Lorbetor.Humans.HumanBodies { }
namespace Player { }
