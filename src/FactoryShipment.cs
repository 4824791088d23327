/*
 * Moves this object on an endless delivery loop from its start, over a point 1.5 m above the
 * factory's delivery point, down onto that point, and back, refilling the factory's supplies at
 * each stop. Every tween is awaited in turn inside one coroutine. DoLook coroutines keep it facing
 * a fixed point during the long legs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class FactoryShipment : MonoBehaviour
{
	public GameObject factoryObj;

	public void OnEnable()
	{
		StartCoroutine("DoDelivery");
	}

	public IEnumerator DoDelivery()
	{
		if (!factoryObj) {
			yield break;
		}

		var factory = factoryObj.GetComponent<Factory>();

		float speed = 4f;

		var src = transform.position;
		var dst = factory.tfmShipmentDelivery.position;
		var mid = dst + (Vector3.up * 1.5f);

		// The same enumerators are started again each cycle. Because DoLook loops forever,
		// starting a stopped one resumes it.
		var lookSrc = DoLook(src);
		var lookDst = DoLook(dst);
		var lookMid = DoLook(mid);

		transform.position = src;

		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 5f));

		while (true)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 20f));

			// Travel time is distance over speed. For a mid point 12 m from src, the leg takes 3 s
			// at 4 m/s.
			var time = (mid-src).SafeMagnitude() / speed;

			yield return transform.DOMove(src, 1f).SetEase(Ease.InOutCubic).WaitForCompletion();

			yield return transform.DOLookAt(mid, 1f).WaitForCompletion();
			StartCoroutine(lookMid);
			yield return transform.DOMove(mid, time).SetEase(Ease.InOutCubic).WaitForCompletion();
			StopCoroutine(lookMid);

			// Turns to face a point one unit behind mid, along the factory's backward axis, before
			// descending onto the delivery point.
			yield return transform.DOLookAt(mid + (factoryObj.transform.forward * -1f), 2f).WaitForCompletion();
			yield return transform.DOMove(dst, 2f).SetEase(Ease.InOutCubic).WaitForCompletion();
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 10f));
			// Refills on every arrival, even when the factory's supply is already full.
			factoryObj.GetComponent<Factory>().RefillSupplies();

			yield return transform.DOMove(mid, 2f).SetEase(Ease.InOutCubic).WaitForCompletion();
			yield return transform.DOLookAt(mid + (factoryObj.transform.forward * 1f), 2f).WaitForCompletion();
			StartCoroutine(lookSrc);
			yield return transform.DOMove(src, time).SetEase(Ease.InOutCubic).WaitForCompletion();
			StopCoroutine(lookSrc);
		}
	}

	public IEnumerator DoLook(Vector3 p)
	{
		while (true) {
			transform.LookAt(p);
			yield return null;
		}
	}
}
