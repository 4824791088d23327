/*
 * Draws axis-aligned wireframe boxes with Debug.DrawLine, from either a minimum corner or a
 * center; with the default duration of 0 the lines last one frame.
 */
using UnityEngine;

public class DebugDrawExtension {
    public static void DrawCubeCentered(Vector3 center, Vector3 size, Color color, float duration = 0f) {
        // Shifts back by half the size to reach the minimum corner, e.g. center (0,0,0) and size
        // (2,4,2) give corner (-1,-2,-1).
        DrawCube(center - size * 0.5f, size, color, duration);
    }

    /// <summary>
    /// pos is the minimum corner; the twelve edges run around the bottom face, then the top face,
    /// then up the four verticals.
    /// </summary>
    public static void DrawCube(Vector3 pos, Vector3 size, Color color, float duration) {
        var dx = Vector3.right * size.x;
        var dy = Vector3.up * size.y;
        var dz = Vector3.forward * size.z;

        // bottom
        Debug.DrawLine(pos, pos + dz, color, duration);
        Debug.DrawLine(pos + dz, pos + dz + dx, color, duration);
        Debug.DrawLine(pos + dz + dx, pos + dx, color, duration);
        Debug.DrawLine(pos + dx, pos, color, duration);

        // top
        Debug.DrawLine(pos + dy, pos + dy + dz, color, duration);
        Debug.DrawLine(pos + dy + dz, pos + dy + dz + dx, color, duration);
        Debug.DrawLine(pos + dy + dz + dx, pos + dy + dx, color, duration);
        Debug.DrawLine(pos + dy + dx, pos + dy, color, duration);

        // sides
        Debug.DrawLine(pos, pos + dy, color, duration);
        Debug.DrawLine(pos + dz, pos + dz + dy, color, duration);
        Debug.DrawLine(pos + dz + dx, pos + dz + dx + dy, color, duration);
        Debug.DrawLine(pos + dx, pos + dx + dy, color, duration);
    }
}
