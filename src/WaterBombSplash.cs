/*
 * Destroys its own object five seconds after each enable.
 */
using UnityEngine;

[SelectionBase]
public class WaterBombSplash : MonoBehaviour
{
    public void OnEnable()
    {
        Destroy(gameObject, 5);
    }
}
