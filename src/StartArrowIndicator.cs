/*
 * Shows a bouncing arrow above the lander while the game is in the Title state, and shrinks it
 * away when Title is left or the lander takes off. Game state events drive it. Entering Title
 * starts a coroutine that waits for the lander, pops the arrow in and loops a jump. Leaving Title
 * stops that coroutine and scales the arrow down before deactivating it.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

[SelectionBase]
public class StartArrowIndicator : MonoBehaviour
{
    public Transform tfmMotion;

    /// <summary>
    /// The handler is registered only while this component is enabled, paired with the removal in
    /// OnDisable.
    /// </summary>
    public void OnEnable()
    {
        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;
    }

    public void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        if (oldState == GameState.Title)
        {
            // Stopping the coroutine prevents its TakeOff wait from later running a second shrink,
            // and DOKill(true) completes the looping jump so it does not fight the scale-down.
            StopAllCoroutines();
            tfmMotion.DOKill(true);
            tfmMotion.DOScale(0, 0.2f).OnComplete(() =>
            {
                tfmMotion.gameObject.SetActive(false);
            });
        }

        if (newState == GameState.Title)
        {
            // For a Title to Title change, this completes the shrink just started above, so its
            // OnComplete deactivation runs before the coroutine reactivates the arrow.
            tfmMotion.DOKill(true);
            StartCoroutine(DoMovement());
        }
    }

    IEnumerator DoMovement()
    {
        // Waits two frames before reading the tracked lander, and Instances[0] requires at least
        // one Lander to be tracked by then.
        yield return null;
        yield return null;
        var lander = TypedObjectTracking<Lander>.Instances[0];
        while (lander.landerState == Lander.LanderState.Respawning)
        {
            yield return null;
        }
        // The position is sampled once, so the arrow stays 5 units above where the lander stood
        // and does not follow it afterwards.
        Vector3 arrowPos = lander.transform.position + Vector3.up * 5;
        tfmMotion.gameObject.SetActive(true);
        tfmMotion.localScale = Vector3.zero;
        tfmMotion.position = arrowPos;
        yield return tfmMotion.DOScale(1f, 0.2f).SetEase(Ease.OutBack).WaitForCompletion();
        // SetLoops(-1) repeats a 1-unit, 0.7 s jump indefinitely, and each completed loop adds a
        // squash punch.
        tfmMotion.DOJump(arrowPos, 1f, 1, 0.7f).SetLoops(-1).OnStepComplete(() =>
        {
            tfmMotion.DOPunchScale(new Vector3(0.3f, -0.3f, 0), 0.4f, 3);
        });
        while (lander.landerState != Lander.LanderState.TakeOff)
        {
            yield return null;
        }
        // Kills without completing, so the jump stops wherever it is before the InBack shrink.
        tfmMotion.DOKill();
        tfmMotion.DOScale(0, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            tfmMotion.gameObject.SetActive(false);
        });
    }
}
