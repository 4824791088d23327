/*
 * Makes the ring quit the application when a Lander enters it. It forces itself enabled, hooks its
 * own handler onto EventLanderEntered, and records the label's world pose so farewell text can be
 * shown there after the ring collapses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class InteractiveRingExitGame : InteractiveRing
{
    protected override void OnEnable()
    {
        base.OnEnable();
        Enabled = true;
        EventLanderEntered += OnExitGame;

        LabelStartPos = Label.transform.position;
        LabelStartRot = Label.transform.rotation;
    }

    protected override void OnDisable()
    {
        EventLanderEntered -= OnExitGame;
        base.OnDisable();
    }

    public void OnExitGame(Lander lander, InteractiveRing ring)
    {
        StartCoroutine(DoQuitGame());
    }

    Vector3 LabelStartPos;
    Quaternion LabelStartRot;

    IEnumerator DoQuitGame()
    {

        // The label is detached so the ring's collapse tween does not move or scale it, then put
        // back at its recorded pose. It shrinks away after 2 s and is parented back.
        Label.transform.SetParent(null);
        Label.transform.DOKill();
        Label.transform.position = LabelStartPos;
        Label.transform.rotation = LabelStartRot;        
        Label.transform.localScale = Vector3.one * 6.279302f;
        Label.SetText(LOC.Get("TAXI/THANKS_FOR_PLAYING"));

        Label.transform.DOScale(0, 1f).SetDelay(2f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            Label.transform.SetParent(this.transform);
        });

        if (AnalyticsManager.CurrentSession == null || !SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OptionEnableAnonymousAnalytics)
        {
            Debug.LogWarning("No analytics session or opted out, quitting without submitting.");
            yield return new WaitForSeconds(1f);
            SingletonMonoBehaviourOnDemand<AnalyticsManager>.Instance.AlreadyAttemptedExitSubmit = true;
            ApplicationQuitWrapper.Quit();
            yield break;
        }

        SingletonMonoBehaviourOnDemand<AnalyticsManager>.Instance.AlreadyAttemptedExitSubmit = true;
        SingletonMonoBehaviourOnDemand<AnalyticsManager>.Instance.SubmitCurrentSession();

        yield return new WaitForSeconds(1f);

        // After submitting and a fixed 1 s wait, quitting waits while the manager reports
        // BusySending, for at most 5 s more. Quit therefore comes between 1 and about 6 s after
        // submission.
        float timeout = Time.time + 5f;
        while (SingletonMonoBehaviourOnDemand<AnalyticsManager>.Instance.BusySending && Time.time < timeout)
            yield return null;

        ApplicationQuitWrapper.Quit();
    }
}
