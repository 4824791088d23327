/*
 * Replaces itself with a splash prefab when hit hard enough.
 */
using UnityEngine;

[SelectionBase]
public class WaterBomb : MonoBehaviour
{
    public GameObject pfbSplash;

    public void OnEnable()
    {
    }

    public void OnCollisionEnter(Collision collision)
    {
        float magnitudeThresholdLanderDestroy = 200;
        // Only a relative impact speed above 200 explodes the bomb, so a 150 hit does nothing.
        if (collision.relativeVelocity.SafeMagnitude() > magnitudeThresholdLanderDestroy)
        {
            Explode();
        }
    }

    public void Explode()
    {
        // The splash copies the bomb's position and rotation before the bomb is destroyed.
        var splash = GameObject.Instantiate(pfbSplash);
        splash.transform.position = transform.position;
        splash.transform.rotation = transform.rotation;
        Destroy(gameObject);
    }
}
