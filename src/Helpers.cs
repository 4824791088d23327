/*
 * Static helpers for scene objects. They find a descendant by name, inactive ones included, and
 * take the first match in GetComponentsInChildren order, which can be obj itself. A point can also
 * be pushed away from nearby colliders with random raycasts.
 */
using UnityEngine;

public class Helpers : MonoBehaviour
{

    // Get child gameobject by name
    public static GameObject GetChildObj(GameObject obj, string name) {
        Component[] trs = obj.GetComponentsInChildren(typeof(Transform), true);

        foreach (Transform t in trs)
        {
            if(t.gameObject.name == name) { return t.gameObject; }
        }
        
        return null;
    }

    // Get child gameobject position by name
    public static Vector3 GetChildObjLocalPos(GameObject obj, string name) {
        Component[] trs = obj.GetComponentsInChildren(typeof(Transform), true);
        // Both the fallback and a match give world positions, taken from transform.position.
        var nullpos = obj.transform.position;

        foreach (Transform t in trs)
        {
            if(t.gameObject.name == name) { return t.gameObject.transform.position; }
        }
        
        return nullpos;
    }

    // Find and eject point from wall,floor or ceiling
    public static Vector3 IterativeCollisionEject(Vector3 point, float radius, LayerMask mask, int iterations, float step)
    {
        RaycastHit hit = new RaycastHit();

        var col = radius;

        // Try projecting the point outside the walls
        for (int i = 0; i < iterations;i++)
        {
            // The random direction makes the result differ from run to run. With zero iterations
            // the point comes back unchanged.
            Vector3 randomVec = Random.onUnitSphere;

            bool hitIt = Physics.Raycast(point, randomVec, out hit, radius, mask, QueryTriggerInteraction.Ignore);
            if (hitIt)
            {
                // The point moves step units directly away from the hit point.
                Vector3 colNorm = (point - hit.point);
                colNorm = colNorm.SafeNormalize();
                point += colNorm * step;
            }
        }

        return point;
    }
}
