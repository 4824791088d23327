/*
 * Drives the in-game HUD: an endlessly hopping logo icon, a round panel with a live score and
 * timer, and a saved top-score table. Start either deactivates the whole GUI or launches the logo
 * coroutine and HandleRoundInfo. HandleRoundInfo hides the round panel off to the side and
 * subscribes to game-state changes. Entering a play state slides the panel in and starts
 * DoUpdateRound. Leaving one slides the panel out, stops that coroutine and merges the final money
 * into the high scores. High scores live in PlayerPrefs under one key per state and rank.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using StringLeakTest;

public class PlayerGui : MonoBehaviour {

    public RectTransform Logo;
    public RectTransform spriteZenrirenTextLogo;
    public RectTransform spriteZenrirenIcon;
    public RectTransform spriteCheckerBG;
    public RectTransform spriteScoreScroll;
    public RectTransform spriteRank1Scroll;
    public RectTransform spriteRank2Scroll;
    public RectTransform spriteRank3Scroll;
    public RectTransform tfmRoundInfo;
    public TMP_Text textMeshScore;
    public TMP_Text textMeshTimer;
    /// <summary>
    /// One text per rank; index 0 is the top score, and the array length sets how many ranks are
    /// stored.
    /// </summary>
    public TMP_Text[] textHighScores;

    private void Start() {

        if(!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionEnableGui) {
            this.gameObject.SetActive(false);
        } else {
            StartCoroutine(DoLogoAnimations());
            HandleRoundInfo();
        }

        // Runs even when the GUI is disabled; with a GAMEPAD head device the logo is hidden.
        if(HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD) {
            this.Logo.gameObject.SetActive(false);
        }
    }

    public void HandleRoundInfo() {
        // The panel is pushed 550 units right of its layout position; the tweens below move it
        // between these two x values.
        float offsetXOutside = 550f;
        Vector3 tmRoundInfoLocalStartPos = tfmRoundInfo.localPosition;
        tfmRoundInfo.localPosition += Vector3.right * offsetXOutside;
        // Captured by the lambda below, so the running round coroutine is remembered between
        // state-change events.
        Coroutine threadRound = null;

        // Only the Game state's scores are shown at startup.
        PopulateHighscoresFirstTime(GameState.Game);

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += (GameState oldState, GameState newState) => {
            // Leaving is handled before entering. Going from one play state to another therefore
            // starts the slide out, then DOKill(true) snaps that slide to its end before the slide
            // back in, and the coroutine restarts for the new state.
            if(oldState == GameState.Game || oldState == GameState.GameHard || oldState == GameState.BulletHell) {
                this.StopAndNullify(ref threadRound);

                tfmRoundInfo.DOKill(true);
                tfmRoundInfo.DOLocalMoveX(tmRoundInfoLocalStartPos.x + offsetXOutside, 0.5f).SetEase(Ease.InBack);
                                
                UpdateHighScores(oldState);
            }

            if(newState == GameState.Game || newState == GameState.GameHard || newState == GameState.BulletHell) {
                this.StopAndNullify(ref threadRound);
                threadRound = StartCoroutine(DoUpdateRound(newState));

                tfmRoundInfo.DOKill(true);
                tfmRoundInfo.DOLocalMoveX(tmRoundInfoLocalStartPos.x, 0.5f).SetEase(Ease.OutBack);
            }
        };
    }

    private void PopulateHighscoresFirstTime(GameState gamestate) {
        for(int i = 0; i < textHighScores.Length; i++) {
            // The key places state before index; state Game and rank 0 give
            // local_highscore_Game_0. Missing keys read as 0 and display as 0000.
            int highscore = PlayerPrefs.GetInt(string.Format("local_highscore_{1}_{0}", i, gamestate), 0);

            TMP_Text textHighScore = textHighScores[i];
            textHighScore.SetText(string.Format("{0:0000}", highscore));
        }
    }

    /// <summary>
    /// Inserts the current money into the state's descending list. It finds the first rank the
    /// money strictly beats, shifts lower ranks down one (the last drops off) and writes it there.
    /// Example: stored 500, 300, 100 with money 400 becomes 500, 400, 300; a tie with an existing
    /// score does not enter.
    /// </summary>
    private void UpdateHighScores(GameState gamestate) {
        int highscore = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money;

        for(int i = 0; i < textHighScores.Length; i++) {
            int oldHighscore = PlayerPrefs.GetInt(string.Format("local_highscore_{1}_{0}", i, gamestate), 0);
            
            if(highscore > oldHighscore) {
                // Shifts from the bottom up, so each slot reads its upper neighbour before that
                // neighbour is overwritten.
                for(int j = textHighScores.Length - 1; j > i; j--) {
                    string key = string.Format("local_highscore_{1}_{0}", j, gamestate);
                    string oldKey = string.Format("local_highscore_{1}_{0}", j - 1, gamestate);
                    int swapScore = PlayerPrefs.GetInt(oldKey, 0);

                    PlayerPrefs.SetInt(key, swapScore);

                    TMP_Text textSwapScore = textHighScores[j];
                    textSwapScore.SetText(string.Format("{0:0000}", swapScore));
                }

                PlayerPrefs.SetInt(string.Format("local_highscore_{1}_{0}", i, gamestate), highscore);

                TMP_Text textHighScore = textHighScores[i];
                textHighScore.SetText(string.Format("{0:0000}", highscore));
                // Stops after one insertion so the score takes only one rank.
                break;
            }
        }
    }

    private IEnumerator DoUpdateRound(GameState gamestate) {
        GameStatusManager status = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
        int moneyCurr = status.money;
        StringBuilder builder = new StringBuilder();
        int lastMilliseconds = 0;

        this.textMeshScore.text = string.Format("{0:0000}", moneyCurr);

        while(true) {    

            if(moneyCurr != status.money) {
                this.textMeshScore.transform.DOKill(true);
                this.textMeshScore.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f);

                moneyCurr = status.money;
                this.textMeshScore.text = string.Format("{0:0000}", status.money);
            }

            // BulletHell counts elapsed time up; other play states count remaining time down.
            float timeRemaining = (gamestate == GameState.BulletHell) 
                                    ? status.GetTimeSoFar()
                                    : status.GetRemainingTime();
            System.TimeSpan time = System.TimeSpan.FromSeconds((double) timeRemaining);
            // Milliseconds / 10 gives hundredths, 0–99.
            int milliseconds = time.Milliseconds / 10;

            // The text is rebuilt only when the hundredths change, reusing one StringBuilder with
            // its Length reset instead of building a new string.
            if(lastMilliseconds != milliseconds) {
                builder.Length = 0;
                // Example: 75.437 s gives 1, 15 and 43, shown as 01:15 with 43 at 70% size through
                // the TMP size tag.
                builder.ConcatFormat("{0:00}:{1:00}:<size=70%>{2:00}</size>", time.Minutes, time.Seconds, milliseconds);
                this.textMeshTimer.SetText(builder);

                lastMilliseconds = milliseconds;
            }

            yield return null;
        }
    }

    private IEnumerator DoLogoAnimations() {
        Vector3[] textLogoCorners = new Vector3[4];
        Vector3[] iconLogoCorners = new Vector3[4];
        
        while(true) {
            // Corners are re-read every hop, so layout changes are followed; GetWorldCorners
            // orders them bottom-left, top-left, top-right, bottom-right.
            this.spriteZenrirenTextLogo.GetWorldCorners(textLogoCorners);
            this.spriteZenrirenIcon.GetWorldCorners(iconLogoCorners);

            float iconWidth = iconLogoCorners[3].x - iconLogoCorners[0].x; 
            float iconHeight = iconLogoCorners[1].y - iconLogoCorners[0].y;

            // The landing span runs along the text logo's top edge, raised by half the icon's
            // height and inset by half its width at each end, so the icon lands on the text within
            // its width.
            Vector3 iconWorldPos0 = textLogoCorners[1] + Vector3.up * (iconHeight * 0.5f) + Vector3.right * (iconWidth * 0.5f);
            Vector3 iconWorldPos1 = textLogoCorners[2] + Vector3.up * (iconHeight * 0.5f) - Vector3.right * (iconWidth * 0.5f);

            Vector3 targetPos = Vector3.Lerp(iconWorldPos0, iconWorldPos1, UnityEngine.Random.Range(0f, 1f));
            
            float jumpHeight = UnityEngine.Random.Range(50f, 90f);
            float jumpTime = UnityEngine.Random.Range(0.45f, 0.6f);

            // Range(0,3) returns 0, 1 or 2, so two hops in three spin first; the spin turns toward
            // negative Z when the target lies to the right.
            if(UnityEngine.Random.Range(0, 3) != 0) {
                Vector3 rotateDirection = Vector3.forward;

                if(targetPos.x > spriteZenrirenIcon.transform.position.x) {
                    rotateDirection *= -1;
                }

                spriteZenrirenIcon.transform.DORotate(rotateDirection * 360f, jumpTime, RotateMode.FastBeyond360).SetEase(Ease.InBack);
                // Waits half the jump time, so the spin leads the jump and overlaps its first
                // half.
                yield return new WaitForSeconds(jumpTime * 0.5f);
            }

            yield return spriteZenrirenIcon.transform.DOJump(targetPos, jumpHeight, 1, jumpTime).WaitForCompletion();

            spriteZenrirenIcon.transform.DOPunchPosition(Vector3.down * 4f, 0.1f);
            spriteZenrirenTextLogo.transform.DOPunchPosition(Vector3.down * 4f, 0.1f);

            float waitTime = UnityEngine.Random.Range(0.2f, 2f);
            yield return new WaitForSeconds(waitTime);
        }
    }
}
