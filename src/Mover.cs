/*
 * Animates an object between its pose at enable and that pose offset by dstPositionLocal and
 * rotated by dstRotationLocal. An eased cycle time runs from 0 to time, restarting or bouncing
 * according to loop. The cycle is ticked either once per frame or once per physics step. A
 * Rigidbody target is moved through MovePosition and MoveRotation, and otherwise the transform is
 * set directly.
 */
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
	/// direction is the direction of travel, +1 or -1; cycleTime is the time position within one cycle.
	/// </summary>
	private	float				direction		= 1;
	private	float				cycleTime		= 0;


	//================================================================================
	// LIFETIME
	//================================================================================


	public void OnEnable()
	{
		// The start pose is captured on every enable, so re-enabling mid-motion makes the current
		// pose the new start. cycleTime and direction are kept.
		srcPosition			= transform.position;
		srcRotation			= transform.rotation;

		// Stopping first means re-enabling never runs two tick loops at once.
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
		// The targets are resolved on each tick: the transform defaults to this object's own, and
		// the body defaults to that transform's Rigidbody.
		targetTransform	= targetTransform == null	? transform					: targetTransform;
		targetBody		= targetBody == null		? targetTransform.GetComponent<Rigidbody>()	: targetBody;

		cycleTime			+= dt * direction;
		
		// Restart wraps back to the start, so cycleTime=1.2 with time 1 becomes 0.2.
		if ( loop == LoopType.Restart			&& cycleTime > time		) {
			cycleTime			-= time;
		}
		
		// Yoyo mirrors past an end and reverses direction, so cycleTime=1.2 with time 1 becomes 0.8 moving
		// backward.
		if ( loop == LoopType.Yoyo	&& cycleTime > time	&& direction > 0 ) {
			direction				= -direction;
			cycleTime				= time - (cycleTime - time);
		}
		
		// Crossing below zero mirrors the other way, so -0.1 becomes 0.1 moving forward again.
		if ( loop == LoopType.Yoyo			&& cycleTime < 0 && direction < 0 ) {
			direction			= -direction;
			cycleTime			= 0 - cycleTime;
		}

		float progress	= QEase.Eval	(cycleTime,ease,time);

		Vector3		position =	srcPosition;
		// The offset is added to the start position without being rotated by the start rotation.
		position				+=	dstPositionLocal														* progress	;
		Quaternion	rotation		= Quaternion.Slerp(srcRotation, srcRotation * dstRotationLocal, progress%1 )	;
		// With a body, the move goes through the physics engine rather than setting the transform.
		if	(targetBody) {
			targetBody.MovePosition(position);
			targetBody.MoveRotation(rotation);
		} else {
			targetTransform.position	= position;
			targetTransform.rotation	= rotation;
		}
	}

}
