/*
 * After pickup, this passenger runs a stop/go game that alternates STOP and GO phases and measures
 * how far the lander travels. HandleStopGo checks once per second whether the last second's
 * movement passed or failed the current phase. A pass pays out time and pickups through
 * DoRewardStopGo and switches the phase, and a phase also switches after 10 s without a pass.
 * DoSwitchState flips the shared phase fields and the UI colours. After enough switches, the UI
 * shrinks away and the passenger becomes ready for drop-off.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using TMPro;

public class BearPassengerStopGo : BearPassenger
{
    public Renderer TrafficLight;
    public Transform UIParent;
    public Image MeterForeground;
    public Slider MeterSlider;
    public TMP_Text InstructionText;

    Coroutine StopGoRoutine;

    /// <summary>
    /// These three fields are shared by DoSwitchState and HandleStopGo. Each switch resets the
    /// timer and the movement total.
    /// </summary>
    float lastSwitchAt;
    float currentMove;
    bool wantsToStop;

    public override void OnLanderPickup(Lander lander)
    {
        base.OnLanderPickup(lander);
        StopGoRoutine = StartCoroutine(HandleStopGo(lander));
    }

    public override void OnLanderDropoff(DropoffZone zone)
    {
        // The routine is stopped before the base drop-off handling runs.
        if (StopGoRoutine != null)
            StopCoroutine(StopGoRoutine);
        base.OnLanderDropoff(zone);
    }

    protected override void OnLanderDropoffFail()
    {
        if (StopGoRoutine != null)
            StopCoroutine(StopGoRoutine);
        base.OnLanderDropoffFail();
    }

    IEnumerator DoSwitchState(Vector3 center)
    {
        lastSwitchAt = Time.time;
        wantsToStop = !wantsToStop;
        currentMove = 0f;
        // The text and colour all come from wantsToStop: red STOP or green GO.
        var popup = GamePopupMessage.Popup(center + (Vector3.up), wantsToStop ? "STOP!" : "GO!", wantsToStop ? Color.red : Color.green, 3f);
        popup.Lift(2.5f, 1.35f);
        popup.Timer(1.5f);
        InstructionText.SetText(wantsToStop ? "STOP!" : "GO!");
        InstructionText.color = wantsToStop ? Color.red : Color.green;
        MeterForeground.color = wantsToStop ? Color.red : Color.green;
        yield return new WaitForSeconds(0.25f);
    }

    IEnumerator HandleStopGo(Lander lander)
    {
        var trafficMaterial = TrafficLight.material;
        var landerBody = lander.body;
        var lastLanderPos = landerBody.position;
        wantsToStop = false;
        var lastReward = Time.time;
        var rewardEvery = 1f;
        var maximumMove = 15f;
        currentMove = 0f;
        var switchStopEvery = 10f;
        lastSwitchAt = Time.time;
        var landerVolume = lander.pickupCollectionVolume;
        var switchCount = 0;
        var maxSwitchCount = 3;
        var player = Player.Instance.head;
        // The first switch makes the opening phase STOP, because wantsToStop starts false.
        yield return StartCoroutine(DoSwitchState(landerBody.position));
        while (true)
        {
            yield return null;
            var posDelta = (landerBody.position - lastLanderPos).magnitude;
            lastLanderPos = landerBody.position;
            // Sums the lander's per-frame travel, not its net displacement.
            currentMove += posDelta;
            // A timed-out phase also counts toward the switch limit.
            if (Time.time > lastSwitchAt + switchStopEvery)
            {
                yield return StartCoroutine(DoSwitchState(landerBody.position));
                switchCount++;
                // The opening switch is not counted, so the fourth counted switch ends the game
                // after five phases.
                if (switchCount > maxSwitchCount)
                    break;
                continue;
            }

            // GO fills the meter with movement and STOP drains it. Moving 7.5 of 15 units shows
            // 0.5 either way.
            MeterSlider.value = wantsToStop ? (1f - (currentMove / maximumMove)) : (currentMove / maximumMove);
            // The UI eases to 3 units below the lander and faces the player on the horizontal
            // plane.
            UIParent.position = Vector3.Lerp(UIParent.position, lander.transform.position - Vector3.up * 3f, Time.deltaTime * 10f);
            var dir = player.transform.position.FlattenXZ() - UIParent.position;
            var flat = dir.FlattenXZ().normalized;
            var rot = Quaternion.LookRotation(flat, Vector3.up);
            UIParent.rotation = rot;

            // Movement is judged over one-second windows. The total is cleared at every check, so
            // a pass depends on that second alone.
            if (Time.time < lastReward + rewardEvery)
                continue;

            lastReward = Time.time;
            if (wantsToStop)
            {
                // STOP passes when the lander moved 15 units or less in the window.
                var movedTooMuch = currentMove > maximumMove;
                currentMove = 0;
                if (movedTooMuch)
                    continue;

                yield return StartCoroutine(DoRewardStopGo(landerBody.position, landerVolume));
                yield return new WaitForSeconds(0.25f);
                yield return StartCoroutine(DoSwitchState(landerBody.position));
                switchCount++;
                if (switchCount > maxSwitchCount)
                    break;
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                // GO needs at least 15 units in one second to pass.
                var didntMoveEnough = currentMove < maximumMove;
                currentMove = 0f;
                if (didntMoveEnough)
                    continue;

                yield return StartCoroutine(DoRewardStopGo(landerBody.position, landerVolume));
                yield return new WaitForSeconds(0.25f);
                yield return StartCoroutine(DoSwitchState(landerBody.position));
                switchCount++;
                if (switchCount > maxSwitchCount)
                    break;
            }
        }

        UIParent.DOScale(0.01f, 0.25f).OnComplete(() =>
        {
            UIParent.gameObject.SetActive(false);
        });
        ConfigureReadyForDropoff();
        yield return new WaitForSeconds(0.25f);
    }

    IEnumerator DoRewardStopGo(Vector3 center, PickupCollectionVolume landerVolume)
    {
        // Each reward adds 1 s of game time and 2 pickups. The pickups are collected straight into
        // the lander's volume, 0.05 s apart.
        var rewardTime = 1f;
        var rewardCount = 2;
        GamePopupMessage.Popup(center + (Vector3.up * 0.5f), $"+{rewardTime}s", Color.green, 2f).Lift(4.5f, 1.5f).Timer(2f);
        // The money popup is delayed 0.75 s so it does not overlap the time popup.
        DOVirtual.DelayedCall(0.75f, () =>
        {
            GamePopupMessage.Popup(center + (Vector3.up * 0.5f), $"+{rewardCount}$", Color.yellow, 2f).Lift(4.5f, 1.75f).Timer(2.5f);
        });
        SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(rewardTime);
        for (int i = 0; i < rewardCount; i++)
        {
            var pickupObject = Instantiate(pfbRewardPickup, transform.position, Quaternion.identity);
            var pickup = pickupObject.GetComponent<Pickup>();
            landerVolume.Collect(pickup);
            yield return new WaitForSeconds(0.05f);
        }
    }

    public override int CalculateRewardTime()
    {
        // Truncation drops the half: a base of 5 gives 12.5, which becomes 12.
        return (int)(base.CalculateRewardTime() * 2.5f);
    }

    public override int CalculateRewardCount()
    {
        return (int)(base.CalculateRewardCount() * 2.5f);
    }
}
