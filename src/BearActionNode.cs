/*
 * Marks a spot for bear actions and reports whether any Bear on the Friendly layer is within one
 * unit of it, trigger colliders included.
 */
using UnityEngine;

[SelectionBase]
[ExecuteInEditMode]
public class BearActionNode : MonoBehaviour
{
    public string[] overrideAnimations;
    public Transform tfmApproach;

    WorldQuery query;

    public BearActionNode()
    {
    }

    public void OnEnable()
    {
        // The class runs in edit mode too, so the query exists and IsOccupied works in the editor.
        query = new WorldQuery();
    }

    public bool IsOccupied()
    {
        int layerMask = LayerMask.GetMask("Friendly");
        float checkRadius = 1f;
        query.ScanSphereByComponent<Bear>(transform.position, checkRadius, layerMask, QueryTriggerInteraction.Collide);
        if (query.results.Count > 0)
        {
            return true;
        }
        return false;
    }
}
