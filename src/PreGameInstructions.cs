/*
 * Shows the title-screen instructions and guides the player with notification arrows. Each game
 * state change stops the running sprite sequence and the start-ring timer, and removes the last
 * start-ring arrow. Title and FirstTimeStartup then pop the panel in, cycle its sprites and point
 * at the start ring after 10 idle seconds, while the play states shrink the panel away. Entering
 * Game also waits for the first BearOrder and, 10 seconds later, points an arrow at it until that
 * passenger is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PreGameInstructions : MonoBehaviour
{
    private GameObject child;

    private Vector3 StartPosition;
    private Vector3 StartScale;
    private Quaternion StartRotation;

    private Coroutine WaitingOnStart;

    private NotificationArrow LastToStartRingArrow = null;

    private Transform StartRing = null;

    private Coroutine sequenceFunc = null;

    public SpriteRenderer sequenceSpriteRenderer;
    public Sprite[] sequence;
    public float sequenceTime;
    private int sequenceIndex = 0;

    private void OnEnable()
    {
        // The start ring is looked up by name on each enable; without it no start-ring arrow is
        // shown.
        var startLandingZone = GameObject.Find("InteractiveRingStart");
        if (startLandingZone != null)
        {
            StartRing = startLandingZone.transform;
        }

        // Requires at least one child; the first child holds the visible panel.
        child = transform.GetChild(0).gameObject;
        child.SetActive(false);

        // The resting pose is captured on enable and restored each time a title state is entered.
        StartPosition = transform.position;
        StartScale = transform.localScale;
        StartRotation = transform.rotation;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;
    }

    private void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (sequenceFunc != null)
            StopCoroutine(sequenceFunc);

        if(newState == GameState.Title || newState == GameState.FirstTimeStartup)
            sequenceFunc = StartCoroutine(DoSequence());

        if (WaitingOnStart != null)
            StopCoroutine(WaitingOnStart);

        if (LastToStartRingArrow != null)
        {
            LastToStartRingArrow.Kill();
        }

        if (newState == GameState.Title || newState == GameState.FirstTimeStartup)
        {
            transform.position = StartPosition;
            transform.rotation = StartRotation;
            // Scale starts at zero so the panel pops in with an overshoot on every return to the
            // title.
            transform.localScale = Vector3.zero;
            transform.DOScale(StartScale, 0.25f).SetEase(Ease.OutBack);

            child.SetActive(true);

            WaitingOnStart = StartCoroutine(DoShowArrowIfNotDoingAnything());
        }
        else if (newState == GameState.Game)
        {
            StartCoroutine(DoShowFirstPassengerArrow());

            // The child is hidden only after the shrink finishes, so the panel stays visible while
            // it scales down.
            transform.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(()=> { child.SetActive(false); });
        }
        else if (newState == GameState.BulletHell || newState == GameState.GameHard)
        {
            transform.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(() => { child.SetActive(false); });
        }
    }
    
    public IEnumerator DoSequence()
    {
        // An empty sequence exits at once, which also keeps the modulo below from dividing by
        // zero.
        if(sequence.Length <= 0)
            yield break;

        while(true)
        {
            yield return new WaitForSeconds(sequenceTime);
            yield return null;

            sequenceIndex++;
            // Example: with 3 sprites, index 2 wraps to 0. The index is not reset on restart, so
            // the cycle resumes where it left off.
            sequenceIndex %= sequence.Length;
            sequenceSpriteRenderer.sprite = sequence[sequenceIndex];
        }
    }

    IEnumerator DoShowArrowIfNotDoingAnything()
    {
        if (StartRing != null)
        {
            // The next state change stops this wait, so the arrow appears only if the player stays
            // on the title for 10 seconds.
            yield return new WaitForSeconds(10f);
            LastToStartRingArrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(StartRing, NotificationType.Destination, false, false, false, true);
        }
    }

    IEnumerator DoShowFirstPassengerArrow()
    {
        while (TypedObjectTracking<BearOrder>.Instances.Count == 0)
            yield return null;

        yield return new WaitForSeconds(10f);

        // The order may be gone after the wait; in that case no arrow is shown.
        if (TypedObjectTracking<BearOrder>.Instances.Count == 0)
            yield break;

        var passenger = TypedObjectTracking<BearOrder>.Instances[0];

        NotificationArrow toPassengerArrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(passenger.transform, NotificationType.Destination, false, true, false, false);

        // The arrow stays until the passenger object is destroyed.
        while (passenger != null)
            yield return null;

        if (toPassengerArrow != null)
            toPassengerArrow.Kill();
    }
}
