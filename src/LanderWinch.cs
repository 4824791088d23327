/*
 * A lander weapon that lowers a chain of links to latch onto a connection slot, pulls the latched
 * object in, and on release can steer a rocket piece toward the nearest slot that accepts it.
 * Shoot releases and retracts while something is held, and otherwise extends only from the sealed
 * state. Extend and Retract swap the single coroutine kept in extendRetractFunc and set the male
 * slot's connect flags. The male slot's connection and disconnection events call OnHoldObject and
 * OnDisconnectHeldJoint. The state moves -2, 1, 2 while extending and -1, -2 while retracting.
 * FindBestScanTarget and the hold and drop handlers share the sticky drop target and its counter.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public  class LanderWinch : LanderWeapon   {

	int	state					;	// -2 sealed	// -1 retracting	// 1 extending	// 2 extended

	public Transform	tfmWinchSlot			;
	public Transform	tfmWinchRetract			;
	public Transform	winchBase				;
	public Transform[]	winchChain				;
	public Transform	winchTip				;

	public  ConnectionSlotMale			winchSlotMale		;

	public  GameObject					dropTarget			;
			ConnectionSlotFemale		dropTargetTarget		;

	public  GameObject					pickupTarget		;
			ConnectionSlotFemale		pickupTargetTarget	;

			List<Collider>				winchChainColliders	;

	public	GameObject		heldObject			;
			IEnumerator		extendRetractFunc	;

	public	LineRenderer	chainLineRenderer	;
	public	LineRenderer	snapLineRenderer	;

			ConnectionSlotFemale		dropStickyTarget	;
			float						dropStickyCounter	;

	//================================================================================
	// LIFETIME
	//================================================================================

	public void OnEnable()
	{
		// Starting sealed lets the first Shoot extend.
		state	= -2;

		winchChainColliders	= new List<Collider>();

		// Each link starts kinematic at the retract point, and its child "Chain" collider is
		// gathered so the extend and retract coroutines can switch all link colliders together.
		foreach ( Transform chainLink in winchChain ) {
			chainLink.GetComponent<Rigidbody>().isKinematic	= true;
			chainLink.transform.position	= tfmWinchRetract.transform.position;
			Transform	chainPart		= chainLink.transform.Find("Chain");
			Collider	chainCollider	= chainPart.GetComponent<Collider>();
			chainCollider.enabled	= false;
			winchChainColliders.Add(chainCollider);
		}

		foreach ( Collider c in winchChainColliders ) c.enabled	= false;

		foreach ( Transform chainLink in winchChain ) {
			chainLink.transform.position	= tfmWinchRetract.transform.position;
		}

		foreach ( Transform chainLink in winchChain ) {
			// Links and tip start at zero scale, so they stay invisible until DoExtend scales them
			// to 1.
			chainLink.localScale	= Vector3.zero;
		}

		winchTip.localScale	= Vector3.zero;

		// All connect flags start false, so nothing can latch while sealed; Extend turns
		// connecting and pulling on.
		winchSlotMale		= GetComponentInChildren<ConnectionSlotMale>();
		winchSlotMale.onConnection		+= OnHoldObject;
		winchSlotMale.onDisconnection	+= OnDisconnectHeldJoint;
		winchSlotMale.canConnect	= false;
		winchSlotMale.canPull		= false;
		winchSlotMale.canPullBack	= false;

		dropTarget.transform.SetParent(null);		// NOTE	Hotfix	Prevents dropTarget from being tracked by parent.
		dropTarget.SetActive(false);

		pickupTarget.transform.SetParent(null);		// NOTE	Hotfix	Prevents pickupTarget from being tracked by parent.
		pickupTarget.SetActive(false);

		snapLineRenderer.enabled	= false;

		// The redraw loop is started by name and runs for as long as the component stays active.
		StartCoroutine("DoLineRenderUpdate");
	}

	//================================================================================
	// UPDATE
	//================================================================================

	public void	Update()
	{
	}

	/// <summary>
	/// Each frame the chain line runs through four points: the base, the first two links and the
	/// tip. The chain therefore needs at least two links.
	/// </summary>
	public IEnumerator DoLineRenderUpdate()
	{
		while (true) {
			chainLineRenderer.SetPosition( 0, winchBase		.position );
			chainLineRenderer.SetPosition( 1, winchChain[0]	.position );
			chainLineRenderer.SetPosition( 2, winchChain[1]	.position );
			chainLineRenderer.SetPosition( 3, winchTip		.position );
			yield return null;
		}
	}

	//================================================================================
	// INPUT	
	//================================================================================

	public override	void	Shoot()
	{
		// A held object takes priority: the shot drops it and pulls the chain in. With nothing
		// held, a shot while extending, extended or retracting does nothing.
		if ( heldObject							) {
			OnDropObject			();
			Retract					();
		}																				else
		if ( state <= -2						) {
			Extend			();
		}
	}

	public	void	Extend()
	{	if ( extendRetractFunc != null			) StopCoroutine(extendRetractFunc);
		extendRetractFunc		= DoExtend();
		StartCoroutine(extendRetractFunc);
		winchSlotMale.canConnect	= true;
		winchSlotMale.canPull		= true;
		winchSlotMale.canPullBack	= false;
		// Each helper is stopped before it starts, so repeated extends never leave duplicate
		// copies running.
		StopCoroutine("DoDownForce");
		StartCoroutine("DoDownForce");
		StopCoroutine("DoAutoRetract");
		StartCoroutine("DoAutoRetract");
	}

	/// <summary>
	/// If nothing has latched 0.35 s after Extend, the chain retracts on its own. The extend tween
	/// itself takes only 0.12 s.
	/// </summary>
	public IEnumerator DoAutoRetract()
	{
		yield return new WaitForSeconds(0.35f);
		if ( !heldObject ) Retract();
	}

	public	void	Retract()
	{	if ( extendRetractFunc != null			) StopCoroutine(extendRetractFunc);
		extendRetractFunc		= DoRetract();
		StartCoroutine(extendRetractFunc);
		winchSlotMale.canConnect	= false;
		winchSlotMale.canPull		= false;
		winchSlotMale.canPullBack	= false;
		StopCoroutine("DoDownForce");
	}

	/// <summary>
	/// Scans for female slots within radius 7 of a point 2 units past the male, along world down
	/// tilted by at most 0.1 rad toward the lander's down axis. It returns the nearest slot that
	/// accepts the male.
	/// </summary>
	public	ConnectionSlotFemale	FindBestScanTarget(ConnectionSlotMale male)
	{
		List<GameObject>	scanned		= new List<GameObject>();
		var scanDir = Vector3.RotateTowards( Vector3.down, transform.up * -1, 0.1f, 0 	);

		ConnectionSlotFemale.ScanSlotFemales(
				male.transform.position + scanDir * 2,
				7,
				scanned
			);

		ConnectionSlotFemale	bestFemale			= null;
		// Starting at 1e7 means any accepted slot inside the scan sphere beats the initial value.
		float					bestFemaleSqrMagnitude	= 1e+07f;
		foreach ( GameObject go in scanned ) {
			ConnectionSlotFemale	female			= go.GetComponent<ConnectionSlotFemale>();
			if ( !female.CanConnect(male) ) continue;
			Vector3 toSlot									= go.transform.position - male.transform.position;
			float	sqrMagnitude						= toSlot.sqrMagnitude;
			if ( sqrMagnitude < bestFemaleSqrMagnitude ) {
				bestFemale				= female;
				bestFemaleSqrMagnitude	= sqrMagnitude;
			}
		}

		// Stickiness: a chosen slot sets the counter to 1, and each call subtracts 4 times
		// deltaTime. At 60 fps that is about 0.067 per call, so the same slot is returned for
		// roughly 15 calls, even if another becomes nearer. The scan still runs during that time.
		if ( dropStickyCounter > 0 ) {
			dropStickyCounter           -= 4 * Time.deltaTime;
		}
		if ( dropStickyCounter > 0 && dropStickyTarget ) {
			return dropStickyTarget;
			
		} else {
			if (bestFemale) { 
				dropStickyCounter = 1; 
				dropStickyTarget = bestFemale;
			}
			return bestFemale;
		}
	}

	//================================================================================
	// WINCHING	
	//================================================================================

	IEnumerator	DoExtend()	{
		state		= 1;

		List<GameObject>	females				= new List<GameObject>();
		// The chain aims at the best slot if one is found, and otherwise points 4 units along the
		// lander's down axis.
		ConnectionSlotFemale	best				= FindBestScanTarget(winchSlotMale);

		float	openTime			= 0.12f;
		Vector3	openDir				= transform.up * -1;
		float	openLen				= 4f;

		if (best) {
			Vector3 diff	= best.transform.position - transform.position;
			openDir = diff.SafeNormalize();
			// The extra 0.1 makes the chain length slightly exceed the distance to the slot.
			openLen = diff.SafeMagnitude() + 0.1f;
		}



		// Link linkIndex sits (linkIndex+1) steps out, so with 4 links and length 4 the links land at 1, 2, 3 and
		// 4 units from the retract point.
		float	openStep			= openLen / winchChain.Length;

		for ( int i = 0; i < winchChain.Length; i++ ) {
			// Links are handled from last to first and unparented, so their tweens move them in
			// world space.
			int		linkIndex		= winchChain.Length - i - 1;
			Transform 		chain		= winchChain[linkIndex];
			Rigidbody 		body		= chain.GetComponent<Rigidbody>();

			body		.isKinematic				= true;
			chain		.transform.SetParent(null);

			// DOKill(false) stops any running retract tween without snapping it to its end values.
			chain		.transform.DOKill(false);
			chain		.transform.DOScale		( 1,											openTime		);
			chain		.transform.DOMove		( tfmWinchRetract.transform.position + openDir * (linkIndex+1) * openStep,	openTime		);
		}

		winchTip	.transform.DOKill(false);
		winchTip	.transform.DOLocalMove	( Vector3.up * -0.1f,	openTime		);
		winchTip	.transform.DOScale		( 1,					openTime		);

		Transform 		lastChain		= winchChain[winchChain.Length - 1];
		ConfigurableJoint	lastChainJoint	= lastChain.GetComponent<ConfigurableJoint>();

		// Physics takes over only after the open tweens have had time to finish.
		float	countdown	= openTime;
		while ( countdown > 0 ) {
			yield return null;
			countdown	-= Time.deltaTime;
		}

		// The links become dynamic with zeroed velocities, so they start from rest rather than
		// keeping motion from the tween.
		foreach ( Transform chain in winchChain ) {
			var	body						= chain.GetComponent<Rigidbody>();
			body.isKinematic		= false;
			body.velocity			= Vector3	.zero;
			body.angularVelocity	= Vector3	.zero;
		}

		foreach ( Collider c in winchChainColliders ) c.enabled	= false;

		state		= 2;
		yield break;
	}

	IEnumerator	DoRetract()	{

		state		= -1;

		foreach ( Collider c in winchChainColliders ) c.enabled	= false;

		foreach ( Transform chain in winchChain ) {
				// Reparenting to winchBase makes DOLocalMove(zero) pull every link to the base's
				// origin, following the lander as it moves.
				chain.transform.SetParent( winchBase.transform );
				chain.GetComponent<Rigidbody>().isKinematic	= true;
		}

		for ( int i = 0; i < winchChain.Length; i++ ) {
			int 		linkIndex			= i;
			Transform 	chain		= winchChain[linkIndex];
			chain		.transform	.DOKill(false);
			chain		.transform	.DOScale    ( 0,							0.100f	);
			chain		.transform	.DOLocalMove( Vector3.zero,					0.100f		);
		}

		winchTip	.transform.DOKill(false);
		winchTip	.transform.DOScale( 0,							0.100f	);

		// The shrink takes 0.1 s, but the state returns to sealed only after 0.45 s, so Shoot
		// cannot re-extend before then.
		yield return new WaitForSeconds(0.45f);

		state		= -2;
		yield break;
	}

	/// <summary>
	/// Moves the grabbed body kinematically along the line from the lander through the body, toward
	/// a point distance+3 from the lander. Each frame covers 20% of the remaining gap. Example:
	/// body 10 units away with distance 1 gives an ideal 4 units out, and a 6-unit gap becomes 4.8
	/// after the first frame. The loop ends after 0.3 s, within about 0.22 units of the ideal (sqr
	/// 0.05), or when the object is destroyed.
	/// </summary>
	IEnumerator		DoGrabPull(Rigidbody body, float distance)
	{
		GameObject	obj		= body.gameObject;

		body.isKinematic		= true;

		float	time		= 0.3f;
		while ( time > 0 && obj ) {
			Vector3	toLander	= parent.transform.position - body.transform.position;
			Vector3 toLanderDir	= toLander.SafeNormalize();
			Vector3	ideal		= parent.transform.position + toLanderDir * (distance+3f) * -1;
			body.position			= Vector3.Lerp(body.position, ideal, 0.2f);
			
			Vector3	ofs			= body.position - ideal;
			float	lsq			= ofs.sqrMagnitude;
			if ( lsq < 0.05f	)	break;

			time				-= Time.deltaTime;
			yield return null;
		}

		// The body may have been destroyed during the pull, so physics is restored only if it
		// still exists.
		if ( body ) {
			body.isKinematic		= false;
		}
	}

	//================================================================================
	// PROCESSING
	//================================================================================

	public void OnHoldObject(ConnectionSlotFemale female)
	{
		// Latching clears stickiness, so the later drop scan starts fresh.
		dropStickyTarget		= null;
		dropStickyCounter		= 0;

		ConnectionSlotHost		host	= female.GetHost();
		GameObject				go		= host.gameObject;

		winchTip.localRotation	= Quaternion.LookRotation(female.transform.forward);

		heldObject				= go;
		StopCoroutine("DoUprightHeld");
		StartCoroutine("DoUprightHeld");

		// The slot-to-host distance is passed to DoGrabPull, so the host settles 3 units beyond
		// that distance from the lander.
		Vector3	ofs		= female.transform.position - go.transform.position;
		float 	dist	= ofs.SafeMagnitude();

		StartCoroutine(DoGrabPull(go.GetComponent<Rigidbody>(), dist));

		StopCoroutine("DoListenHeldObjectDestroyed");
		StartCoroutine("DoListenHeldObjectDestroyed");

		// For a rocket piece, the host's joint is broken and its male slot is set to pull, but not
		// connect, while carried.
		RocketPiece		rpc		= go.GetComponent<RocketPiece>();
		if ( rpc ) {
			ConnectionSlotMale	rpcMale		= host.hostMale;
			host				.ForceJointBreak		();
			host.hostMale		.canPull		= true;
			host.hostMale		.canPullBack	= false;
			host.hostMale		.canConnect		= false;
		}

		Transform 		lastChain			= winchChain[winchChain.Length - 1];
		ConfigurableJoint	lastChainJoint		= lastChain.GetComponent<ConfigurableJoint>();
		if ( parent ) {
			Rigidbody			parentBody			= parent.GetComponent<Rigidbody>();
			// Latching jolts the lander. Velocity is scaled by 0.9, then 125 is added on world up
			// and 75 on the lander's up. Another 100 is added if it is still falling. Example: vy
			// -250 becomes -225, then -100 before the lander-up term.
			parentBody.velocity	*= 0.9f;
			
			parentBody.AddForce		( Vector3.up	* 125f,	ForceMode.VelocityChange		);
			parentBody.AddForce		( parent.transform.up	* 75f,	ForceMode.VelocityChange			);
			
			if ( parentBody.velocity.y < 0 ) {
				parentBody.AddForce	( Vector3.up	* 100f,	ForceMode.VelocityChange		);
			}
		}

		// Both the last link and the grabbed body start from rest, so the latch does not inherit
		// stray momentum.
		Rigidbody			lastChainBody		= lastChain.GetComponent<Rigidbody>();
		lastChainBody.velocity			= Vector3	.zero;
		lastChainBody.angularVelocity	= Vector3	.zero;
		Rigidbody			goBody				= go.GetComponent<Rigidbody>();
		goBody.velocity				= Vector3	.zero;
		goBody.angularVelocity		= Vector3	.zero;
	}

	/// <summary>
	/// Clearing heldObject lets DoListenHeldObjectDestroyed see an empty winch on its next frame
	/// and drop and retract.
	/// </summary>
	public void OnDisconnectHeldJoint()
	{
		heldObject					= null;
		dropStickyTarget			= null;
		dropStickyCounter			= 0;
	}

	/// <summary>
	/// Breaks the winch's joint and stops the held-object coroutines. If the released object is a
	/// rocket piece, it searches for a slot using the piece's own male slot and tweens the piece
	/// onto it.
	/// </summary>
	public	void	OnDropObject()
	{
		dropStickyTarget			= null;
		dropStickyCounter			= 0;

		GameObject		go				= heldObject;

		winchSlotMale .GetHost() .ForceJointBreak();

		heldObject = null;
		StopCoroutine("DoUprightHeld");
		StopCoroutine("DoListenHeldObjectDestroyed");

		ConnectionSlotFemale	slot			= null;
		ConnectionSlotHost		host			= null;
		RocketPiece 			rocketPiece		= null;
		ConnectionSlotMale 		hostMale		= null;
		ConnectionSlotFemale	bestFemale		= null;
		ConnectionSlotFemale	bestTargetSlot	= null;
		float					bestLength		= 0;
		Vector3					bestTargetPosition	= Vector3.zero;
		Rigidbody 		rocketPieceBody				= null;
		Vector3 		rocketPieceDst				= Vector3.zero;
		if ( go ) {
			slot		= go.GetComponentInChildren<ConnectionSlotFemale>();
			host			= slot.GetHost();

			rocketPiece		= host.GetComponent<RocketPiece>();
			if ( rocketPiece ) {
				hostMale		= host.hostMale;

				// Only the scan sees canPull true. Afterwards the male is left able to connect but
				// not to pull.
				host.hostMale		.canPull		= false;
				host.hostMale		.canPullBack	= false;
				host.hostMale		.canConnect		= true;
				host.hostMale		.canPull		= true;
				// OnDropObject has just zeroed the sticky counter, so this call scans fresh and
				// makes its result the new sticky target.
				bestFemale				= FindBestScanTarget( host.hostMale );
				host.hostMale		.canPull		= false;
				bestTargetSlot			= bestFemale;
				
				if (bestTargetSlot) {
					ConnectionSlotFemale	fem			= bestTargetSlot.GetComponentInChildren<ConnectionSlotFemale>();
					// The target sits half the slot-to-host distance plus 0.15 out along the
					// slot's up axis.
					bestLength					= (fem.transform.position - fem.GetHost().transform.position).SafeMagnitude() * 0.5f;
					bestTargetPosition			= fem.transform.position + fem.transform.up * (bestLength + 0.15f);

					rocketPieceDst				= rocketPiece.transform.position + (bestTargetPosition - host.transform.position);
					rocketPieceBody				= rocketPiece.GetComponent<Rigidbody>();
					rocketPieceBody.isKinematic	= true;
					// The piece is kinematic during the 0.7 s move, and its physics comes back on
					// completion. The 0.5 s rotation matches the slot, then clears angular
					// velocity.
					rocketPieceBody.DOMove		( rocketPieceDst, 0.7f ).OnComplete(()=> rocketPieceBody.isKinematic	= false);
					rocketPieceBody.DORotate	( bestTargetSlot.transform.rotation.eulerAngles, 0.5f, RotateMode.Fast ) .OnComplete( ()=> rocketPieceBody.angularVelocity	= Vector3.zero );
				}
			}
		}
	}

	/// <summary>
	/// Polls every frame after a one-frame wait. A null or destroyed heldObject triggers a drop and
	/// retract, and OnDropObject stops this coroutine by name, so that pass ends it.
	/// </summary>
	IEnumerator	DoListenHeldObjectDestroyed()
	{
		yield return null;
		while (true) {
			if ( !heldObject ) {
				OnDropObject		();
				Retract				();
			}
			yield return null;
		}
	}

	IEnumerator	DoUprightHeld()
	{
		yield break;
	}

	/// <summary>
	/// Needs a Lander parent. Each frame it pushes the last link down by 1750 times deltaTime
	/// (about 28 per frame at 0.016 s), except while the link already falls faster than 2 or hangs
	/// more than 3.5 below the lander. A held rocket piece also gets 600 times deltaTime at its
	/// male slot.
	/// </summary>
	IEnumerator	DoDownForce()
	{
		Lander				lander				= GetComponentInParent<Lander>();
		if ( !lander ) {
			yield break;
		}

		Rigidbody			landerBody			= lander.GetComponent<Rigidbody>();
		Transform 			lastChain			= winchChain[winchChain.Length - 1];
		Rigidbody			lastChainBody		= lastChain.GetComponent<Rigidbody>();
		while ( true ) {
			if ( lastChainBody.velocity.y < -2f ) {
				yield return null;
				continue;
			}
			float				ofs					= lastChainBody.position.y - landerBody.position.y;
			if ( ofs < -3.5f ) {
				yield return null;
				continue;
			}
			Vector3				force				= Vector3.down * 1750 * Time.deltaTime;
			Vector3				tailForce			= Vector3.down * 600 * Time.deltaTime;
			lastChainBody.AddForce(force, ForceMode.VelocityChange);
			if ( heldObject ) {
				RocketPiece	rpc				= heldObject.GetComponent<RocketPiece>();
				ConnectionSlotMale
							male			= heldObject.GetComponentInChildren<ConnectionSlotMale>();
				if ( rpc && male ) {
					var	body			= rpc.GetComponent<Rigidbody>();
					body.AddForceAtPosition(tailForce, male.transform.position, ForceMode.VelocityChange);
				}
			}	
			yield return null;
		}
	}

}
