/*
 * Top rocket part that launches the whole stack once its male slot connects. OnConnection walks
 * down the chain through each male-to-female link, locking every joint on the way and collecting
 * the hosts top first. It passes the list to RocketOrderManager and then to DoTakeoff. DoTakeoff
 * frees all pieces, calls their OnTakeOff, and flies this piece upward while curving it toward +X
 * for 30 seconds. At the end it destroys every listed object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RocketPieceTop : RocketPiece
{
    //-----------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();

        {
            var male = GetComponentInChildren<ConnectionSlotMale>();
            // Added on top of the base OnConnectionMale handler on the same slot.
            male.onConnection += OnConnection;
        }
    }

    //-----------------------------------------
    public void OnConnection(ConnectionSlotFemale female)
    {
        var male = GetComponentInChildren<ConnectionSlotMale>();

        var list = new List<GameObject>();

        // Each pass handles one link and assumes the current male is connected; the walk ends at
        // the first host with no male slot, so three stacked pieces give top, middle, bottom.
        while (true)
        {
            var slot1 = male.GetHost();
            var joint1 = slot1.GetComponent<ConfigurableJoint>();

            list.Add(slot1.gameObject);

            slot1.StopJointForceSet();

            // An infinite break force keeps this joint from breaking during the launch.
            joint1.breakForce = Mathf.Infinity;

            var female1 = male.GetConnectedFemale();
            var slot2 = female1.GetHost();

            male = slot2.hostMale;
            if (male == null)
            {
                list.Add(slot2.gameObject);
                break;
            }
        }

        SingletonMonoBehaviourOnDemand<RocketOrderManager>.Instance.NotifyRocketLaunch(list);

        StartCoroutine(DoTakeoff(list));
    }

    //-----------------------------------------
    private IEnumerator DoTakeoff(List<GameObject> objs)
    {
        var prev = GetComponent<Rigidbody>();

        yield return new WaitForSeconds(0.5f);

        foreach (var obj in objs)
        {
            var piece = obj.GetComponent<RocketPiece>();
            var pieceBody = obj.GetComponent<Rigidbody>();
            // Making each piece non-kinematic hands it back to physics for the flight.
            pieceBody.isKinematic = false;

            piece.OnTakeOff();
        }

        yield return new WaitForSeconds(0.5f);

        float force = 5f;
        float accel = 0.5f;
        float accelaccel = 0.01f;

        var body = GetComponent<Rigidbody>();
        body.isKinematic = false;

        float time = 30f;

        var dir = Vector3.up;
        while (time > 0f)
        {
            // Only this body is pushed. Force grows each frame by accel, which itself grows by
            // 0.01, so successive frames apply 5, 5.5, 6.01, then 6.53, and the total depends on
            // frame rate.
            body.AddForce(dir * force, ForceMode.Acceleration);

            // The turn toward +X happens only while more than 10 seconds remain, so the last 10
            // seconds keep a fixed heading.
            if (time > 10f)
            {
                dir = Vector3.Slerp(dir, Vector3.right, 0.1f * Time.deltaTime);
            }

            force += accel;
            accel += accelaccel;
            time -= Time.deltaTime;
            yield return null;
        }

        // Every collected object is destroyed once the 30 seconds run out.
        foreach (var obj in objs)
        {
            Destroy(obj.gameObject);
        }
    }
}
