// Stand-in for the Rewired.Utils namespace, which src only imports.
namespace Rewired.Utils;

internal static class UtilsNamespace { }
