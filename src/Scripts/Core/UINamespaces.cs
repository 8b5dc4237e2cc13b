// Namespaces of the game's UI that files import and use nothing from.

namespace Lorbetor.Data { }
namespace Lorbetor.Console { }
