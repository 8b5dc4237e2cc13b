// Stand-in of Unity namespaces that Lorbetor imports and uses nothing from, for running it off the engine.
namespace UnityEngine.Profiling { }

namespace UnityEngine.Jobs { }

namespace UnityEngine.Audio { }

namespace UnityEngine.Assertions { }
