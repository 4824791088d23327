namespace Code.Effects
{
    /// <summary>
    /// Declares the namespace that Lander names in a using line; nothing in it is used.
    /// </summary>
    internal static class EffectsNamespace
    {
    }
}
