/*
 * Keeps one static list per component type of instances that have reported themselves enabled.
 * Components pass themselves to OnEnable and OnDisable, and the finder methods then scan the list,
 * either by distance from a point or at random. Each closed type T has its own list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TypedObjectTracking<T>
	where T : Component
{
	[NonSerialized]
	public static List<T> Instances = new List<T>();

	public static void OnEnable(T instance)
	{
		// Repeated enable calls are ignored, so each instance appears only once.
		if (Instances.Contains(instance)) return;

		Instances.Add(instance);
	}

	public static void OnDisable(T instance)
	{
		Instances.Remove(instance);
	}

	public static void DisableAll()
	{
		// Ends only if deactivation makes the instance call OnDisable and leave the list.
		while (Instances.Count > 0)
		{
			Instances[0].gameObject.SetActive(false);
		}
	}

	public static void DestroyAll()
	{
		// Destroy is deferred to the end of the frame, so the list is walked rather than emptied.
		for (int i = Instances.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(Instances[i].gameObject);
		}
	}

	public static T FindFarthest(Vector3 point, float minDistance = 0, float maxDistance = float.MaxValue)
	{
		var farthest = (T)null;
		// Only instances strictly farther than minDistance and strictly nearer than maxDistance
		// qualify; null is returned if none do.
		var farthestDistance = minDistance;

		foreach (T instance in Instances)
		{
			var distance = Vector3.Distance(point, instance.transform.position);
			if (distance > farthestDistance && distance < maxDistance)
			{
				farthestDistance = distance;
				farthest = instance;
			}
		}

		return farthest;
	}

	public static T FindNearest(Vector3 point)
	{
		var nearest = (T)null;
		var nearestDistance = float.MaxValue;

		foreach (T instance in Instances)
		{
			var distance = Vector3.Distance(point, instance.transform.position);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = instance;
			}
		}

		return nearest;
	}

	public static T FindNearestExcludeType(Vector3 point, Type exclude)
	{
		var nearest = (T)null;
		var nearestDistance = float.MaxValue;

		foreach (T instance in Instances)
		{
			// The types are compared exactly, so subclasses of exclude are still considered.
			if (instance.GetType() == exclude) continue;

			var distance = Vector3.Distance(point, instance.transform.position);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = instance;
			}
		}

		return nearest;
	}

	public static float FindNearestDistance(Vector3 point)
	{
		var nearestDistance = float.MaxValue;

		foreach (T instance in Instances)
		{
			var distance = Vector3.Distance(point, instance.transform.position);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
			}
		}

		// float.MaxValue is returned when the list is empty.
		return nearestDistance;
	}

	public static T FindRandom()
	{
		// The int overload of Random.Range excludes its upper bound, so the index runs from 0 to
		// Count - 1.
		return Instances[UnityEngine.Random.Range(0, Instances.Count)];
	}

	public static T FindRandomExclude(T exclude)
	{
		var list = new List<T>(Mathf.Max(Instances.Count - 1, 0));

		foreach (T instance in Instances)
		{
			if (instance != exclude)
			{
				list.Add(instance);
			}
		}

		// Null when no instance other than exclude exists.
		if (list.Count <= 0) return null;

		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static List<T> FindClosest(Vector3 point, int count)
	{
		var list = new List<T>(Mathf.Min(count, Instances.Count));

		// Each pass picks the nearest instance not yet chosen; with count 3 it picks the first,
		// second and third nearest, and it stops early once the instances run out.
		for (int i = 0; i < count; i++)
		{
			var closest = (T)null;
			var closestDistance = float.MaxValue;

			foreach (T instance in Instances)
			{
				if (list.Contains(instance)) continue;
				var distance = Vector3.Distance(point, instance.transform.position);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closest = instance;
				}
			}

			if (closest == null) break;
			list.Add(closest);
		}

		return list;
	}
}
