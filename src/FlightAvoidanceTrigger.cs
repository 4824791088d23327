/*
 * Builds up a push away from each collider that stays inside the trigger, and eases that push back
 * toward zero every frame.
 */
using UnityEngine;

[SelectionBase]
public class FlightAvoidanceTrigger : MonoBehaviour
{
	public Vector3 avoid;

	public void OnTriggerStay(Collider collider)
	{
		Vector3 ofs = transform.position - collider.transform.position;
		Vector3 dir = ofs.SafeNormalize();

		avoid += dir * 5f * Time.deltaTime;
	}

	public void Update()
	{
		avoid = Vector3.Lerp(avoid, Vector3.zero, 10f * Time.deltaTime);
	}
}
