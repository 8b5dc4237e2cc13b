// Stand-in of Unity's Cinemachine package for running Lorbetor off the engine: the game imports its namespaces and uses nothing from them.
namespace Cinemachine { }

namespace Cinemachine.Utility { }
