/*
 * Estimates a world-space center and bounding radius for a GameObject from its own or child
 * colliders and renderers. Components are looked up lazily on the first query and the results are
 * cached; objects not marked static then refresh the cache every frame in a coroutine. Disabling
 * the component or calling OnScriptReload clears the scanned flag, so the next query scans again.
 */
using System.Collections;
using UnityEngine;
using Solvanix.Util.Extension;

public class GameObjectCenterRadiusHelper : MonoBehaviour
{
    bool scanned;
    SphereCollider sphereCollider;
    Collider selfCollider;
    Renderer selfRenderer;
    Collider childCollider;
    Renderer childRenderer;

    Vector3 cachedCenter;
    float cachedRadius;

    public void OnScriptReload()
    {
        scanned = false;
    }

    IEnumerator DoInternalUpdate()
    {
        while (true)
        {
            cachedCenter = DoEstimateCenter();
            cachedRadius = DoEstimateRadius();

            yield return null;
        }
    }

  	void Scan()
    {
        // An inactive object is not scanned: the flag stays false and the previously cached values
        // are returned.
        if (!gameObject.activeInHierarchy)
            return;

        sphereCollider = gameObject.GetComponent<SphereCollider>();
        selfCollider = gameObject.GetComponent<Collider>();
        selfRenderer = gameObject.GetComponent<Renderer>();
        // GetComponentInChildren also checks this object itself, so the child fields are reached
        // below only when the object has no collider or renderer of its own.
        childCollider = gameObject.GetComponentInChildren<Collider>();
        childRenderer = gameObject.GetComponentInChildren<Renderer>();

        // Cache an initial value
        cachedCenter = DoEstimateCenter();
        cachedRadius = DoEstimateRadius();

        // Mark as scanned
        scanned = true;

        // Static objects keep the values computed here and are never refreshed.
        if (gameObject.isStatic)
            return;

        StartCoroutine(DoInternalUpdate());
    }

    void OnDisable()
    {
        scanned = false;
    }

    public Vector3 EstimateCenter()
    {
        if (!scanned)
            Scan();

        return cachedCenter;
    }

    public float EstimateRadius()
    {
        if (!scanned)
            Scan();

        return cachedRadius;
    }

    float DoEstimateRadius()
    {
        float maxScale = transform.lossyScale.LargestDimensionXYZ();

        // A sphere radius is in local units and so is scaled; bounds are already in world space
        // and are only halved.
        if (sphereCollider)
        {
            return sphereCollider.radius * maxScale;
        }
        if (selfCollider)
        {
            return selfCollider.bounds.size.LargestDimensionXYZ() * 0.5f;
        }
        if (selfRenderer)
        {
            return selfRenderer.bounds.size.LargestDimensionXYZ() * 0.5f;
        }
        if (childCollider)
        {
            return childCollider.bounds.size.LargestDimensionXYZ() * 0.5f;
        }
        if (childRenderer)
        {
            return childRenderer.bounds.size.LargestDimensionXYZ() * 0.5f;
        }

        return 0.0f;
    }

    Vector3 DoEstimateCenter()
    {
        if (sphereCollider)
        {
            // The sphere center is local and is transformed into world space, unlike the bounds
            // centers below.
            return transform.TransformPoint(sphereCollider.center);
        }
        if (selfCollider)
        {
            return selfCollider.bounds.center;
        }
        if (selfRenderer)
        {
            return selfRenderer.bounds.center;
        }
        if (childCollider)
        {
            return childCollider.bounds.center;
        }
        if (childRenderer)
        {
            return childRenderer.bounds.center;
        }

        return transform.position;
    }
}
