/*
 * Drives a dropped bear baby from fall to despawn in one Start coroutine. It falls for a second
 * with light drag, then the parachute opens and heavy drag slows it while it is levelled each
 * frame, until a sphere cast finds terrain below. Then the chute closes, the baby shrinks and is
 * destroyed. Abort, dropoff or game-state events destroy it at once, and CancelDespawn ends the
 * sequence early.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class BearBabyPickup : MonoBehaviour
{
    public Transform Parachute;
    public LayerMask TerrainMask;

    public bool CancelDespawn;
    public bool ParachuteOpen;

    private IEnumerator Start()
    {
        ParachuteOpen = false;
        CancelDespawn = false;
        Parachute.gameObject.SetActive(false);
        Animator anims = GetComponentInChildren<Animator>();
        Rigidbody rb = GetComponent<Rigidbody>();

        rb.drag = 1f;

        yield return new WaitForSeconds(1f);

        anims.SetTrigger("ParachuteOpen");
        Parachute.gameObject.SetActive(true);
        ParachuteOpen = true;

        yield return new WaitForSeconds(.1f);

        // Drag 25 is applied 0.1 s after the open trigger, so the chute animation starts before
        // the fall slows.
        rb.drag = 25f;
        while (true)
        {
            yield return null;

            // Setting CancelDespawn ends the coroutine here, so after that this routine neither
            // levels nor despawns the baby.
            if (CancelDespawn)
            {
                yield break;
            }

            // Only yaw is kept, so the torque turns the body back to level pitch and roll.
            Vector3 originalRot = transform.eulerAngles;
            originalRot.x = 0f;
            originalRot.z = 0f;
            Quaternion targetRot = Quaternion.Euler(originalRot);
            rb.TorqueTowards(targetRot, 0.75f, 360f);

            RaycastHit info;
            // Sweeps a 1-unit sphere 5 units down against TerrainMask, ignoring triggers; a hit
            // means the ground is close.
            bool nearGround = Physics.SphereCast(rb.position, 1f, Vector3.down, out info, 5f, TerrainMask, QueryTriggerInteraction.Ignore);
            if (nearGround)
            {
                break;
            }
        }

        anims.SetTrigger("ParachuteClose");
        yield return new WaitForSeconds(0.1f);
        Parachute.gameObject.SetActive(false);
        rb.drag = 1f;
        yield return new WaitForSeconds(1f);

        ParticleManager.PlayEffect("BlipDisappear", rb.position);

        // Waits for the 0.25 s shrink to 0.01 scale to finish before destroying.
        yield return transform.DOScale(0.01f, 0.25f).WaitForCompletion();
        Destroy(gameObject);
    }

    private void OnEnable()
    {
        // Handlers added here are removed in OnDisable, which keeps the event manager's
        // subscriptions balanced.
        TypedObjectTracking<BearBabyPickup>.OnEnable(this);

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnAbort;
    }

    private void OnDisable()
    {
        TypedObjectTracking<BearBabyPickup>.OnDisable(this);

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnAbort;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnAbort;
    }

    /// <summary>
    /// Two overloads match the different event signatures, and both simply vanish.
    /// </summary>
    private void OnAbort(GameState old, GameState newState)
    {
        Vanish();
    }

    private void OnAbort(Lander lander, DropoffZone pickup, DropoffZone dropoff)
    {
        Vanish();
    }

    private void Vanish()
    {
        Rigidbody directionRB = GetComponent<Rigidbody>();
        ParticleManager.PlayEffect("BlipDisappear", directionRB.position);

        Destroy(gameObject);
    }

    /// <summary>
    /// Closes the chute the same way the landing path does, without ending Start's coroutine.
    /// </summary>
    public void HideParachute()
    {
        StartCoroutine(DoHideParachute());
    }

    private IEnumerator DoHideParachute()
    {
        Animator anims = GetComponentInChildren<Animator>();
        Rigidbody rb = GetComponent<Rigidbody>();

        anims.SetTrigger("ParachuteClose");
        yield return new WaitForSeconds(0.1f);
        Parachute.gameObject.SetActive(false);
        rb.drag = 1f;
    }
}
