/*
 * Sizes a TextMesh to a world height by deriving characterSize from fontSize, and swaps in a font
 * loaded from Resources with its material.
 */
using UnityEngine;

public static class TextMeshExtension {
	public static void SetHeight(this TextMesh textMesh, float heightWorld)
    {
		textMesh.characterSize = (heightWorld * 10f) / textMesh.fontSize;
    }

	public static void SetFont(this TextMesh textMesh, string fontName)
    {
		textMesh.font = Resources.Load<Font> (fontName);
		textMesh.GetComponent<MeshRenderer> ().material = textMesh.font.material;
    }
}
