using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Mover : MonoBehaviour {

	//================================================================================
	// LIFETIME
	//================================================================================

	private Vector3		srcPosition		;
	private Quaternion	srcRotation		;

	public	Transform			targetTransform		;
	public	Rigidbody			targetBody		;
	public	bool				fixedUpdate		;
	public	int					count			;

	public	Ease				ease			= Ease.InOutQuad;
	public LoopType		loop			= LoopType.Yoyo;

	public	float				time			= 1;
	public	Vector3				dstPositionLocal	= Vector3	.zero		;
	public	Quaternion			dstRotationLocal	= Quaternion.identity	;

	/// <summary>
	/// d is the direction of travel, +1 or -1; x is the time position within one cycle.
	/// </summary>
	private	float				d				= 1;
	private	float				x				= 0;


	//================================================================================
	// LIFETIME
	//================================================================================


	public void OnEnable()
	{
		srcPosition			= transform.position;
		srcRotation			= transform.rotation;

		this.StopAllCoroutines();
		if ( fixedUpdate ) {	StartCoroutine("DoUpdateFixed");
		} else {				StartCoroutine("DoUpdate");
		}
	}

	//================================================================================
	// LOGIC
	//================================================================================

	private IEnumerator DoUpdateFixed()
	{
		while (true) {
			Tick( Time.fixedDeltaTime );
			yield return new WaitForFixedUpdate();
		}
	}

	private	IEnumerator DoUpdate()
	{
		while (true) {
			Tick( Time.deltaTime );
			yield return null;
		}
	}

	private void Tick(float dt) {
		// With no target set, the component moves its own transform.
		targetTransform	= targetTransform == null	? transform					: targetTransform;
		targetBody		= targetBody == null		? targetTransform.GetComponent<Rigidbody>()	: targetBody;

		x			+= dt * d;
		
		// Restart wraps back to the start, so x=1.2 with time 1 becomes 0.2.
		if ( loop == LoopType.Restart			&& x > time		) {
			x			-= time;
		}
		
		// Yoyo mirrors past an end and reverses direction, so x=1.2 with time 1 becomes 0.8 moving
		// backward.
		if ( loop == LoopType.Yoyo	&& x > time	&& d > 0 ) {
			d				= -d;
			x				= time - (x - time);
		}
		
		if ( loop == LoopType.Yoyo			&& x < 0 && d < 0 ) {
			d			= -d;
			x			= 0 - x;
		}

		float progress	= QEase.Eval	(x,ease,time);

		// Position is the start plus the local offset scaled by progress, so this is added in
		// world axes and not rotated.
		Vector3		dx =	srcPosition;
		dx				+=	dstPositionLocal														* progress	;
		// Using progress%1 means a progress of exactly 1 slerps back to the start rotation.
		Quaternion	transformRotation3		= Quaternion.Slerp(srcRotation, srcRotation * dstRotationLocal, progress%1 )	;
		if	(targetBody) {
			targetBody.MovePosition(dx);
			targetBody.MoveRotation(transformRotation3);
		} else {
			targetTransform.position	= dx;
			targetTransform.rotation	= transformRotation3;
		}
	}

}
