/*
 * Hazard that, when a flying, non-invincible lander touches its trigger, knocks out the passenger,
 * shakes and tries to kill the lander, pulses its controller, counts the hit and destroys itself.
 * It also destroys itself on any game state change.
 */
using UnityEngine;
using DG.Tweening;

public class BanditDrill : MonoBehaviour
{
	void OnEnable()
	{
		if (AnalyticsManager.CurrentSession != null) {
			++AnalyticsManager.CurrentSession.TotalDrillsSpawned;
		}

		// Paired with the unsubscribe in OnDisable so a destroyed drill leaves no handler on the
		// event manager.
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
		TypedObjectTracking<BanditDrill>.OnEnable(this);
	}
	void OnDisable()
	{
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
		TypedObjectTracking<BanditDrill>.OnDisable(this);
	}
	void OnTriggerEnter(Collider other)
	{
		// GetComponentInParent lets a hit on any child collider of the lander count.
		var otherLander = other.GetComponentInParent<Lander>();
		if (otherLander == null) {
			return;
		}

		if (!otherLander.Invincible && otherLander.landerState == Lander.LanderState.Flying) {
			otherLander.ForceDropPassenger();
			otherLander.TakeDamageShake(0.5f, 0.15f);
			otherLander.TryInstantKill();

			if (otherLander.controller != null) {
				otherLander.controller.DoHapticPulsateShort(0.5f);
			}

			if (AnalyticsManager.CurrentSession != null) {
				++AnalyticsManager.CurrentSession.HitByDrill;
			}
            Destroy(gameObject);
		}
	}

	void OnGameStateChanged(GameState oldState, GameState newState)
	{
		Destroy(gameObject);
	}

}
