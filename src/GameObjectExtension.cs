using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers on GameObject and MonoBehaviour, callable as extensions or through the class name.
/// </summary>
public static class GameObjectExtension
{
    /// <summary>
    /// Stops the coroutine if one is running and clears the field, so a null handle is safe.
    /// </summary>
    public static void StopAndNullify(this MonoBehaviour self, ref Coroutine routine)
    {
        if (routine != null)
        {
            self.StopCoroutine(routine);
        }
        routine = null;
    }

    public static void StopAndNullify(this MonoBehaviour self, ref IEnumerator routine)
    {
        if (routine != null)
        {
            self.StopCoroutine(routine);
        }
        routine = null;
    }

    /// <summary>
    /// Stops only; the caller's variable is passed by value, so it keeps its reference.
    /// </summary>
    public static void StopAndNullify(this IEnumerator routine, MonoBehaviour owner)
    {
        if (routine != null)
        {
            owner.StopCoroutine(routine);
        }
    }

    /// <summary>
    /// True when the object's layer bit is set in the mask; a LayerMask converts to the int.
    /// </summary>
    public static bool IsInLayerMask(this GameObject self, int mask)
    {
        return (mask & (1 << self.layer)) != 0;
    }

    /// <summary>
    /// Covers the object's own colliders and those of its active children.
    /// </summary>
    public static void DisableCollidersInChildren(this GameObject self)
    {
        foreach (Collider collider in self.GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }
    }

    public static void EnableCollidersInChildren(this GameObject self)
    {
        foreach (Collider collider in self.GetComponentsInChildren<Collider>())
        {
            collider.enabled = true;
        }
    }

    /// <summary>
    /// Estimated through a GameObjectCenterRadiusHelper, added on first use and caching its answer.
    /// </summary>
    public static Vector3 EstimateCenter(this GameObject self)
    {
        return self.EnsureComponent<GameObjectCenterRadiusHelper>().EstimateCenter();
    }

    public static float EstimateRadius(this GameObject self)
    {
        return self.EnsureComponent<GameObjectCenterRadiusHelper>().EstimateRadius();
    }

    public static bool HasComponent<T>(this GameObject self) where T : Component
    {
        return self.GetComponent<T>() != null;
    }

    /// <summary>
    /// Returns the existing component, or adds one.
    /// </summary>
    public static T EnsureComponent<T>(this GameObject self) where T : Component
    {
        T component = self.GetComponent<T>();
        if (component == null)
        {
            component = self.AddComponent<T>();
        }
        return component;
    }
}
