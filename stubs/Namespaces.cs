// Stand-ins for the Rewired and StansAssets.Common namespaces: only `using` lines name them, and a namespace needs a type to exist.
namespace Rewired { internal static class Namespace { } }
namespace StansAssets.Common { internal static class Namespace { } }
