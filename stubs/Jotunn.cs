// Stand-in for the Jotunn modding library: the names the plugin's attributes and using lines refer to.
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced }

    public enum VersionStrictness { Minor }

    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}

// A namespace is seen from another assembly only through a type in it.
namespace Jotunn.Extensions
{
    public static class ExtensionsPlaceholder { }
}

namespace Jotunn.Managers
{
    public static class ManagersPlaceholder { }
}
