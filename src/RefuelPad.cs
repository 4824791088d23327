/*
 * Refuels a Lander parked on the pad. RefuelPadTrigger calls RefuelStart on entry and RefuelStop
 * on exit. A single DoRefuel coroutine waits for the lander to come to rest, then raises its fuel
 * each frame until it reaches fuelMax, with popups at the start and the end.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RefuelPad : MonoBehaviour
{
    //----------------------------------------
    public void RefuelStart(Lander lander)
    {
        // Restarting by name leaves at most one refuel running, and RefuelStop relies on the same
        // name.
        StopCoroutine("DoRefuel");
        StartCoroutine("DoRefuel", lander);
    }

    //----------------------------------------
    public void RefuelStop(Lander lander)
    {
        // Stops whichever refuel is running, whatever lander is passed; no COMPLETE popup follows.
        StopCoroutine("DoRefuel");
    }

    //----------------------------------------
    public IEnumerator DoRefuel(Lander lander)
    {
        // Counted on every start, including landers that are already full or leave before
        // refuelling.
        SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.Refuels++;

        var body = lander.GetComponent<Rigidbody>();
        while (true)
        {
            float speed = body.velocity.SafeMagnitude();
            // Checked once per frame until the speed is at most 0.05.
            if (speed <= 0.05f)
            {
                break;
            }
            yield return null;
        }
        if (lander.fuel >= lander.fuelMax)
        {
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "REFUEL",
            Color.green, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

        // Each frame adds deltaTime times the rate; with rate 20 at 50 frames per second that is
        // 0.4 per frame, and the last step can carry fuel slightly past fuelMax.
        while (lander.fuel < lander.fuelMax)
        {
            lander.fuel += Time.deltaTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderFuelRefuelRate;
            yield return null;
        }
        GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "COMPLETE",
            Color.green, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
    }
}
