/*
 * Returns a copy of a color with only its alpha replaced.
 */
using UnityEngine;

public static class ColorExtension
{
    public static Color WithAlpha(this Color self, float a)
    {
        return new Color(self.r, self.g, self.b, a);
    }
}
