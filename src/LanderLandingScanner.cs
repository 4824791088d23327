/*
 * Tracks a 0 to 1 landing readiness value for the lander. A coroutine started on enable checks for
 * WorldSolid geometry within 0.5 units of the scanner, then raycasts toward every ray target. The
 * value rises quickly while all checks pass and decays slowly otherwise, and Disable suspends
 * scanning on a tweened timer. Separate methods project downward to the surface to get a landing
 * position and build a surface normal from three ray hits.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LanderLandingScanner : MonoBehaviour
{
    private Lander parent;
    public Transform[] rayTargets;

    /// <summary>
    /// Landing readiness in 0..1; each passing scan raises it by 7.5 × deltaTime and each failing
    /// one lowers it by 0.25 × deltaTime.
    /// </summary>
    private float value = 0.0f;
    /// <summary>
    /// Positive while scanning is suspended; Disable sets it to 1 and tweens it back to 0.
    /// </summary>
    private float disabled = 0.0f;
    private LayerMask mask;

    private Collider[] scanColliders;
    private RaycastHit hitCache = new RaycastHit();

    public void OnEnable()
    {
        parent = GetComponentInParent<Lander>();
        mask = LayerMask.GetMask("WorldSolid");
        scanColliders = new Collider[8];
        hitCache = new RaycastHit();
        StartCoroutine(DoScanningLoop());
    }

    public IEnumerator DoScanningLoop()
    {
        while (true) {
            // A full pass also waits a frame after the overlap test and after each successful ray,
            // so with three targets it spans at least five frames.
            yield return null;
            if (disabled > 0.0f) {
                value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
                continue;
            }

            Vector3 scanPos = transform.position;
            float scanRadius = 0.5f;
            int count = Physics.OverlapSphereNonAlloc(scanPos, scanRadius, scanColliders, mask, QueryTriggerInteraction.Ignore);
            bool valid = count > 0;

            if (!valid) {
                value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
                continue;
            }

            yield return null;

            bool all = true;
            foreach (var target in rayTargets) {
                Vector3 src = transform.position;
                Vector3 dst = target.position;
                Vector3 ofs = dst - src;

                Vector3 dir = ofs.SafeNormalize();
                float len = ofs.SafeMagnitude();

                // The ray ends at the target, so it succeeds only if solid geometry lies between
                // the scanner and that target.
                bool hit = Physics.Raycast(src, dir, out hitCache, len, mask, QueryTriggerInteraction.Ignore);

                if (!hit) {
                    all = false;
                    break;
                }

                yield return null;
            }

            if (!all) {
                value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
                continue;
            }

            value = Mathf.MoveTowards(value, 1.0f, 7.5f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Runs the same checks as one loop pass, but in a single call without the intermediate yields.
    /// </summary>
    public void xUpdate()
    {    
        if (disabled > 0.0f) {
            value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
            return;
        }

        Vector3 scanPos = transform.position;
        float scanRadius = 0.5f;
        int count = Physics.OverlapSphereNonAlloc(scanPos, scanRadius, scanColliders, mask, QueryTriggerInteraction.Ignore);
        bool valid = count > 0;

        if (!valid) {
            value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
            return;
        }

        bool all = true;
        foreach (var target in rayTargets) {
            Vector3 src = transform.position;
            Vector3 dst = target.position;
            Vector3 ofs = dst - src;

            Vector3 dir = ofs.SafeNormalize();
            float len = ofs.SafeMagnitude();

            bool hit = Physics.Raycast(src, dir, out hitCache, len, mask, QueryTriggerInteraction.Ignore);

            if (!hit) {
                all = false;
                break;
            }
        }

        if (!all) {
            value = Mathf.MoveTowards(value, 0.0f, 0.25f * Time.deltaTime);
            return;
        }

        value = Mathf.MoveTowards(value, 1.0f, 7.5f * Time.deltaTime);
    }

    /// <summary>
    /// Notion of surface isn't analogous to how lander already works since it just boils
    /// things down to world position.
    /// 
    /// This will let us find the surface itself though, so that we can handle normals and things.
    /// </summary>
    public Vector3 CalculateSurfaceLandingPoint()
    {
        // Unlike the scanning checks, these queries also include the Default layer.
        int mask = LayerMask.GetMask("Default","WorldSolid");

        Vector3 fallback = transform.position;
        RaycastHit hitCache = new RaycastHit();

        Vector3 src = transform.position;
        // Casts one unit straight down; on a miss, the lander's current position is returned
        // unchanged.
        Vector3 dst = transform.position + Vector3.down;
        Vector3 ofs = dst - src;

        Vector3 dir = ofs.SafeNormalize();
        float dist = 1.0f;
        bool found = Physics.Raycast(src, dir, out hitCache, dist, mask, QueryTriggerInteraction.Ignore);
        if (!found) {
            return parent.transform.position; // void
        }

        // Offset from the landing anchor to the lander root, so the returned root position puts
        // the anchor on the hit point.
        Vector3 diff = parent.transform.position - parent.landingAnchor.position;
        return hitCache.point + diff;
    }

    /// <summary>
    /// Notion of surface isn't analogous to how lander already works since it just boils
    /// things down to world position.
    /// </summary>
    public Vector3 CalculateSurfaceLandingNormal()
    {
        int mask = LayerMask.GetMask("Default","WorldSolid");

        Vector3 tL = Vector3.zero;
        Vector3 tR = Vector3.zero;
        Vector3 tF = Vector3.zero;

        // Needs exactly three targets, read in order as left, right and front; otherwise, or if
        // any ray misses, world up is returned.
        if (rayTargets.Length != 3) {
            return Vector3.up;
        }

        bool all = true;
        for (int i = 0; i < 3; i++) {
            var target = rayTargets[i];
            var hitCache = new RaycastHit();

            Vector3 src = transform.position;
            Vector3 dst = target.position;
            Vector3 ofs = dst - src;

            Vector3 dir = ofs.SafeNormalize();
            float len = ofs.SafeMagnitude();

            bool found = Physics.Raycast(src, dir, out hitCache, len, mask, QueryTriggerInteraction.Ignore);
            if (!found) {
                all = false;
                break;
            }

            if (i == 0) tL = hitCache.point;
            if (i == 1) tR = hitCache.point;
            if (i == 2) tF = hitCache.point;
        }

        if (!all) { // missed
            return Vector3.up;
        }

        // Cross product of the two edges from the first hit. The result is not normalized: its
        // length is twice the triangle's area, and its sign depends on the targets' winding.
        var normal = Vector3.Cross(tR - tL, tF - tL);
        return normal;
    }

    public float GetLandingCoefficient()
    {
        return value;
    }

    public bool IsReadyToLand()
    {
        if (disabled > 0.0f) return false;
        // Requires full readiness, so a value of 0.99 still returns false.
        return value >= 1.0f;
    }

    public void Disable(float time)
    {
        disabled = 1.0f;
        // Tweens disabled from 1 to 0 over time seconds; scanning resumes only when it reaches 0,
        // and value decays until then.
        DOTween.To(() => disabled, (x) => disabled = x, 0.0f, time);
    }
}
