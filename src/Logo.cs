/*
 * Shows the Chinese logo when the language code contains zh and the English one otherwise. On the
 * first state change out of FirstTimeStartup, it shrinks the logo away, plays a burst and a sound,
 * and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

public class Logo : MonoBehaviour
{
    public GameObject Chinese;
    public GameObject English;

    private void Start()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;

        if (LOC.GetLanguageCode().Contains("zh") == true)
        {
            English.SetActive(false);
            Chinese.SetActive(true);
        }
        else
        {
            English.SetActive(true);
            Chinese.SetActive(false);
        }
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        if (oldState == GameState.FirstTimeStartup)
        {
            StartCoroutine(DoLogoScale());

            // Unsubscribing here stops the handler from running again on later state changes once
            // the object has been destroyed.
            SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
        }
    }

    IEnumerator DoLogoScale()
    {
        yield return transform.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack).WaitForCompletion();

        ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);
        AudioManager.PlayEvent("blimp_despawn", transform.position);

        Destroy(gameObject);
    }
}
