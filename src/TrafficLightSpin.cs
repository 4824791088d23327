/*
 * Swings a light part between 0° and 90° on a timed cycle while bobbing it, and shows the whole
 * object only during play. OnEnable starts both motions and subscribes to state changes. Outside
 * Game/GameHard, the handler scales the object to zero and stops particle emission, and it
 * restores both otherwise.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

[SelectionBase]
public class TrafficLightSpin : MonoBehaviour
{
    public float cycleTime;
    public float cycleOffset;
    public Transform tfmSpin;

    Vector3 originalScale;
    ParticleSystem Ps;

    public void OnEnable()
    {
        StartCoroutine(DoCycle());
        StartCoroutine(DoWave());

        this.originalScale = this.transform.localScale;
        // A ParticleSystem must exist among the children, because the state handler uses it
        // without a null check.
        this.Ps = GetComponentInChildren<ParticleSystem>();

        EventManager.Instance.EventGameStateChanged += OnGameStateChange;
    }

    void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (newState != GameState.Game && newState != GameState.GameHard)
        {
            // Scaling to zero hides the object while its tweens and coroutine keep running.
            this.transform.localScale = Vector3.zero;
            var emission = Ps.emission;
            emission.enabled = false;
        }
        else
        {
            this.transform.localScale = this.originalScale;
            var emission = Ps.emission;
            emission.enabled = true;
        }
    }

    /// <summary>
    /// The bob is a single endless yoyo tween between the current local position and 0.2 units up,
    /// 1 s each way, and the coroutine ends immediately after creating it.
    /// </summary>
    public IEnumerator DoWave()
    {
        tfmSpin.DOLocalMove(Vector3.up * 0.2f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic);
        yield break;
    }


    public IEnumerator DoCycle()
    {
        // cycleOffset staggers lights that share a cycleTime.
        yield return new WaitForSeconds(cycleOffset);

        while (true)
        {
            // With cycleTime 3 and cycleOffset 1, the 1 s turn to 90° starts at 4 s and the turn
            // back to 0° at 7 s, then the pattern repeats every 6 s.
            yield return new WaitForSeconds(cycleTime);
            tfmSpin.DOLocalRotate(Vector3.up * 90f, 1.0f, RotateMode.FastBeyond360).SetEase(Ease.InOutBack);
            yield return new WaitForSeconds(cycleTime);
            tfmSpin.DOLocalRotate(Vector3.up * 0, 1.0f, RotateMode.FastBeyond360).SetEase(Ease.InOutBack);
        }
    }
}
