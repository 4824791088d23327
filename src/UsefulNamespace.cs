namespace Useful
{
    /// <summary>
    /// Declares the namespace that BanditBulletHellBoss names in a using line; nothing in it is
    /// used.
    /// </summary>
    internal static class UsefulNamespace
    {
    }
}
