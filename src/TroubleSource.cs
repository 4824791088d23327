/*
 * Marks a place where bandits can dock; it registers with TypedObjectTracking while enabled and
 * counts as troubled when any docking area has a child.
 */
using UnityEngine;

public class TroubleSource : MonoBehaviour
{
    public Transform[] banditDockingAreas;

    public void OnEnable()
    {
        TypedObjectTracking<TroubleSource>.OnEnable(this);
    }
    public void OnDisable()
    {
        TypedObjectTracking<TroubleSource>.OnDisable(this);
    }

    public bool HasTrouble()
    {
        // A null docking array means the source never reports trouble.
        if (banditDockingAreas != null)
        {
            foreach (var t in banditDockingAreas)
            {
                if (t.childCount > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
