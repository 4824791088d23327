/*
 * Holds the switch slide up against its own weight with a small upward acceleration every frame,
 * plus an extra 1 unit per second squared during the first second after enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushSwitchSlide : MonoBehaviour
{
	PushSwitch parent;
	Rigidbody body;

	public void OnEnable()
	{
		parent = GetComponentInParent<PushSwitch>();
		body = GetComponent<Rigidbody>();
		StartCoroutine(DoFixStartingFall());
	}

	public void Update()
	{
		body.AddForce(Vector3.up * 0.1f, ForceMode.Acceleration);
	}

	IEnumerator DoFixStartingFall()
	{
		float time = 1f;
		while(time > 0f)
		{
			body.AddForce(Vector3.up * 1f, ForceMode.Acceleration);
			time -= Time.deltaTime;
			yield return null;
		}
	}
}
