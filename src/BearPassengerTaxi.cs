/*
 * Runs a timed taxi passenger: on pickup, a countdown display detaches from the passenger, trails
 * the lander and faces the player, while a looping timer sound fades in. The countdown waits for
 * the lander to leave its landed state, pauses half a second, then drains PercentageRemaining over
 * GameSettings.PassengerDeliverTimeout, and CalculateRewardCount scales the payout from that
 * fraction. Drop-off and failed drop-off both hide the timer, stop the countdown through the
 * stored timerFunc enumerator and stop the sound. A successful drop-off either shrinks the mobile
 * mesh or flings the two container halves apart as physics bodies before destroying them.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BearPassengerTaxi : BearPassenger
{
	public Slider TimerSlider;

	public Transform TfmTimer;

	[SerializeField]
	protected Vector3 timerScale;

	[SerializeField]
	protected Coroutine TimerFollowRoutine;

	[HideInInspector]
	protected IEnumerator timerFunc;

	public GameObject containerTop;

	public GameObject containerBottom;

	public bool mobileDestroy;

	public Transform mobilePassengerMesh;

	protected float PercentageRemaining = 1.0f;

	private AudioSource sfxDeliveryTimer;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The prefab's scale is kept so DoTrailSeq can grow the timer back to it; until pickup the
		// timer stays hidden at zero scale.
		timerScale = TfmTimer.localScale;
		TfmTimer.localScale = Vector3.zero;
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableTaxiOrderBonusMessage)
		{
			// With the bonus message disabled, the pop-in tween in DoTrailSeq targets zero, so the
			// timer never becomes visible while the countdown still runs.
			timerScale = Vector3.zero;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	public override void OnLanderPickup(Lander lander)
	{
		base.OnLanderPickup(lander);
		TimerFollowRoutine = StartCoroutine(DoTimerFollowLander(lander));
		StartCoroutine(DoTrailSeq());

		sfxDeliveryTimer = AudioManager.PlayEventAttachTransform("del_timer_bg", transform);
		// Starts silent and fades to the event's configured volume over one second; if the event
		// lookup fails the loop keeps playing at zero volume.
		sfxDeliveryTimer.volume = 0;
		sfxDeliveryTimer.Play();

		AudioEvent evt = AudioManager.Instance.TryFindEvent("del_timer_bg");
		if (evt != null)
		{
			sfxDeliveryTimer.DOFade(evt.Volume, 1.0f);
		}
	}

	public override int CalculateRewardCount()
	{
		// The multiplier runs from 0.5 to 2.5. For a base of 10: half the time left gives 0.5 + 1
		// = 1.5, so 15; time run out gives 5; before the countdown starts the value 1.5 clamps to
		// 1, so 25.
		return (int)((float)base.CalculateRewardCount() * (0.5f + Mathf.Clamp01(PercentageRemaining) * 2f));
	}

	private IEnumerator DoTrailSeq()
    {
        SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(Dropoff.DropoffRing.transform, NotificationType.Destination, true, true, false, true);
        // Unparenting lets DoTimerFollowLander place the timer freely; OnDestroy then has to
        // destroy it separately.
        TfmTimer.SetParent(null);
        // Flattening only Y before an OutBack tween makes the timer pop upward into its full size.
        TfmTimer.localScale = new Vector3(timerScale.x, 0f, timerScale.z);
        TfmTimer.DOScale(timerScale, 0.25f).SetEase(Ease.OutBack);
        // The enumerator is kept, not just started, so both drop-off paths can stop this exact
        // countdown.
        timerFunc = DoTimerCountdown(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerDeliverTimeout);
        StartCoroutine(timerFunc);
        Vector3 src = Pickup.transform.position + Vector3.up * 7.5f;
        Vector3 dst = Dropoff.DropoffRing.transform.position;
        yield return StartCoroutine(DoTrailAnimationSeq(src, dst, 0.25f));
        yield return new WaitForSeconds(0.1f);
        Dropoff.SetStatus(DropoffStatus.DropoffReady);
        yield return null;
    }

    public override void DropoffContainerAnimationBeforeMove()
    {
    }

    public override void DropoffContainerAnimationAfterMove()
	{
		if (mobileDestroy)
		{
			mobilePassengerMesh.DOScale(Vector3.zero, 0.2f);
		}
		else
		{
			// Unparenting lets each half fall and spin independently of the passenger.
			containerTop.transform.SetParent(null);
			containerBottom.transform.SetParent(null);
			Rigidbody bodyTop = containerTop.GetComponent<Rigidbody>();
			Rigidbody bodyBottom = containerBottom.GetComponent<Rigidbody>();
			bodyTop.isKinematic = false;
			bodyBottom.isKinematic = false;
			Collider colliderTop = containerTop.GetComponent<Collider>();
			Collider colliderBottom = containerBottom.GetComponent<Collider>();
			colliderTop.enabled = true;
			colliderBottom.enabled = true;
			bodyTop.AddForce(Vector3.up * 1500f, ForceMode.Acceleration);
			bodyBottom.AddForce(Vector3.up * 1500f, ForceMode.Acceleration);
			// One horizontal direction is applied as opposite pushes to the two halves so they fly
			// apart.
			Vector3 force = Random.onUnitSphere.FlattenXZ().SafeNormalize() * 750f;
			bodyTop.AddForce(force, ForceMode.Acceleration);
			bodyBottom.AddForce(-force, ForceMode.Acceleration);
			bodyTop.AddTorque(Random.onUnitSphere * 1500f, ForceMode.Acceleration);
			bodyBottom.AddTorque(Random.onUnitSphere * 1500f, ForceMode.Acceleration);
			// Each half lies on the ground for 0.8 seconds, then shrinks over 0.25 seconds and is
			// destroyed.
			containerTop.transform.DOScale(0f, 0.25f).SetDelay(0.8f).OnComplete(delegate
			{
				Object.Destroy(containerTop.gameObject);
			});
			containerBottom.transform.DOScale(0f, 0.25f).SetDelay(0.8f).OnComplete(delegate
			{
				Object.Destroy(containerBottom.gameObject);
			});
		}
	}

	public override void OnLanderDropoff(DropoffZone zone)
    {
        base.OnLanderDropoff(zone);
        if (TfmTimer != null)
        {
            TfmTimer.DOScale(0f, 0.1f);
        }
        if (timerFunc != null)
        {
            StopCoroutine(timerFunc);
            timerFunc = null;
        }
        if (sfxDeliveryTimer != null)
        {
            sfxDeliveryTimer.Stop();
            sfxDeliveryTimer = null;
        }
    }

    protected override void OnLanderDropoffFail()
    {
        base.OnLanderDropoffFail();
        if (TfmTimer != null)
        {
            TfmTimer.DOScale(0f, 0.1f);
        }
        if (timerFunc != null)
        {
            StopCoroutine(timerFunc);
            timerFunc = null;
        }
        if (sfxDeliveryTimer != null)
        {
            sfxDeliveryTimer.Stop();
            sfxDeliveryTimer = null;
        }
    }

    private IEnumerator DoTimerCountdown(float duration)
    {
        float durationMax = duration;
        Transform player = Player.Instance.head;
        PercentageRemaining = 1.5f;
        yield return null;
        while (true)
        {
            // This loop holds while the lander is still landed at pickup; it ends as soon as the
            // lander takes off or the connection is lost.
            if (ConnectedLander == null || ConnectedLander.landerState != Lander.LanderState.Landed)
            {
                break;
            }
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        while (duration > 0f)
        {
            yield return null;
            duration -= Time.deltaTime;
            // The slider receives the clamped value; the raw fraction is left for
            // CalculateRewardCount, which clamps it again.
            PercentageRemaining = duration / durationMax;
            if (TimerSlider != null)
            {
                TimerSlider.value = Mathf.Clamp01(PercentageRemaining);
            }
            // The direction is flattened to the horizontal plane so the timer only turns about the
            // vertical axis to face the player's head.
            Vector3 normalized = (player.transform.position - TfmTimer.position).FlattenXZ().normalized;
            Quaternion rotation = Quaternion.LookRotation(normalized, Vector3.up);
            TfmTimer.rotation = rotation;
        }
        // Zero time left means the minimum 0.5 reward multiplier.
        PercentageRemaining = 0f;
        TfmTimer.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(delegate
        {
            TfmTimer.gameObject.SetActive(value: false);
        });
    }

	protected override void OnDestroy()
	{
		if (TfmTimer != null)
		{
			// The timer was unparented on pickup, so destroying the passenger would not remove it.
			Object.Destroy(TfmTimer.gameObject);
		}
		base.OnDestroy();
	}

	private IEnumerator DoTimerFollowLander(Lander lander)
    {
        // Two frames pass before following starts.
        yield return null;
        yield return null;
        float reached = 0f;
        while (reached < 1f)
        {
            yield return null;
            // The blend factor grows with elapsed time, so the timer eases toward a point 3 units
            // below the lander and snaps onto it once a second has passed.
            reached += Time.deltaTime;
            TfmTimer.position = Vector3.Lerp(TfmTimer.position, lander.transform.position - Vector3.up * 3f, reached);
            // If the game state can no longer run the taxi routine then it must end.
            if (!(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Game || 
                  SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard))
            {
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
            // After the ease-in the timer is pinned under the lander every frame.
            TfmTimer.position = lander.transform.position - Vector3.up * 3f;
            // If the game state can no longer run the taxi routine then it must end.
            if (!(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Game || 
                  SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard))
            {
                if (lander && lander.CurrentPassenger == this)
                {
                    lander.ForceDropPassenger();
                }
                yield break;
            }
        }
    }
}
