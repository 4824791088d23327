/*
 * Shows one tooltip on the lander when the game enters FirstTimeStartup and removes it once the
 * lander is flying. Entering Game, BulletHell or GameHard sets CancelTrigger. That ends a waiting
 * step and makes any later step exit at once.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;

public class TutorialManager : MonoBehaviour
{
    public GameObject PfbTooltip;

    bool CancelTrigger = false;

    void OnEnable()
    {
        EventManager.Instance.EventGameStateChanged += OnGameStateChange;
    }

    void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (newState == GameState.FirstTimeStartup)
        {
            StartCoroutine(DoShortTutorial());
        }

        if (newState == GameState.Game || newState == GameState.BulletHell || newState == GameState.GameHard)
        {
            CancelTrigger = true;
        }
    }

    IEnumerator DoShortTutorial()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        yield return StartCoroutine(DoStep("TAXI/TRIGGER_START_FLY", () => { return lander.landerState == Lander.LanderState.Flying; }));
    }

    IEnumerator DoStep(string stepLoc, Func<bool> CancelIftrue = null)
    {
        if (CancelTrigger) yield break;

        var lander = TypedObjectTracking<Lander>.Instances[0];

        GameObject newTooltip = Instantiate(PfbTooltip, lander.transform.position, lander.transform.rotation);
        var tooltip = newTooltip.GetComponent<TutorialTooltip>();
        tooltip.Configure(lander.transform, lander.controller.input, stepLoc);

        // The step ends when the tooltip is destroyed elsewhere, when CancelTrigger is set, or
        // when the optional predicate returns true.
        while (newTooltip != null && !CancelTrigger && !(CancelIftrue != null && CancelIftrue()))
            yield return null;

        if (newTooltip != null)
        {
            // The tooltip shrinks to 0.01 over 0.25 s and is then destroyed. The coroutine resumes
            // once the tween finishes.
            yield return newTooltip.transform.DOScale(0.01f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
            {
                Destroy(newTooltip, 0.01f);
            }).WaitForCompletion();
        }
    }

}
