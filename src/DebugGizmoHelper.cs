/*
 * Stores a gizmo color and a scale that the inspector limits to 0.1 through 10.
 */
using UnityEngine;

public class DebugGizmoHelper : MonoBehaviour
{
    public Color color = Color.red;
    [Range(0.1f, 10.0f)]
    public float scale = 1.0f;
    GameObject preview;
    Renderer previewRenderer;
    Material previewMaterial;
}
