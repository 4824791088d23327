/*
 * A laser hazard counted in session analytics and registered with the object tracker while
 * enabled. It destroys itself on any game state change, or after hitting a flying lander that is
 * not invincible.
 */
using UnityEngine;

public class MineLaser : MonoBehaviour {

	//================================================================================

	private void OnEnable()
	{	if ( AnalyticsManager.CurrentSession != null )	AnalyticsManager.CurrentSession.TotalLasersSpawned++;
		// This subscription is paired with the one removed in OnDisable, so a disabled laser no
		// longer reacts to state changes.
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
		TypedObjectTracking<MineLaser>.OnEnable( this );
	}

	private void OnDisable()
	{
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
		TypedObjectTracking<MineLaser>.OnDisable( this );
	}

	//================================================================================

	private void OnCollisionEnter(Collision collision)
	{
		Collider		collider	= collision.collider;
		Lander			lander		= collider.GetComponentInParent<Lander>();
		if ( !lander ) return;
		// Landers that are invincible or not flying pass through unharmed and the laser survives.
		// Otherwise the passenger drop, shake, kill attempt, haptic pulse and hit counter all run
		// before the laser is destroyed.
		if ( (!lander.Invincible) 
		  && lander.landerState == Lander.LanderState.Flying
		  ) {
			lander.ForceDropPassenger();
			lander.TakeDamageShake( 0.5f, 0.15f );
			lander.TryInstantKill();
			if (lander.controller != null) {
				lander.controller.DoHapticPulsateShort( 0.5f );
			}
			if (AnalyticsManager.CurrentSession != null)
				AnalyticsManager.CurrentSession.HitByLaser++;

			Destroy(gameObject);
		}
	}

	private void OnGameStateChanged( GameState oldState, GameState newState )
	{
		Destroy( gameObject );
	}
}
