/*
 * Pushes each rigidbody inside its trigger along the fan's forward axis with a steady force of 25
 * every physics step.
 */
using UnityEngine;

public class Fan : MonoBehaviour
{
	public void OnTriggerStay(Collider collider)
	{
		var rigid = collider.GetComponent<Rigidbody>();

		if (rigid == null) {
			return;
		}

		rigid.AddForce(this.transform.forward * 25f, ForceMode.Force);
	}
}
