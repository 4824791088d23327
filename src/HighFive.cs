/*
 * Marks a hand as player 1's or player 2's and reacts when it enters a trigger carrying the other
 * player's hand tag: player 1's hand emits a particle burst and either hand gets a short haptic
 * pulse.
 */
using UnityEngine;

public class HighFive : MonoBehaviour
{
	private string _otherPlayersHandTag;
	private ParticleSystem _particles;
	private bool _collisionEventEnabled;
	private PlayerControllerInput _input;

	public void Start()
	{
	}

	public void OnEnable()
	{
		// The lookup starts two levels up, so the hand needs a grandparent transform; the first
		// ParticleSystem found under it is the one used.
		_particles = transform.parent.parent.GetComponentInChildren<ParticleSystem>();
		_input = GetComponentInParent<PlayerControllerInput>();
	}

	public void Init(int playerNumber)
	{
		if (1 == playerNumber)
		{
			Debug.Log("Setting player 1 hand tag.");
			gameObject.tag = "Player1Hand";
			_otherPlayersHandTag = "Player2Hand";
			// Only player 1 emits particles, so when the two hands meet, the burst comes from one
			// side only.
			_collisionEventEnabled = true;
		}
		else if (2 == playerNumber)
		{
			Debug.Log("Setting player 2 hand tag.");
			gameObject.tag = "Player2Hand";
			_otherPlayersHandTag = "Player1Hand";
			_collisionEventEnabled = false;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == _otherPlayersHandTag)
		{
			if (_collisionEventEnabled && _particles != null)
			{
				_particles.Emit(32);
			}
			if (_input != null)
			{
				_input.DoHapticPulsateShort();
			}
		}
	}
}
