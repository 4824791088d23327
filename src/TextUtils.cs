/*
 * Creates a new GameObject holding a centered TextMesh in a font loaded from Resources, scaled
 * down and turned half a turn about the vertical axis.
 */
using UnityEngine;
using UnityEngine.Serialization;

public static class TextUtils
{
	public static TextMesh MakeLabel(string text)
	{
		var textGO = new GameObject("TextMesh");
		var textMesh = textGO.AddComponent<TextMesh>();
		textMesh.text = text;
		textMesh.font = Resources.Load<Font>("Fonts/UbuntuMono-Regular");
		textMesh.fontSize = 64;
		textMesh.transform.localScale = Vector3.one * 0.007f;
		textMesh.transform.localEulerAngles = Vector3.up * 180;
		textMesh.anchor = TextAnchor.MiddleCenter;

		var textMeshRenderer = textMesh.GetComponent<MeshRenderer>();
		// The renderer draws the glyphs with the font's own material.
		textMeshRenderer.material = textMesh.font.material;

		return textMesh;
	}
}
