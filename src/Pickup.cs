/*
 * A base collectable carrying time and money values, registered with the object tracker while
 * enabled. A PickupCollectionVolume drives collection. OnCollectStart cancels any pending timed
 * destruction and disables the collider, and OnCollectEnd destroys the object. DestroyAfterTime
 * schedules its own removal: wait, disable child colliders, shrink to zero, destroy. A repeat call
 * replaces the earlier schedule, so only the latest time applies.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

[SelectionBase]
public class Pickup : MonoBehaviour {

	private Rigidbody body;
	protected Collider selfCollider;
	[System.NonSerialized]
	public bool collected		= false;							// NOTE	To know whether this pickup has already been collected.
	[System.NonSerialized]
	public bool dontPickup		= false;							// NOTE	To prevent immediate pick-up of pink fuel pickups after they just got dropped.

	public CollectionAnim collectionAnim = CollectionAnim.Instant;

	public int ValueTime = 0;
	public int ValueMoney = 0;

	//================================================================================
	// LIFETIME
	//================================================================================

	protected virtual void OnEnable()
	{
		TypedObjectTracking<Pickup>.OnEnable(this);

		body = GetComponent<Rigidbody	>();

		selfCollider = GetComponent<Collider	>();
	}

	protected virtual void OnDisable()
	{
		TypedObjectTracking<Pickup>.OnDisable(this);
	}

	//================================================================================

	public bool IsColliderEnabled()
	{
		// Relies on OnEnable having cached the collider.
		return selfCollider.enabled;
	}

	//================================================================================
	// DESTROY
	//================================================================================

	IEnumerator					destroyFunc		;

	public	void		DestroyAfterTime(float time) 
	{
		// The running countdown is stopped first, so calling again restarts the timer rather than
		// adding a second one.
		this.StopAndNullify(ref destroyFunc);
		destroyFunc		= DoDestroyAfterTime(time);
		StartCoroutine(destroyFunc);
	}

	private	IEnumerator	DoDestroyAfterTime(float time) 
	{
		yield return new WaitForSeconds(time);
		// Colliders are disabled before the shrink, so a shrinking pickup can no longer be
		// touched.
		gameObject.DisableCollidersInChildren		();
		// Destruction waits for the 0.2 s scale tween to finish.
		yield return transform.DOScale( 0, 0.2f ).WaitForCompletion();
		Destroy(gameObject);
	}

	//================================================================================
	// FILE
	//================================================================================

	protected virtual void Update()
	{
	}

	//================================================================================
	// DEBUG
	//================================================================================

	public void DebugPickupLander() {
		// Uses the first tracked Lander and needs at least one to exist.
		Lander					lander	= TypedObjectTracking<Lander>.Instances[0];
		PickupCollectionVolume			volume	= lander.pickupCollectionVolume;
		volume.Collect( this );
	}

	//================================================================================
	// EVENT
	//================================================================================

	public	virtual	void		OnCollectStart		( PickupCollectionVolume volume	)
	{
		// Collection cancels any timed destruction, so the pickup survives until OnCollectEnd
		// destroys it.
		this.StopAndNullify(ref destroyFunc);
		this.selfCollider.enabled		= false;
	}

	public	virtual	void		OnCollectEnd		( PickupCollectionVolume volume	)
	{	Destroy( gameObject );
	}

	public enum CollectionAnim
	{
		Instant ,
		Direct ,
		Hermite
	};

}
