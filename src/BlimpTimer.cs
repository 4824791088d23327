/*
 * Shows a floating round timer and money readout while a play round is on. Start hides the object
 * and hooks a handler onto game state changes. On entering Game, GameHard or BulletHell, the
 * handler pops the object in and starts three coroutines: a timer, a money counter and a bob.
 * Their handles live in locals that the closure shares, so each later change stops them first.
 * Leaving those states shrinks the object out. BulletHell counts up from RoundStarted, while the
 * other states count down to RoundEnds and tint the digits as time runs low.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class BlimpTimer : MonoBehaviour
{
    /// <summary>
    /// Tint targets for the countdown: ColorOK at the start and whenever more than 30 seconds
    /// remain, ColorWarning under 30, and ColorError under 10.
    /// </summary>
    public Color ColorOK;
    public Color ColorWarning;
    public Color ColorError;
    public TMP_Text Timer;
    public TMP_Text Score;

    /// <summary>
    /// Rich text template whose MM, SS and MS letter pairs get digits written over them by the
    /// timer coroutines. string.Copy gives this component its own instance rather than the literal.
    /// The coroutines pass it to ReplaceAtRaw without using any return value, then hand it to
    /// SetText.
    /// </summary>
    private string timeFormat = string.Copy("<size=80%>MM:</size><size=100%>SS</size><size=50%>:MS</size>");

    /// <summary>
    /// Rest position that the bob oscillates about, read from the Rigidbody in Start; it stays at
    /// the zero vector when there is no Rigidbody.
    /// </summary>
    private Vector3 startPos;

    public void Start()
    {
        var rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            this.startPos = rb.position;
        }

        // Declared as locals so the state change delegate below captures them, and every call of
        // that delegate reads and writes these same three handles.
        Coroutine threadGameTimer = null;
        Coroutine threadMoneyCounter = null;
        Coroutine threadBobbing = null;

        // The object starts hidden. The delegate is held by EventManager, not by this object, so
        // it still runs while the object is inactive and is what reactivates it.
        gameObject.SetActive(false);

        // Offsets are found once and reused for every frame's digit writes; for the template above
        // they are 10, 31 and 51, so MM takes 10-11, SS 31-32 and MS 51-52.
        int minIndex = timeFormat.IndexOf("MM");
        int secIndex = timeFormat.IndexOf("SS");
        int msIndex = timeFormat.IndexOf("MS");

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += delegate (GameState oldState, GameState newState)
        {
            // This check comes before the stops, so with the setting on, coroutines already
            // running keep running and the object is neither shown nor hidden.
            if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableScoreboardFromShowing)
                return;

            // Stopping all three first means a change between two play states, such as Game to
            // BulletHell, restarts each coroutine instead of leaving two timers running.
            this.StopAndNullify(ref threadGameTimer);
            this.StopAndNullify(ref threadMoneyCounter);
            this.StopAndNullify(ref threadBobbing);

            if (newState == GameState.Game || newState == GameState.GameHard || newState == GameState.BulletHell)
            {
                if (Timer != null)
                {
                    Timer.color = Color.white;
                }
                if (Timer != null)
                {
                    Timer.color = Color.white;
                }

                gameObject.SetActive(true);

                transform.DOKill(true);
                // OutBack overshoots past 1 before settling, giving a pop-in that begins after a
                // 0.3 second delay; the spawn sound hangs on OnStart, so it plays when the growth
                // begins, not at the state change.
                transform.localScale = Vector3.one * 0.001f;
                transform.DOScale(1.0f, 0.35f).SetEase(Ease.OutBack).SetDelay(0.3f).OnStart(() =>
                {
                    AudioManager.PlayEvent("blimp_spawn", transform.position);
                });

                // BulletHell counts the time up, the other rounds count it down.
                threadGameTimer = StartCoroutine(newState == GameState.BulletHell
                    ? HandleGameTimerCountUp(timeFormat, minIndex, secIndex, msIndex)
                    : HandleGameTimer(timeFormat, minIndex, secIndex, msIndex));
                threadMoneyCounter = StartCoroutine(HandleMoneyCounter());
                threadBobbing = StartCoroutine(DoMoveUpDown());
            }
            else if (oldState == GameState.Game || oldState == GameState.BulletHell || oldState == GameState.GameHard)
            {
                AudioManager.PlayEvent("blimp_despawn", transform.position);

                transform.DOKill(true);
                transform.DOScale(0.001f, 0.30f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);
                    gameObject.SetActive(false);
                });
            }
        };
    }

    /// <summary>
    /// Bobs the blimp half a unit up and down about startPos.
    /// </summary>
    IEnumerator DoMoveUpDown()
    {
        var rb = GetComponent<Rigidbody>();

        while (true)
        {
            // Time.time drives the sine, so the phase follows game time rather than when the
            // coroutine started, and one full cycle takes 2π, about 6.28 seconds.
            rb.MovePosition(startPos + Vector3.up * Mathf.Sin(Time.time) * 0.5f);
            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator HandleMoneyCounter()
    {
        // Starting at -1 makes the first poll write the text unless money is itself -1, since only
        // a changed value updates the display.
        int lastMoney = -1;

        Transform scoreTransform = null;
        if (Score != null)
        {
            scoreTransform = Score.transform;
        }
        if (Score != null)
        {
            scoreTransform = Score.transform;
        }

        Tween scaleTween = null;

        while (true)
        {
            yield return null;

            int currentMoney = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money;

            if (lastMoney == currentMoney)
                continue;

            lastMoney = currentMoney;

            if (Score != null)
            {
                // Pads to at least four digits: 42 shows as 0042, while 12345 keeps all five.
                Score.SetText(string.Format("{0:0000}", currentMoney));
            }
            if (Score != null)
            {
                Score.SetText(string.Format("{0:0000}", currentMoney));
            }

            // A two-loop Yoyo ends where it began, so completing the previous tween returns the
            // transform to its resting scale. The next target is then taken from that rest, not
            // from a mid-squash value. From (1, 1, 1) it squashes to (0.75, 1.25, 1) in 0.05
            // seconds and back in another 0.05.
            if (scaleTween != null)
                scaleTween.Complete();

            scaleTween = scoreTransform.DOScale(new Vector3(scoreTransform.localScale.x - 0.25f, scoreTransform.localScale.y + 0.25f, scoreTransform.localScale.z), 0.05f).SetLoops(2, LoopType.Yoyo);
        }
    }

    IEnumerator HandleGameTimerCountUp(string timeFormat, int minuteIndex, int secondIndex, int msIndex)
    {
        TextMeshCurved curved = null;

        if (Timer != null)
        {
            curved = Timer.GetComponent<TextMeshCurved>();
        }

        while (true)
        {
            yield return null;

            // Elapsed time since the round began: 75.25 seconds gives Minutes 1, Seconds 15 and
            // Milliseconds 250; Minutes is the component below 60, so hours are not shown.
            TimeSpan time = TimeSpan.FromSeconds(Time.time - SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.RoundStarted);

            // Each pair of writes fills one slot, with the higher CharAtPlace index going to the
            // left character; milliseconds use places 2 and 1, so place 0 is not shown.
            StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex, time.Minutes.CharAtPlace(1));
            StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex + 1, time.Minutes.CharAtPlace(0));

            StringExtensions.ReplaceAtRaw(timeFormat, secondIndex, time.Seconds.CharAtPlace(1));
            StringExtensions.ReplaceAtRaw(timeFormat, secondIndex + 1, time.Seconds.CharAtPlace(0));

            StringExtensions.ReplaceAtRaw(timeFormat, msIndex, time.Milliseconds.CharAtPlace(2));
            StringExtensions.ReplaceAtRaw(timeFormat, msIndex + 1, time.Milliseconds.CharAtPlace(1));

            if (Timer != null)
            {
                Timer.SetText(timeFormat);
            }
            if (Timer != null)
            {
                Timer.SetText(timeFormat);
            }

            if (curved != null)
            {
                curved.ReRender();
            }
        }
    }

    IEnumerator HandleGameTimer( string timeFormat, int minuteIndex, int secondIndex, int msIndex )
    {
        bool shownWarning = false;
        bool shownRedWarning = false;

        TextMeshCurved curved = null;

        if (Timer != null)
        {
            curved = Timer.GetComponent<TextMeshCurved>();
        }

        if (Timer != null)
        {
            Timer.DOColor(ColorOK, 0.5f);
        }
        if (Timer != null)
        {
            Timer.DOColor(ColorOK, 0.5f);
        }

        shownWarning = false;
        shownRedWarning = false;

        while (true)
        {
            yield return null;

            float remaining = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.RoundEnds - Time.time;
            TimeSpan time = TimeSpan.FromSeconds(remaining);

            // The two reverts run before the two warnings, so if RoundEnds moves later the tint
            // steps back in order. With both flags set at 8 seconds left and 40 now left, the
            // first check tints Warning, the second tints OK, and neither warning fires.
            if (shownRedWarning && time.TotalSeconds > 10)
            {
                shownRedWarning = false;

                if (Timer != null)
                {
                    Timer.DOColor(ColorWarning, 0.5f);
                }
                if (Timer != null)
                {
                    Timer.DOColor(ColorWarning, 0.5f);
                }
            }

            if (shownWarning && time.TotalSeconds > 30)
            {
                shownWarning = false;

                if (Timer != null)
                {
                    Timer.DOColor(ColorOK, 0.5f);
                }
                if (Timer != null)
                {
                    Timer.DOColor(ColorOK, 0.5f);
                }
            }

            if (!shownWarning && time.TotalSeconds < 30)
            {
                shownWarning = true;

                if (Timer != null)
                {
                    Timer.DOColor(ColorWarning, 0.5f);
                }
                if (Timer != null)
                {
                    Timer.DOColor(ColorWarning, 0.5f);
                }
            }

            if (!shownRedWarning && time.TotalSeconds < 10)
            {
                shownRedWarning = true;

                if (Timer != null)
                {
                    Timer.DOColor(ColorError, 0.5f);
                }
                if (Timer != null)
                {
                    Timer.DOColor(ColorError, 0.5f);
                }
            }

            // At or under 0.1 seconds, all six digit positions are set to zero instead of writing
            // small or negative TimeSpan components.
            if (remaining <= 0.1f)
            {
                StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex, '0');
                StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex + 1, '0');

                StringExtensions.ReplaceAtRaw(timeFormat, secondIndex, '0');
                StringExtensions.ReplaceAtRaw(timeFormat, secondIndex + 1, '0');

                StringExtensions.ReplaceAtRaw(timeFormat, msIndex, '0');
                StringExtensions.ReplaceAtRaw(timeFormat, msIndex + 1, '0');

                if (Timer != null)
                {
                    Timer.SetText(timeFormat);
                }
                if (Timer != null)
                {
                    Timer.SetText(timeFormat);
                }

                if (curved != null)
                {
                    curved.ReRender();
                }

                // The zeros are held for 4 seconds. The loop then idles until the state is Game or
                // GameHard again, and the flags are cleared so the thresholds can fire for the
                // next countdown.
                yield return new WaitForSeconds(4.0f);

                while (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
                SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
                {
                    yield return null;
                }

                shownWarning = false;
                shownRedWarning = false;
                continue;
            }
            else
            {
                StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex, time.Minutes.CharAtPlace(1));
                StringExtensions.ReplaceAtRaw(timeFormat, minuteIndex + 1, time.Minutes.CharAtPlace(0));

                StringExtensions.ReplaceAtRaw(timeFormat, secondIndex, time.Seconds.CharAtPlace(1));
                StringExtensions.ReplaceAtRaw(timeFormat, secondIndex + 1, time.Seconds.CharAtPlace(0));

                StringExtensions.ReplaceAtRaw(timeFormat, msIndex, time.Milliseconds.CharAtPlace(2));
                StringExtensions.ReplaceAtRaw(timeFormat, msIndex + 1, time.Milliseconds.CharAtPlace(1));
            }

            yield return null;

            if (Timer != null)
            {
                Timer.SetText(timeFormat);
            }
            if (Timer != null)
            {
                Timer.SetText(timeFormat);
            }

            if (curved != null)
            {
                curved.ReRender();
            }
        }
    }
}
