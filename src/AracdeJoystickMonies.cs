/*
 * Gives a lander that touches this object two reward pickups, at most once per game state. Every
 * state change event clears the flag set on the first qualifying hit. The component listens for
 * that event only while enabled.
 */
using UnityEngine;

public class AracdeJoystickMonies : MonoBehaviour
{
    public GameObject PfbReward;

    bool AlreadyGrantedReward;

    private void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;
    }

    private void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        AlreadyGrantedReward = false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Not in a game
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
            SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
        {
            return;
        }

        // Further hits in the same state are ignored until OnGameStateChange clears the flag.
        if(AlreadyGrantedReward == true)
        {
            return;
        }

        Collider collider = collision.collider;
        
        // Only landers
        Lander lander = collider.GetComponentInParent<Lander>();
		
		// GetComponentInParent also searches the collider's own object, so touching any part of a
		// lander counts.
		if(lander == null)
		{
			return;
		}
        
        AlreadyGrantedReward = true;

        // Each iteration spawns a reward at this object's position and hands it straight to the
        // lander's collection volume. It also counts a hit in the analytics session if one exists,
        // so one touch adds 2 to TimesHitArcadeJoystick.
        for (int i = 0; i < 2; ++i)
        {
            // Spawn reward

            GameObject rewardObj = Instantiate(PfbReward, transform.position, Quaternion.identity);

            Pickup pickup = rewardObj.GetComponent<Pickup>();

            if (lander != null)
            {
                PickupCollectionVolume vol = lander.pickupCollectionVolume;

                vol.Collect(pickup);

                if(AnalyticsManager.CurrentSession != null)
                {
                    ++AnalyticsManager.CurrentSession.TimesHitArcadeJoystick;
                }
            }
        }
    }
}
