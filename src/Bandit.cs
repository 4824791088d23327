using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// A thief that flies to a random rocket piece, drags it away, then destroys both the piece and
/// itself. It flees when a lander or policeman comes within 7 units.
/// </summary>
[SelectionBase]
public class Bandit : CivilianVehicle
{
    private Coroutine carryFunc;
    private Coroutine updateFunc;
    private GameObject Carrying;

    public override void OnEnable()
    {
        base.OnEnable();

        TypedObjectTracking<Bandit>.OnEnable(this);

        // Carrying is cleared here because a pooled or re-enabled bandit must not keep a piece
        // from its last life.
        Carrying = null;

        updateFunc = StartCoroutine(DoSteal());
        // The watch coroutine has no stored handle, so Flee never stops it and it can call Flee
        // again every 2 to 3 seconds.
        StartCoroutine(DoWatch());
    }

    public override void OnDisable()
    {
        base.OnDisable();

        TypedObjectTracking<Bandit>.OnDisable(this);
    }

    /// <summary>
    /// Called to flee from the player and destroy itself.
    /// </summary>
    public void Flee(GameObject from)
    {
        // Stealing and carrying are stopped first, so a fleeing bandit drops its pull on the
        // piece.
        if (updateFunc != null)
        {
            StopCoroutine(updateFunc);
            updateFunc = null;
        }

        if (carryFunc != null)
        {
            StopCoroutine(carryFunc);
            carryFunc = null;
        }

        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "FLEE", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
        // DoFlee is stored in updateFunc, so a later Flee call replaces it instead of running
        // alongside it.
        updateFunc = StartCoroutine(DoFlee(from));
    }

    /// <summary>
    /// Routine that checks for the nearest player or policeman to run away from, if its close enough, run away
    /// </summary>
    public IEnumerator DoWatch()
    {
        while(true)
        {
            yield return new WaitForSeconds(Random.Range(2f, 3f));

            { 
                Lander closestLander = TypedObjectTracking<Lander>.FindNearest(this.transform.position);
                if (closestLander != null)
                {
                    // Get distance from nearest player
                    Vector3 offset = closestLander.transform.position - this.transform.position;
                    float distance = offset.SafeMagnitude();

                    if(distance < 7f)
                    {
                        Flee(closestLander.gameObject);
                    }
                }
            }

            {
                BearPoliceman closestPolice = TypedObjectTracking<BearPoliceman>.FindNearest(this.transform.position);
                if (closestPolice != null)
                {
                    // Get distance from nearest policeman
                    Vector3 offset = closestPolice.transform.position - this.transform.position;
                    float distance = offset.SafeMagnitude();

                    if(distance < 7f)
                    {
                        Flee(closestPolice.gameObject);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Routine that plays whenever an object thief is running away.
    /// </summary>
    public IEnumerator DoFlee(GameObject from)
    {
        while(true)
        {
            // Current, randomly find a point in-range and go there
            yield return DoFlyTo(this.transform.position + Random.onUnitSphere * 100f, 3f, 2f, 30f);

            if(Carrying != null)
            {
                // The carried piece is destroyed after the first flee hop, even though the carry
                // coroutine has already been stopped.
                Destroy(Carrying);
            }
        }
    }

    /// <summary>
    /// Main routine that handles stealing objects.
    /// </summary>
    public IEnumerator DoSteal()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // Find candidates to target
            List<RocketPiece> targets = TypedObjectTracking<RocketPiece>.Instances;

            if (targets.Count > 0)
            {
                // Choose a random one. We'll lazily destroy destroyed items
                RocketPiece target = targets[Random.Range(0, targets.Count)];

                if (target != null)
                {
                    yield return DoFlyTo(target.gameObject, Vector3.zero, true, 1f, 4f, 30f, 20f);
                    yield return new WaitForSeconds(1f);

                    // Wait a bit, then try to steal the object
                    if (target == null)
                        continue;

                    // Announce the theft
                    GamePopupMessage.Popup(this.transform.position + Vector3.up * 0.5f, "STEAL", Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

                    // Any earlier carry is stopped so only one pull acts on a piece at a time.
                    if (carryFunc != null)
                    {
                        StopCoroutine(carryFunc);
                    }

                    carryFunc = StartCoroutine(DoCarry(target.gameObject));
                    Carrying = target.gameObject;

                    yield return DoFlyTo(this.transform.position + Random.onUnitSphere * 100f, 3f, 4f, 30f);

                    if (target != null)
                    {
                        Destroy(target.gameObject);
                    }

                    // The bandit removes itself after one successful theft. The break is reached
                    // only if Destroy is deferred to the end of the frame.
                    Destroy(this.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Routine to drag a game object around
    /// </summary>
    public IEnumerator DoCarry(GameObject obj)
    {
        Rigidbody body = obj.GetComponent<Rigidbody>();
        RocketPiece rocket = obj.GetComponent<RocketPiece>();

        while(true)
        {
            // This acts as a spring toward the bandit, with a stiffness of 25 times the offset.
            // Each frame the piece also loses 5 percent of its velocity so it does not keep
            // swinging.
            Vector3 ofs = this.transform.position - body.position;
            Vector3 pull = ofs * 25f;

            body.velocity *= 0.95f;
            body.AddForce(pull);

            yield return null;
        }
    }
}
