/*
 * Swaps a randomly chosen tracked Bear for a new instance of one of three prefabs at the same
 * position and rotation, destroys the old bear and shows a floating label. The three promote
 * methods run the same steps and differ only in prefab and text. Each does nothing when no Bear is
 * tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BearPromotionManager : SingletonMonoBehaviourOnDemand<BearPromotionManager> {

	public GameObject pfbBearFireman;
	public GameObject pfbBearPoliceman;
	public GameObject pfbBearBeekeeper;
	
	public void OnEnable()
	{
	}

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so the index always stays inside the
	/// list.
	/// </summary>
	public Bear GetPromotionBear()
	{
		List<Bear> bears = TypedObjectTracking<Bear>.Instances;
		if (bears.Count == 0) return null;

		Bear pickedBear = bears[Random.Range(0, bears.Count)];
		return pickedBear;
	}

	public void PromoteBearFireman()
	{
		Bear pickedBear = GetPromotionBear();
		if (pickedBear == null) return;
		GameObject bearprefab = GameObject.Instantiate(pfbBearFireman);
		bearprefab.transform.position = pickedBear.transform.position;
		bearprefab.transform.rotation = pickedBear.transform.rotation;
		
		// Position and rotation are copied before the old bear is destroyed.
		GameObject.Destroy(pickedBear.gameObject);

		// The label appears half a unit above the new bear.
		GamePopupMessage.Popup(bearprefab.transform.position + Vector3.up * 0.5f, "PROMOTE\nFIREMAN", Color.red, 0.8f)
			.Lift(2.5f, 1.35f).Timer(1.5f);
	}
	public void PromoteBearPoliceman()
	{
		Bear pickedBear = GetPromotionBear();
		if (pickedBear == null) return;
		GameObject bearprefab = GameObject.Instantiate(pfbBearPoliceman);
		bearprefab.transform.position = pickedBear.transform.position;
		bearprefab.transform.rotation = pickedBear.transform.rotation;
		
		GameObject.Destroy(pickedBear.gameObject);

		GamePopupMessage.Popup(bearprefab.transform.position + Vector3.up * 0.5f, "PROMOTE\nPOLICE", Color.red, 0.8f)
			.Lift(2.5f, 1.35f).Timer(1.5f);
	}
	public void PromoteBearBeekeeper()
	{
		Bear pickedBear = GetPromotionBear();
		if (pickedBear == null) return;
		GameObject bearprefab = GameObject.Instantiate(pfbBearBeekeeper);
		bearprefab.transform.position = pickedBear.transform.position;
		bearprefab.transform.rotation = pickedBear.transform.rotation;
		
		GameObject.Destroy(pickedBear.gameObject);

		GamePopupMessage.Popup(bearprefab.transform.position + Vector3.up * 0.5f, "PROMOTE\nBEEKEEPER", Color.red, 0.8f)
			.Lift(2.5f, 1.35f).Timer(1.5f);
	}
}
