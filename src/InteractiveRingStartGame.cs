/*
 * Starts the main Game state when a Lander enters the enabled ring, or through DoAutoStartGame
 * after a set time in the title states. The auto-start coroutine is started and stopped by name,
 * so OnEnable, OnGameStateChanged and OnStartGame can all cancel or restart the same one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class InteractiveRingStartGame : InteractiveRing
{
    protected override void OnEnable()
    {
        base.OnEnable();
        Enabled = true;

        EventLanderEntered += OnStartGame;

        // This handler is subscribed in addition to the base class's OnGameStateChange, so each
        // state change runs both.
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;

        StartCoroutine("DoAutoStartGame");
    }

    protected override void OnDisable()
    {
        EventLanderEntered -= OnStartGame;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;

        base.OnDisable();
    }

    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        StopCoroutine("DoAutoStartGame");

        if (newState == GameState.Title || newState == GameState.FirstTimeStartup)
        {
            StopCoroutine("DoAutoStartGame");
            StartCoroutine("DoAutoStartGame");
        }
        else
        {
            StopCoroutine("DoAutoStartGame");
        }
    }

    public void OnStartGame(Lander lander, InteractiveRing ring)
    {
        StopCoroutine("DoAutoStartGame");

        AudioManager.PlayEvent("game_start", ring.transform.position);

        DOVirtual.DelayedCall(0.30f, () =>
        {
            AudioManager.PlayEvent("play_ring_lets_go", transform.position); //emanated by ring
        });

        SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Game);
    }

    /// <summary>
    /// A zero or negative AutoStartTimeSeconds turns auto-start off. Otherwise it waits until the
    /// first tracked Lander is Flying and then waits the full time. For example, with 30 it
    /// switches to Game 30 s after takeoff unless it is stopped first.
    /// </summary>
    IEnumerator DoAutoStartGame()
    {
        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.AutoStartTimeSeconds <= 0)
            yield break;

        while (TypedObjectTracking<Lander>.Instances.Count <= 0)
            yield return null;

        Lander lander = TypedObjectTracking<Lander>.Instances[0];

        while (lander.landerState != Lander.LanderState.Flying)
            yield return null;

        yield return new WaitForSeconds(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.AutoStartTimeSeconds);
        SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Game);
    }
}
