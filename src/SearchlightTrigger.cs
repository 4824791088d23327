/*
 * Relays the spotlight cone's trigger enter and exit events, for objects on SearchMask, to the
 * SearchlightCar above it.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class SearchlightTrigger : MonoBehaviour
{
    public LayerMask SearchMask;
    private SearchlightCar ParentCar;
    private MeshCollider ConeCollider;

    void Start()
    {
        ParentCar = GetComponentInParent<SearchlightCar>();
        ConeCollider = GetComponent<MeshCollider>();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsInLayerMask(SearchMask) == false)
        {
            return;
        }
        // Every masked entry restarts the watch, even while a target is already being watched; any
        // masked exit resumes patrol.
        ParentCar.OnFoundTarget(other.transform);
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsInLayerMask(SearchMask) == false)
        {
            return;
        }
        ParentCar.OnLostTarget(other.transform);
    }
}
