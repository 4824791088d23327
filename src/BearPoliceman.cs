/*
 * Drives a flying police vehicle that registers itself for nearest-instance lookups and runs an
 * endless think loop. Every 2–3 seconds it finds the nearest tracked Bandit, flies to it, makes it
 * flee, chases it and then heads for the nearest Lander. With no bandit it sometimes takes a
 * random shove and waits until it has come to rest.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class BearPoliceman : CivilianVehicle
{
    private WorldQuery query;
    /// <summary>
    /// The think coroutine is started anew on every enable.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        query = new WorldQuery();
        StartCoroutine(DoThink());
        TypedObjectTracking<BearPoliceman>.OnEnable(this);
    }
    public override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<BearPoliceman>.OnDisable(this);
    }
    public GameObject FindNearbyBandit()
    {
        var bandit = TypedObjectTracking<Bandit>.FindNearest(transform.position);
        if (bandit != null)
        {
            return bandit.gameObject;
        }
        return null;
    }
    public IEnumerator DoThink()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
            var banditObj = FindNearbyBandit();
            if (banditObj != null)
            {
                GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "SEARCH", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
                // The bandit can be destroyed during this flight. Unity's null check below catches
                // that before the bandit is told to flee.
                yield return DoFlyTo(banditObj, Vector3.up * 2f, true, 6f, 5f, 60f, 20f);
                if (banditObj != null)
                {
                    GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "CHASE", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
                    var banditScript = banditObj.GetComponent<Bandit>();
                    banditScript.Flee(gameObject);
                    yield return DoFlyTo(banditObj, Vector3.up * 2f, true, 8f, 1f, 10f, 20f);
                    var lander = TypedObjectTracking<Lander>.FindNearest(transform.position);
                    yield return DoFlyTo(lander.gameObject, Vector3.up * 2f, true, 2f, 1f, 10f, 20f);
                }
            }
            else
            {
                // Half of the idle passes do nothing and go straight back to the 2–3 second wait.
                if (RandomExtension.Roll(0.5f))
                {
                    yield return DoIdle();
                    yield return DoWaitStop();
                }
            }
        }
    }
    public IEnumerator DoIdle()
    {
        body.AddForce(UnityEngine.Random.onUnitSphere * 100f, ForceMode.Acceleration);
        yield return new WaitForSeconds(0.2f);
    }
    public IEnumerator DoWaitStop()
    {
        // Counts consecutive frames with squared speed under 0.1, which is a speed under about
        // 0.32. Any faster frame resets the count, so it returns only after 16 slow frames in a
        // row.
        var counter = 0;
        while (true)
        {
            var lsq = body.velocity.sqrMagnitude;
            if (lsq < 0.1f)
            {
                counter++;
            }
            else
            {
                counter = 0;
            }
            if (counter > 15)
                break;
            yield return null;
        }
    }
}
