/*
 * Spawns a group of cruising birds once at start and previews their flight corridor in the editor.
 * Each clone of birdProto becomes a child placed at a random point within birdSpread of this
 * object. It gets this component's travel distance, speed and respawn interval copied onto its
 * BirdUnit, and is then launched along this object's facing.
 */
using UnityEngine;

public class BirdFlock : MonoBehaviour
{
    public GameObject birdProto;
    public int numBirds = 5;
    public float birdSpread = 5f;
    public float birdTravelDistance = 100f;
    public float birdFlySpeed = 360f;
    public float birdRespawnInterval = 4f;

    private void Start()
    {
        SpawnBirds();
    }
    private void SpawnBirds()
    {
        for (int i = 0; i < numBirds; i++)
        {
            var birdPos = transform.position + Random.insideUnitSphere * birdSpread;
            var birdRot = transform.rotation;
            // SetActive(true) makes each clone live whatever the prototype's own active state. The
            // settings are copied before PlayFlightCruiseControl because its coroutines read them
            // when they start.
            var bird = Instantiate(this.birdProto, transform);
            bird.transform.position = birdPos;
            bird.transform.rotation = birdRot;
            bird.SetActive(true);
            var bu = bird.GetComponent<BirdUnit>();
            bu.birdTravelDistance = birdTravelDistance;
            bu.birdFlySpeed = birdFlySpeed;
            bu.birdRespawnInterval = birdRespawnInterval;
            bu.PlayFlightCruiseControl();
        }
    }
    private void OnDrawGizmosSelected()
    {
        var startPos = transform.position;
        var endPos = startPos + transform.forward * birdTravelDistance;
        // Reseeding with a fixed value puts the preview spheres on the same spots every redraw; it
        // also resets UnityEngine.Random's shared state.
        Random.InitState(1);
        Gizmos.color = new Color(1, 0, 0, 1);
        Gizmos.DrawWireSphere(startPos, birdSpread);
        Gizmos.color = new Color(1, 1, 1, 1);
        for (int i = 0; i < numBirds; i++)
        {
            Gizmos.DrawSphere(startPos + Random.insideUnitSphere * birdSpread, 0.5f);
        }
        Gizmos.color = new Color(0, 1, 0, 1);
        Gizmos.DrawWireSphere(endPos, birdSpread);
        Gizmos.DrawSphere(endPos, birdSpread * 0.25f);
        Gizmos.color = new Color(1, 1, 1, 1);
        Gizmos.DrawLine(startPos, endPos);
        Gizmos.color = new Color(1, 1, 1, 0.5f);
        // These four offset lines outline the corridor, of radius birdSpread, between the start
        // and end spheres.
        Gizmos.DrawLine(startPos + Vector3.up * birdSpread, endPos + Vector3.up * birdSpread);
        Gizmos.DrawLine(startPos + Vector3.down * birdSpread, endPos + Vector3.down * birdSpread);
        Gizmos.DrawLine(startPos + Vector3.right * birdSpread, endPos + Vector3.right * birdSpread);
        Gizmos.DrawLine(startPos + Vector3.left * birdSpread, endPos + Vector3.left * birdSpread);
    }
}
