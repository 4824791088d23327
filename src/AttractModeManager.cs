/*
 * When the game state becomes Attract, this shows a child camera and starts two endless
 * coroutines: one spawns single items through LevelManager2 every 0.2 to 0.5 seconds, and the
 * other keeps flying the camera to random dropoff zones and glancing around them. Leaving Attract
 * despawns everything, stops both loops and hides the camera again. The camera is looked up in
 * OnEnable, so that must run before any state change is handled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class AttractModeManager : SingletonMonoBehaviourOnDemand<AttractModeManager>
{
    private Camera cam;
	public void OnEnable() 
	{
        // Passing true finds the camera even while it is inactive, and it stays hidden until
        // attract mode starts.
        cam = GetComponentInChildren<Camera>(true);
        cam.gameObject.SetActive(false);

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }
	public void OnDisable() 
	{
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    public void OnGameStateChanged(GameState oldState, GameState newState)
	{
        if (oldState == GameState.Attract)
		{
            SingletonMonoBehaviourOnDemand<LevelManager2>.Instance.DespawnAll();
            StopAllCoroutines();

            cam.gameObject.SetActive(false);
        }

        if (newState == GameState.Attract)
		{
            cam.gameObject.SetActive(true);
            cam.targetDisplay = 0;

            StartCoroutine(DoFlyLoop());
            StartCoroutine(DoPlatformsUp());
        }
	}

    IEnumerator DoPlatformsUp()
	{
		while(true)
		{
			yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));

			SingletonMonoBehaviourOnDemand<LevelManager2>.Instance.DebugSpawnSingle();
		}
	}

    IEnumerator DoFlyLoop()
    {
        while(true)
        {
            List<DropoffZone> dropzones = TypedObjectTracking<DropoffZone>.Instances;
            // With no dropoff zones it waits one frame and retries, so the empty list is never
            // indexed.
            if (dropzones.Count == 0) { yield return null; continue; }

            Vector3 camPos = cam.transform.position;

            DropoffZone dropzone = dropzones[Random.Range(0, dropzones.Count)];
            Vector3 dropzoneOfs = dropzone.transform.position - camPos;
            Vector3 dropzoneAboveLook = dropzone.transform.position + Vector3.up * 2.5f;
            Vector3 dropzoneAbove = dropzone.transform.position + Vector3.up * 7.5f;
            // The stop point is 7.5 units above the zone and 8 units back toward the camera along
            // the flattened direction. For example, a camera at (0,10,0) and a zone at (20,0,0)
            // give a stop point of (12,7.5,0).
            Vector3 dropzoneEdge = dropzoneAbove + VectorExtension.FlattenXZ(dropzoneOfs).SafeNormalize() * -8;

            Vector3 target = dropzoneEdge;

            Vector3 ofs = camPos - target;
            float len = ofs.SafeMagnitude();
            float speed = 2.5f;

            // Duration is distance over 2.5 units per second, so 20 units take 8 seconds, and the
            // look tween ends after 75% of that.
            float time = len / speed;

            cam.transform.DOMove(target, time).SetEase(Ease.InOutQuint);
            cam.transform.DOLookAt(dropzoneAboveLook, time * 0.75f).SetEase(Ease.InOutCubic);

            yield return new WaitForSeconds(time);
            yield return null;

            float glanceTime = 2;
            // The upper bound is drawn again on every loop check, so the glance count does not
            // come from a single draw.
            for (int i = 0; i < Random.Range(2,6); i++)
            {
                cam.transform.DOLookAt(
                    dropzoneAboveLook + cam.transform.forward * 4 + Random.onUnitSphere.FlattenXZ().SafeNormalize() * Random.Range(1f, 4f),
                    glanceTime
                ).SetEase(Ease.InOutQuad);

                yield return new WaitForSeconds(Random.Range(2f,4f));
            }
        }
    }
}
