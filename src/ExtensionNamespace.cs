namespace Solvanix.Util.Extension
{
    /// <summary>
    /// Declares the namespace that five files name in a using line. Nothing in it is used: the
    /// extensions they call (VectorExtension, GameObjectExtension) are global.
    /// </summary>
    internal static class ExtensionNamespace
    {
    }
}
