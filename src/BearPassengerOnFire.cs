/*
 * Shows a fire timer on a passenger that must be put out in wind before it can be dropped off.
 * Pickup resets FireAmount to 1 and starts two routines. One carries the timer under the lander
 * and force-drops the passenger once the game state leaves play. The other shows FireAmount on the
 * slider after the lander lifts off. Entering and leaving a wind zone starts and stops the routine
 * that burns FireAmount down, and the value keeps between visits.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BearPassengerOnFire : BearPassenger
{
	public ParticleSystem FireParticles;
	public Slider TimerSlider;
	public Transform TfmTimer;
	/// <summary>
	/// Fire left, from 1 down to 0. One second in total spent inside wind zones empties it.
	/// </summary>
	protected float FireAmount = 1f;

	protected Coroutine TimerFollowRoutine;
	private Coroutine TickFireRoutine;

	/// <summary>
	/// Makes sure the switch to dropoff-ready, the particle stop and the timer shrink happen only
	/// once.
	/// </summary>
	private bool DropoffReady = false;

	#region Control
	public override void OnLanderDropoff(DropoffZone zone)
	{
		base.OnLanderDropoff(zone);
	}

	protected override void OnLanderDropoffFail()
	{
		base.OnLanderDropoffFail();
	}

	public override void OnLanderPickup(Lander lander)
	{
		base.OnLanderPickup(lander);

		TimerFollowRoutine = StartCoroutine(DoTimerFollowLander(lander));
		FireAmount = 1f;
		StartCoroutine(DoTimerCountdown());
	}

	public void OnWindZoneEntered()
	{
		TickFireRoutine = StartCoroutine(DoTickAwayFire());
	}

	public void OnWindZoneExited()
	{
		if (TickFireRoutine != null)
		{
			StopCoroutine(TickFireRoutine);
		}
	}
	#endregion

	#region Logic
	private IEnumerator DoTickAwayFire()
	{
		while (true)
		{
			yield return null;
			FireAmount -= Time.deltaTime;
			if (FireAmount <= 0f)
			{
				break;
			}
		}
		if (!DropoffReady)
		{
			DropoffReady = true;
			ConfigureReadyForDropoff();
			FireParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			TfmTimer.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
			{
				TfmTimer.gameObject.SetActive(false);
			});
		}
	}

	private IEnumerator DoTimerCountdown()
	{
		var player = Player.Instance.head;
		FireAmount = 1f;

		yield return null;
		while (true)
		{
			// Waits until the lander is gone or has left the Landed state. Slider updates begin
			// only after takeoff plus half a second.
			if (ConnectedLander == null)
			{
				break;
			}

			if (ConnectedLander.landerState != Lander.LanderState.Landed)
			{
				break;
			}
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);
		while (true)
		{
			yield return null;

			// The clamp keeps the slider in 0..1 when the last wind frame pushes FireAmount below
			// zero.
			TimerSlider.value = Mathf.Clamp01(FireAmount);

			// The player head is taken once when the routine starts. The timer turns to it through
			// the FlattenXZ direction.
			var dir = (player.transform.position - TfmTimer.position).FlattenXZ().normalized;
			var rot = Quaternion.LookRotation(dir, Vector3.up);
			TfmTimer.rotation = rot;
		}
	}

	private IEnumerator DoTimerFollowLander(Lander lander)
	{
		yield return null;
		yield return null;

		float reached = 0f;
		while (reached < 1f)
		{
			yield return null;
			reached += Time.deltaTime;
			// The lerp factor grows with elapsed time, so the timer eases in and sits exactly 3
			// units below the lander after one second. For example, at 0.5 s it closes half of the
			// remaining gap each frame.
			TfmTimer.position = Vector3.Lerp(TfmTimer.position, lander.transform.position - Vector3.up * 3f, reached);

			if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
				SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard
			)
			{
				//game is over
				if (lander && lander.CurrentPassenger == this)
				{
					lander.ForceDropPassenger();
				}
				yield break;
			}
		}

		while (true)
		{
			yield return null;
			TfmTimer.position = lander.transform.position - Vector3.up * 3f;

			if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
				SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
			{
				//game is over
				if (lander && lander.CurrentPassenger == this)
				{
					lander.ForceDropPassenger();
				}
				yield break;
			}
		}
	}
	#endregion
}
