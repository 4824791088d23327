/*
 * Keeps a floating score and time readout above the lander, turned to face the player on the
 * horizontal plane. Start subscribes punch-scale animations to money and time-extension events and
 * starts a follow coroutine. That coroutine updates position, rotation and text every frame. The
 * game-state handler shows the text only during the Game or GameHard states.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LanderPopupScoreUI : MonoBehaviour
{
    public Transform TransformTime;
    public TextMeshProUGUI TextTime;

    public Transform TransformScore;
    public TextMeshProUGUI TextScore;

    public Transform tfmMotion;

    public void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }

    public void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    private void HandleStatus()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventMoneyChanged += delegate (int currMoney, int oldMoney)
        {
            TransformScore.DOKill(true);
            TransformScore.DOPunchScale(Vector3.one * 0.3f, 0.4f);
        };

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventTimeExtended += delegate (float secsLeft, float deltaSecs)
        {
            TransformTime.DOKill(true);
            TransformTime.DOPunchScale(Vector3.one * 0.3f, 0.4f);
        };
    }

    /// <summary>
    /// Hides the time and score between rounds; the follow routine keeps running.
    /// </summary>
    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        // Hiding on leaving a game state comes before showing on entering one, so a change from
        // Game to GameHard leaves the text visible.
        if (oldState == GameState.Game || oldState == GameState.GameHard)
        {
            TextTime.enabled = false;
            TextScore.enabled = false;
        }

        if (newState == GameState.Game || newState == GameState.GameHard)
        {
            TextTime.enabled = true;
            TextScore.enabled = true;
        }
    }

    private void Start()
    {
        HandleStatus();
        StartCoroutine(DoFollowLander());
    }

    private IEnumerator DoFollowLander()
    {
        // Waits two frames before reading the first tracked lander and the player head.
        yield return null;
        yield return null;
        var lander = TypedObjectTracking<Lander>.Instances[0];
        var player = Player.Instance.head;

        while (true) {
            tfmMotion.position = lander.transform.position + Vector3.up * 5.0f;
            var fwdDir = player.transform.position - tfmMotion.position;
            // Flattening drops the height difference, so the readout turns only about the vertical
            // axis.
            fwdDir = fwdDir.FlattenXZ();
            tfmMotion.rotation = Quaternion.LookRotation(fwdDir);

            var status = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
            // Pads the money to four digits, so 42 shows as 0042.
            TextScore.text = string.Format("{0:0000}", status.money);
            TextTime.text = string.Copy(status.TimeRemainingStringMMSS());
            yield return null;
        }
    }
}
