/*
 * A fire-fighting vehicle that, once sent to a fire, shows a prompt, waits ten seconds and flies
 * to a random point above and beside the fire. There it brakes and sprays water in five rounds,
 * moving to a new random point between rounds, while a side coroutine keeps it level. IsBusy is
 * set true when the job starts and cleared only after the last round. GoHome flies it back to its
 * FireStation and then destroys it, or destroys it at once if it has no Home. Instances are
 * tracked through TypedObjectTracking while enabled.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class BearFireman : CivilianVehicle
{
    WorldQuery query;

    public FireStation Home;

    public GameObject PfbWaterBomb;
    public GameObject Target;

    public ParticleSystem WaterSprayParticles;

    public BearFireman()
    {
    }
    public override void OnEnable()
    {
        IsBusy = false;
        WaterSprayParticles.Stop();
        base.OnEnable();

        TypedObjectTracking<BearFireman>.OnEnable(this);

        query = new WorldQuery();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<BearFireman>.OnDisable(this);
    }

    private void ShootWaterAtTarget(Transform target)
    {
        // The bomb spawns at the firefighter's position, so it ignores the firefighter's own
        // collider.
        GameObject bomb = GameObject.Instantiate(PfbWaterBomb, this.transform.position, Quaternion.identity);
        Collider bombCollider = bomb.GetComponent<Collider>();
        Collider attackerCollider = GetComponent<Collider>();
        Physics.IgnoreCollision(bombCollider, attackerCollider);

        Rigidbody rb = bomb.GetComponent<Rigidbody>();
        rb.mass = 1f;
        rb.useGravity = false;
        Vector3 dir = (target.position - rb.position).normalized;

        // VelocityChange sets a speed of 30 toward the target regardless of mass, and with gravity
        // off the bomb flies straight.
        Vector3 bomblaunchdir = dir * 30f;
        rb.AddForce(bomblaunchdir, ForceMode.VelocityChange);
    }

    IEnumerator HandleHoldUpright(float seconds)
    {
        // Levels pitch and roll each frame while keeping yaw, until the given seconds have passed.
        float until = Time.time + seconds;
        while (Time.time < until)
        {
            yield return null;
            Vector3 eulor = transform.eulerAngles;
            eulor.x = 0f;
            eulor.z = 0f;
            body.TorqueTowards(Quaternion.Euler(eulor), Time.deltaTime * 10, 360);
        }
    }

    public void GoHome()
    {
        StartCoroutine(DoGoHome());
    }

    private IEnumerator DoGoHome()
    {
        // Without a home the firefighter is removed at once rather than flying anywhere.
        if (Home == null)
        {
            GameObject.Destroy(this.gameObject);
            yield break;
        }

        yield return StartCoroutine(DoFlyToPath(Home.gameObject, Vector3.zero, false, 2f, 2f, 30f, null));

        Destroy(this.gameObject);
    }

    public void DeployToFire(GameObject fire)
    {
        Target = fire;
        StartCoroutine(DoPutOutFire(fire));
    }

    private IEnumerator DoPutOutFire(GameObject fire)
    {
        IsBusy = true;

        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "PREPARING", Color.red, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

        yield return new WaitForSeconds(10f);

        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "READY", Color.red, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

        // The destination is 5 units above the fire plus a random FlattenXZ direction scaled to 10
        // to 15 units.
        yield return DoFlyToPath(fire.gameObject, Vector3.up * 5f + UnityEngine.Random.onUnitSphere.FlattenXZ().normalized * UnityEngine.Random.Range(10f, 15f), false, 10f, 2f, 30f, null);

        IsBusy = true;
        // The levelling coroutine is allowed up to 60 s and is stopped explicitly once spraying
        // ends.
        Coroutine holdupright = StartCoroutine(HandleHoldUpright(60f));

        yield return StartCoroutine(DoBrake());

        // Time drops by one each pass, so a start of 5 gives five spray rounds.
        float time = 5f;
        while (time > 0f)
        {
            time--;

            GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, "WATER", Color.blue, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

            // Re-aims the spray at the fire from the current position before each burst.
            WaterSprayParticles.transform.rotation = Quaternion.LookRotation((fire.transform.position - transform.position).normalized, Vector3.up);
            WaterSprayParticles.Play();

            // Eight waits of 0.25 s make each burst last two seconds.
            for (int i = 0; i < 8; i++)
            {
                yield return new WaitForSeconds(0.25f);
            }

            WaterSprayParticles.Stop();

            yield return new WaitForSeconds(1f);

            yield return DoFlyTo(fire.gameObject, Vector3.up * 5f + UnityEngine.Random.onUnitSphere.FlattenXZ().normalized * UnityEngine.Random.Range(10f, 15f), false, 8f, 3f, 5f, 20f);
            yield return StartCoroutine(DoBrake());

            yield return new WaitForSeconds(1f);
        }

        StopCoroutine(holdupright);

        IsBusy = false;
    }

    /// <summary>
    /// Finishes after more than 15 consecutive frames with squared speed under 0.1 (speed below
    /// about 0.32); any faster frame resets the count.
    /// </summary>
    public IEnumerator DoWaitStop()
    {
        int counter = 0;
        while (true)
        {
            float lsq = this.body.velocity.sqrMagnitude;
            if (lsq < 0.1f)
            {
                counter++;
            }
            else
            {
                counter = 0;
            }

            if (counter > 15)
            {
                break;
            }
            yield return null;
        }
    }

}
