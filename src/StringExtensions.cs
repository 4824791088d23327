/// <summary>
/// In-place string edits for text that is rebuilt every frame without allocating.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Writes c over the character at index inside the string itself and returns the same
    /// instance, so every holder of that string sees the change. A string literal is shared by all
    /// code using the same literal, so only strings no one else reads should be edited. An index
    /// outside the string writes nothing.
    /// </summary>
    public static unsafe string ReplaceAtRaw(this string self, int index, char c)
    {
        if (self == null || index < 0 || index >= self.Length)
        {
            return self;
        }

        fixed (char* chars = self)
        {
            chars[index] = c;
        }
        return self;
    }
}
