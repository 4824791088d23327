/*
 * Fires the parent PushSwitch when its slide, on the Trigger layer, enters this trigger volume.
 */
using UnityEngine;

public class PushSwitchTrigger : MonoBehaviour
{
	PushSwitch parent;

	public void OnEnable()
	{
		parent = GetComponentInParent<PushSwitch>();
	}
	
	public void OnTriggerEnter(Collider collider)
	{
		// Objects outside the Trigger layer, or without a PushSwitchSlide, are ignored.
		int mask = LayerMask.GetMask("Trigger");
		if (!collider.gameObject.IsInLayerMask(mask))
			return;

		var slide = collider.gameObject.GetComponent<PushSwitchSlide>();
		if (slide != null)
		{
			parent.OnSwitch();
		}
	}
}
