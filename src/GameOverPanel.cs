/*
 * Shows the end-of-round results panel and the effects that go with it, driven by game state
 * changes that arrive through the EventManager singleton. Entering Finish starts the mode-unlock
 * checks, the radial check on the tracked lander and a guiding arrow, then opens the panel. The
 * open sequence waits for the lander to land or respawn, places and scales in the panel, and
 * counts the round's money up on the label. It then picks a sound and a confetti burst size from
 * the money and records a new high score in PlayerPrefs. Once the lander flies again it switches
 * the game to Title and scales the panel out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using TMPro;

/// <summary>
/// Empty marker component; OnEnable finds the first one in the scene, and its transform gives the
/// panel's pose when it opens.
/// </summary>
public class GameOverPanelPositionNode : MonoBehaviour
{

}

public class GameOverPanel : MonoBehaviour
{
    public TMP_Text LabelCoins;
    public TMP_Text LabelHighestCoins;
    public TMP_Text TimePlayedCounter;

    public Renderer RendererBody;

    public GameObject PfbRadialCheck;

    public GameObject Confetti;
    public ParticleSystem ConfettiRight;
    public ParticleSystem ConfettiLeft;
    public ParticleSystem Fireworks;

    public Transform HighScoreText;

    public Transform BulletHellUnlockedText;
    public Transform HardModeUnlockedText;
    
    public ParticleSystem HoverRings;

    public bool UseLocalHighscore;

    /// <summary>
    /// Child node that is scaled in and out and activated; the panel's own transform is only
    /// positioned and rotated.
    /// </summary>
    public Transform scaleNode;

    private float LastTouchStart;

    private GameOverPanelPositionNode positionNode;

    /// <summary>
    /// Handle kept so that a later Finish transition can stop a radial check sequence that is still
    /// running before starting a new one.
    /// </summary>
    private Coroutine RadialCheckRoutine;

    // Read once, so every new high score shows the text at its full size.
    private Vector3 highScoreTextScale;

    private void Awake()
    {
        if (HighScoreText != null)
        {
            // Awake runs before DoShowBanner can set this scale to zero, so the authored scale is
            // what gets stored.
            highScoreTextScale = HighScoreText.localScale;
        }
    }

    /// <summary>
    /// Each enable starts hidden: banners off and the panel closed with no animation. The event
    /// handlers are added here and removed in OnDisable, so a disabled panel does not react to
    /// state changes.
    /// </summary>
    private void OnEnable()
    {
        if (HighScoreText != null)
        {
            HighScoreText.gameObject.SetActive(false);
        }
        if (BulletHellUnlockedText != null)
        {
            BulletHellUnlockedText.gameObject.SetActive(false);
        }
        if (HardModeUnlockedText != null)
        {
            HardModeUnlockedText.gameObject.SetActive(false);
        }
        ClosePanelInstant();

        LastTouchStart = Time.time;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnNewHighScore += OnNewHighscore;

        // Null when no marker exists; DoOpenSeq then keeps its fixed fallback pose.
        positionNode = FindObjectOfType<GameOverPanelPositionNode>();
    }

    private void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnNewHighScore -= OnNewHighscore;
    }

    /// <summary>
    /// Raised by DoCountScore once the round's money beats the stored high score.
    /// </summary>
    private void OnNewHighscore(int old, int newScore)
    {
        if (HighScoreText != null)
        {
            StartCoroutine(DoShowBanner(HighScoreText, highScoreTextScale));
        }
    }

    /// <summary>
    /// Pops the banner in to fullScale, holds it 5 seconds, then shrinks and hides it.
    /// </summary>
    private IEnumerator DoShowBanner(Transform banner, Vector3 fullScale)
    {
        banner.localScale = Vector3.zero;
        banner.gameObject.SetActive(true);
        // WaitForCompletion makes the coroutine wait until the pop-in tween ends before the 5
        // second hold starts.
        yield return banner.DOScale(fullScale, 0.25f).SetEase(Ease.OutBack).WaitForCompletion();
        yield return new WaitForSeconds(5f);
        yield return banner.DOScale(0f, 0.25f).SetEase(Ease.InBack).WaitForCompletion();
        banner.gameObject.SetActive(false);
    }

    /// <summary>
    /// The leave-Finish branch runs before the enter-Finish branch, so a running radial check is
    /// stopped and the panel starts closing before anything new is started.
    /// </summary>
    public void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (oldState == GameState.Finish)
        {
            if (this.RadialCheckRoutine != null)
            {
                StopCoroutine(RadialCheckRoutine);
            }
            ClosePanel();
        }
        if (newState == GameState.Finish)
        {
            if (this.RadialCheckRoutine != null)
            {
                StopCoroutine(RadialCheckRoutine);
            }
            var status = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;

            // Money is read once, at the moment Finish is entered, and the same value goes to both
            // unlock checks.
            int score = status.money;

            // Both unlock checks are always started; each returns at once unless the round just
            // left was its required mode.
            StartCoroutine(DoTryUnlockBulletHell(oldState, score));
            StartCoroutine(DoTryUnlockHardMode(oldState, score));
            RadialCheckRoutine = StartCoroutine(DoRadialCheckSequence());
            StartCoroutine(DoShowStartingArrow());
            OpenPanel();
        }
        // On first startup only the radial check and the arrow run; the results panel is not
        // opened.
        if (newState == GameState.FirstTimeStartup)
        {
            RadialCheckRoutine = StartCoroutine(DoRadialCheckSequence());
            StartCoroutine(DoShowStartingArrow());
        }
    }

    public void OpenPanel()
    {
        StartCoroutine(DoOpenSeq());
        StartCoroutine(DoFollowPlayer());
    }

    public void ClosePanel()
    {
        // Killing running tweens first lets the shrink start from whatever scale an unfinished
        // open animation had reached.
        scaleNode.DOKill();
        scaleNode.DOScale(0f, 0.35f).SetEase(Ease.InBack).OnComplete(() => {
            scaleNode.gameObject.SetActive(false);
        });

        if (Confetti != null)
        {
            Confetti.SetActive(false);
        }

        // Passing false stops only this particle system and not its child systems.
        HoverRings.Stop(false);
    }

    public void ClosePanelInstant()
    {
        scaleNode.DOKill();
        scaleNode.localScale = Vector3.zero;
        scaleNode.gameObject.SetActive(false);

        if (Confetti != null)
        {
            Confetti.SetActive(false);
        }

        HoverRings.Stop(false);
    }

    /// <summary>
    /// Runs only after a GameHard round and waits 3 seconds first. Any stored value under the key
    /// counts as already unlocked, because HasKey checks only that the key exists.
    /// </summary>
    private IEnumerator DoTryUnlockBulletHell(GameState oldState, int score)
        {
            if (oldState != GameState.GameHard) { yield break; }

            yield return new WaitForSeconds(3f);

            bool alreadyUnlockedBulletHell = PlayerPrefs.HasKey("BulletHellUnlocked");
            if (alreadyUnlockedBulletHell) { yield break; }

            if (score >= SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameMoneyRequiredToUnlockBulletHell)
            {
                PlayerPrefs.SetInt("BulletHellUnlocked", 1);
                if (BulletHellUnlockedText != null)
                {
                    // The banner's current scale is taken as the size to pop in to.
                    Vector3 fullScale = BulletHellUnlockedText.localScale;
                    yield return DoShowBanner(BulletHellUnlockedText, fullScale);
                }   
            }   

        }

        /// <summary>
        /// Same flow as the bullet-hell check, but for rounds that ended from Game. For example, if
        /// the required amount is 500, a round ending with 500 money stores the key and shows the
        /// banner, and 499 does nothing.
        /// </summary>
        private IEnumerator DoTryUnlockHardMode(GameState oldState, int score)
        {
            if (oldState != GameState.Game) { yield break; }

            yield return new WaitForSeconds(3f);

            bool alreadyUnlocked = PlayerPrefs.HasKey("HardModeUnlocked");
            if (alreadyUnlocked) { yield break; }

            if (score >= SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameMoneyRequiredToUnlockHardMode)
            {
                PlayerPrefs.SetInt("HardModeUnlocked", 1);
                if (HardModeUnlockedText != null)
                {
                    Vector3 fullScale = HardModeUnlockedText.localScale;
                    yield return DoShowBanner(HardModeUnlockedText, fullScale);
                }   
            }   

        }

        /// <summary>
        /// Waits one frame, then for a tracked lander and then for it to reach Flying. Only after
        /// that does it spawn a destination notification arrow that hovers over the lander for 5
        /// seconds.
        /// </summary>
        private IEnumerator DoShowStartingArrow()
        {
            yield return null;

            while (TypedObjectTracking<Lander>.Instances.Count <= 0)
            {
                yield return null;
            }

            var lander = TypedObjectTracking<Lander>.Instances[0];

            while (lander.landerState != Lander.LanderState.Flying)
            {
                yield return null;
            }

            var arrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(null, NotificationType.Destination, false, false, false, true);
            var arrowTransform = arrow.transform;
            Vector3 oldScale = arrowTransform.localScale;
            arrowTransform.localScale = Vector3.one * 0.01f;
            // The arrow grows from 0.01 to its authored scale, overshooting slightly with OutBack.
            arrowTransform.DOScale(oldScale, 0.75f).SetEase(Ease.OutBack);

            arrowTransform.position = lander.transform.position + Vector3.up * 20f;

            bool scaled = false;

            float until = Time.time + 5f;

            while (Time.time < until)
            {
                yield return null;
                Vector3 targetPos = lander.transform.position + Vector3.up * 4.5f;
                // The arrow starts 20 units above the lander and eases toward 4.5 above, covering
                // about 7 times deltaTime of the remaining gap each frame. At 60 fps that is
                // roughly 12% per frame.
                arrowTransform.position = Vector3.Lerp(arrowTransform.position, targetPos, Time.deltaTime * 7f);

                Vector3 currentVec = arrowTransform.position - lander.transform.position;

                // Leash distance
                if (currentVec.magnitude < 3f)
                {
                    Vector3 normVec = currentVec.normalized;
                    // Pushes the arrow back out to exactly 3 units along the same direction.
                    arrowTransform.position = lander.transform.position + (normVec * 3f);
                }

                Vector3 targetDir = (lander.transform.position - arrowTransform.position).normalized;
                // The arrow is turned to point down at the lander from wherever it hovers.
                Quaternion targetRot = Quaternion.LookRotation(targetDir, Vector3.up);

                arrowTransform.rotation = targetRot;

                // In the last second of the 5 the shrink tween starts, and the flag makes sure it
                // starts only once.
                if ((until - Time.time) < 1f && scaled == false)
                {
                    scaled = true;
                    arrowTransform.DOScale(0.01f, 0.75f).SetEase(Ease.InBack);
                }
            }

            // The arrow is destroyed after the 5 seconds, whatever the lander is doing by then.
            Destroy(arrowTransform.gameObject);
        }


    /// <summary>
    /// Holds the first tracked lander in WaitingOnRadial while a RadialCheck prefab runs above it,
    /// then sets it to Landed and plays its take-off.
    /// </summary>
    private IEnumerator DoRadialCheckSequence()
    {
        yield return null;

        while (TypedObjectTracking<Lander>.Instances.Count <= 0)
        {
            yield return null;
        }

        var lander = TypedObjectTracking<Lander>.Instances[0];

        // If we died, wait until respawn to check for radial
        while (lander.landerState == Lander.LanderState.Respawning)
        {
            yield return null;
        }

        // The state is set before the check is spawned, so the lander is held for the whole radial
        // check.
        lander.landerState = Lander.LanderState.WaitingOnRadial;

        var useRadialCheck = Instantiate(PfbRadialCheck).GetComponent<RadialCheck>();
        useRadialCheck.transform.rotation = lander.transform.rotation;

        // The check is spawned 5.5 units above the lander, facing the lander's way, starting at
        // zero scale.
        useRadialCheck.transform.position = lander.transform.position + (Vector3.up * 5.5f);
        useRadialCheck.transform.localScale = Vector3.zero;

        useRadialCheck.StartSeq(lander);

        while (!useRadialCheck.isFinished)
        {
            yield return null;
        }

        // Once the check reports isFinished, the lander is released through Landed into its
        // take-off sequence with a value of 1.
        lander.landerState = Lander.LanderState.Landed;
        lander.PlayTakeOffSeq(1f);
        
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Open sequence: it waits for the lander, poses the panel, scales it in, counts the score, and
    /// then closes the panel and returns to Title when the lander flies again.
    /// </summary>
    private IEnumerator DoOpenSeq()
    {
        LabelCoins.SetText("0000");
        transform.DOKill();

        var player = Player.Instance;

        // The first tracked lander is read right away, with no wait for one to appear.
        var lander = TypedObjectTracking<Lander>.Instances[0];

        PlayerControllerLander controller = lander.controller;

        yield return null;

        // The panel appears only once the lander has landed or is respawning.
        while (lander.landerState != Lander.LanderState.Landed && lander.landerState != Lander.LanderState.Respawning)
        {
            yield return null;
        }

        // Initial pos backup pos
        transform.position = new Vector3(13.35f, 26.11f, 54.23f);
        // This fixed pose is used only when no GameOverPanelPositionNode was found in OnEnable.
        transform.rotation = Quaternion.Euler(0f, 13.65f, 0f);

        if (positionNode != null)
        {
            transform.position = positionNode.transform.position;
            transform.rotation = positionNode.transform.rotation;
        }

        var autoMover = transform.GetComponent<AutoMoverSine>();
        if (autoMover != null)
        {
            // The AutoMoverSine is reset so its motion starts over from the newly set pose.
            autoMover.Reset();
        }

        if (lander.controller != null)
        {
            lander.controller.DoHapticPulsate(0.5f);
        }
        AudioManager.PlayEvent("game_over_results_appear", transform.position);

        scaleNode.DOKill();
        scaleNode.localScale = Vector3.one * 0.001f;
        scaleNode.gameObject.SetActive(true);
        // The panel scales from 0.001 to full size and the sequence waits for it before the hover
        // rings start.
        yield return scaleNode.DOScale(1f, 0.3f).SetEase(Ease.OutBack).WaitForCompletion();

        HoverRings.Stop(false);
        // Stopping before Play restarts the rings from the beginning if they were still running.
        HoverRings.Play(false);

        yield return this.DoCountScore();
        yield return new WaitForSeconds(1f);

        // The panel stays up until the lander takes off again.
        while (lander.landerState != Lander.LanderState.Flying)
        {
            yield return null;
        }

        SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Title);

        scaleNode.DOKill();
        yield return scaleNode.DOScale(0f, 0.35f).SetEase(Ease.InBack).OnComplete(() => 
        {
            scaleNode.gameObject.SetActive(false);
        }).WaitForCompletion();
    }

    private IEnumerator DoFollowPlayer()
    {
        var player = Player.Instance;

        while (true)
        {
            // The goal rotation points the panel's forward axis away from the player's head. The
            // panel turns toward it by a factor of 2 times deltaTime each frame, and the loop has
            // no exit.
            Quaternion goalRot = Quaternion.LookRotation(transform.position - player.head.transform.position, new Vector3(0f, 1f, 0f));
            transform.rotation = Quaternion.Slerp(transform.rotation, goalRot, Time.deltaTime * 2f);
            yield return null;
        }
    }

    /// <summary>
    /// Fills the time label and counts the coin label up to the round's money with a rising tick
    /// sound. It then picks an end sound and a confetti size from the money and records a new high
    /// score.
    /// </summary>
    public IEnumerator DoCountScore()
    {
        var status = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;

        int money = status.money;
        // The elapsed seconds are rounded and shown as minutes and seconds, so 125.4 seconds shows
        // as 02:05. TimeSpan.Minutes is only the minutes part, so whole hours are not shown.
        float seconds = (status.RoundEnds - status.RoundStarted);
        int highestScore = PlayerPrefs.GetInt("HighScore", 0);

        if (TimePlayedCounter != null)
        {
            TimeSpan timeSpan = new TimeSpan(Mathf.RoundToInt(seconds) * TimeSpan.TicksPerSecond);
            TimePlayedCounter.SetText(string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds));
        }

        LabelCoins.SetText("0000");

        if (UseLocalHighscore)
        {
            LabelHighestCoins.SetText(string.Format("{0:0000}", highestScore));
        }

        var tickMoneyAudio = AudioManager.PlayEvent("score_add_tick");
        tickMoneyAudio.pitch = 0.9f;

        // Each step adds the integer part of (i*0.1)^0.65 plus the loop's own 1, so the counter
        // speeds up as it grows. At i=5 it adds 0 and moves to 6, at i=10 it adds 1 and moves to
        // 12, and at i=100 it adds 4 and moves to 105. Min keeps the value from passing money.
        for (int i = 0; i < money; i++)
        {
            LabelCoins.SetText(string.Format("{0:0000}", i));
            i = Mathf.Min(money, i + (int)Mathf.Pow(i * 0.1f, 0.65f));
            tickMoneyAudio.pitch += 0.0001f;
            yield return new WaitForSeconds(0.02f);
        }

        // The exact final value is always written, because the loop exits with the label showing a
        // lower value, or without running at all when money is 0 or less.
        LabelCoins.SetText(string.Format("{0:0000}", money));
        tickMoneyAudio.Stop();

        var tickMoneyEndAudio = AudioManager.PlayEvent("score_add_done");
        
        LabelCoins.transform.DOPunchScale(Vector3.up * 1.05f, 0.3f, 10, 1f);

        yield return new WaitForSeconds(0.35f);

        // money / 100 is integer division, so the rounding changes nothing. For example, 250 gives
        // 2, which selects "200-299", and anything from 1000 up falls to the default case.
        int confettiSoundIndex = Mathf.RoundToInt(money / 100);

        switch (confettiSoundIndex)
        {
            case 0:
            case 1:
                AudioManager.PlayEvent("0-99");
                break;
            case 2:
            case 3:
                AudioManager.PlayEvent("200-299");
                break;
            case 4:
            case 5:
            case 6:
                AudioManager.PlayEvent("500-599");
                break;
            case 7:
            case 8:
            case 9:
                AudioManager.PlayEvent("700-799");
                break;
            default:
                AudioManager.PlayEvent("1000+");
                break;
        }

        if (Confetti != null && ConfettiRight != null && ConfettiLeft != null)
        {

            // Under 100 money the burst is 1 particle; otherwise it is 10 per whole hundred, so
            // 350 gives 30. Everything from 1000 up is capped at 100, and only that capped case
            // also plays the fireworks.
            int particleCount = 1;

            if (money < 100)
            {
                particleCount = 1;
            }
            else
            {
                particleCount = Mathf.RoundToInt(money / 100) * 10;
            }

            if (particleCount > 100)
            {
                particleCount = 100;
            }

            // One burst value at time 0 replaces burst slot 0 on both side emitters before the
            // confetti object is activated.
            ParticleSystem.Burst burst = new ParticleSystem.Burst(0f, (float)particleCount);
            ConfettiLeft.emission.SetBurst(0, burst);
            ConfettiRight.emission.SetBurst(0, burst);
            Confetti.SetActive(true);
            if (particleCount == 100)
            {
                Fireworks.Play();
            }
        }

        // Strictly greater, so matching the stored high score does not count as a new one.
        if (money > highestScore)
        {
            yield return new WaitForSeconds(0.25f);
            // The delegate is null when nothing has subscribed, so it is checked before it is
            // called. It is passed the previous best and the new money.
            if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnNewHighScore != null)
            {
                SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnNewHighScore(highestScore, money);
            }
            
            highestScore = money;

            // Saved before the labels update, so the next round reads this value as its high
            // score.
            PlayerPrefs.SetInt("HighScore", highestScore);

            if (UseLocalHighscore)
            {
                LabelHighestCoins.SetText(string.Format("{0:0000}", highestScore));
                LabelHighestCoins.transform.DOPunchScale(Vector3.up * 0.2f, 0.3f, 10, 1f);
            }

            // This punch runs whether or not the local high score label is in use.
            Vector3 labelHighestCoinsScale = LabelHighestCoins.transform.localScale;
            LabelHighestCoins.transform.DOPunchScale((labelHighestCoinsScale * 1.25f), 0.5f, 3, 0.5f);

            // Confetti is optional, so it is only shown when assigned.
            if (Confetti != null)
            {
                Confetti.SetActive(true);
            }
            yield return new WaitForSeconds(3f);
            AudioManager.PlayEvent("new_hs_fireworks", transform.position);

            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(0.25f);
    }
}
