/*
 * A physical spin switch. The player spins a rigidbody mount about its vertical axis, and each
 * frame its y angular velocity fills or drains spinCounter between 0 and 1, which also lowers the
 * mount by up to 2.5 units. At full charge the forward spin is cut and the switch latches.
 * DoSwitchReturn then pulls the mount toward its start angle for a second, fires switchEvent and
 * drains the counter before unlatching. While latched, Update ignores spin, so the event fires
 * once per charge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SelectionBase]
public class SpinSwitch : MonoBehaviour
{
    public float spinCounter;

    public Transform tfmCenterMount;
    public Transform tfmDownMount;
    public UnityEngine.Events.UnityEvent switchEvent;

    public Collider ignoreCollision;
    public Collider[] ignoreCollisionTargets;

    private Rigidbody centerMountBody;
    private bool switchState;

    /// <summary>
    /// World y angle of this switch at enable; the mount is eased back toward it at both ends of
    /// the range and during the return.
    /// </summary>
    private float originAngle;
    public void OnEnable()
    {
        centerMountBody = tfmCenterMount.GetComponent<Rigidbody>();
        this.originAngle = transform.eulerAngles.y;

        // Collision pairs are set up on each enable and only when both fields are assigned.
        if (ignoreCollision != null && ignoreCollisionTargets != null)
        {
            foreach (Collider ignoreTarget in ignoreCollisionTargets)
            {
                Physics.IgnoreCollision(ignoreCollision, ignoreTarget);
            }
        }
    }

    /// <summary>
    /// Applies a tenth of the torque used by ForceSpin.
    /// </summary>
    public void ForceSpinForDoor()
    {
        centerMountBody.AddRelativeTorque(0, 150, 0, ForceMode.Acceleration);
    }
    public void Update()
    {
        float duration = 1;
        if (switchState == false)
        {
            float angVel = centerMountBody.angularVelocity.y;

            // Adds angular velocity scaled by frame time over 2π, so roughly one full turn
            // fills the counter; reverse spin drains it.
            spinCounter += angVel / (duration * Mathf.PI * 2 / Time.deltaTime);
            spinCounter = Mathf.Clamp01(spinCounter);

            if (spinCounter >= 0.999f)
            {
                spinCounter = 1;
                // Only reverse (negative) spin is kept at full charge, and the rotation is eased
                // halfway back to the origin angle.
                centerMountBody.angularVelocity = new Vector3(0, Mathf.Min(centerMountBody.angularVelocity.y, 0), 0);
                centerMountBody.MoveRotation(Quaternion.Lerp(centerMountBody.rotation, Quaternion.AngleAxis(originAngle, Vector3.up), 0.5f));

                // tell to open
                if (switchState == false)
                {
                    switchState = true;
                    StartCoroutine("DoSwitchReturn");
                }
            }
            if (spinCounter <= 0.00001f)
            {
                spinCounter = 0;
                // Mirror case when empty: forward spin is kept and reverse spin is cut, so the
                // counter can't be driven below zero.
                centerMountBody.angularVelocity = new Vector3(0, Mathf.Max(centerMountBody.angularVelocity.y, 0), 0);
                centerMountBody.MoveRotation(Quaternion.Lerp(centerMountBody.rotation, Quaternion.AngleAxis(originAngle, Vector3.up), 0.5f));
            }
        }
        float yPosValue = spinCounter * 2.5f;
        // Velocity is zeroed and the local position overwritten each frame, so the mount only
        // turns; a counter of 0.4 sinks it 1 unit.
        centerMountBody.velocity = Vector3.zero;
        centerMountBody.transform.localPosition = new Vector3(0, -yPosValue, 0);
    }

    /// <summary>
    /// Draining at 0.1 per second takes 10 s from full, so the switch stays latched for about 11 s;
    /// each frame the rotation moves 30% of the way to the origin angle.
    /// </summary>
    public IEnumerator DoSwitchReturn()
    {
        float returnRate = 0.1f;
        float delay = 1;
        while (delay > 0)
        {
            centerMountBody.velocity = Vector3.zero;
            centerMountBody.MoveRotation(Quaternion.Lerp(centerMountBody.rotation, Quaternion.AngleAxis(originAngle, Vector3.up), 0.3f));
            delay -= Time.deltaTime;
            yield return null;
        }
        switchEvent.Invoke();
        while (spinCounter > 0)
        {
            centerMountBody.velocity = Vector3.zero;
            centerMountBody.MoveRotation(Quaternion.Lerp(centerMountBody.rotation, Quaternion.AngleAxis(originAngle, Vector3.up), 0.3f));
            spinCounter -= returnRate * Time.deltaTime;
            yield return null;
        }
        switchState = false;
    }

    public void ForceSpin()
    {
        centerMountBody.AddRelativeTorque(0, 1500, 0, ForceMode.Acceleration);
    }
}
