/*
 * Extension methods that return a transform's local position, rotation or scale to zero, identity
 * or one, singly or all together.
 */
using UnityEngine;

public static class TransformExtension
{
	public static void ResetLocalPos(this Transform a)
	{
		a.localPosition = Vector3.zero;
	}

	public static void ResetLocalRot(this Transform a)
	{
		a.localRotation = Quaternion.identity;
	}

	public static void ResetLocalScale(this Transform a)
	{
		a.localScale = Vector3.one;
	}

	public static void ResetAll(this Transform a)
	{
		a.localPosition = Vector3.zero;
		a.localRotation = Quaternion.identity;
		a.localScale = Vector3.one;
	}
}
