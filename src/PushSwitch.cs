/*
 * Physical push button whose slide is a rigidbody that must travel down into a trigger to fire
 * pushEvent. On enable it caches the slide body, turns off collisions between ignoreCollision and
 * each listed target, and briefly pushes the slide upward against its initial drop.
 * PushSwitchTrigger calls OnSwitch when the slide reaches it, and ForcePush drives the slide down
 * from code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SelectionBase]
public class PushSwitch : MonoBehaviour
{
	public Transform tfmSlide;

	public PushSwitchSlide slide;
	public PushSwitchTrigger trigger;

	public UnityEvent pushEvent;

	public Collider ignoreCollision;
	public Collider[] ignoreCollisionTargets;

	Rigidbody slideBody;
	bool switchState;
	Vector3 slideStartLocalPosition;

	public void OnEnable()
	{
		slideBody = tfmSlide.GetComponent<Rigidbody>();
		slideStartLocalPosition = tfmSlide.transform.localPosition;

		if (ignoreCollision != null && ignoreCollisionTargets != null)
		{
			foreach (Collider col in ignoreCollisionTargets)
				Physics.IgnoreCollision(ignoreCollision, col);
		}

		StartCoroutine(DoInitialStopFall());
	}

	IEnumerator DoInitialStopFall()
	{
		for (int i = 0; i < 10; ++i)
		{
			// 25 units per second squared upward for the first ten frames, independent of mass.
			slideBody.AddForce(Vector3.up * 25f, ForceMode.Acceleration);
			yield return null;
		}
	}
	
	public void OnSwitch()
	{
		pushEvent.Invoke();
	}

	public void ForcePush()
	{
		// Applied once; the event fires only when the slide actually enters the trigger, not from
		// this call.
		slideBody.AddForce(Vector3.down * 1000f, ForceMode.Acceleration);
	}
}
