using UnityEngine;
using DG.Tweening;




[SelectionBase]
public class BanditMissileMissTrigger : MonoBehaviour 
{
	/// <summary>
	/// Time of the last voiced miss; it starts at zero, so right after startup the two-second
	/// cooldown still blocks lines.
	/// </summary>
	float lastTrigger;
	
	public void OnTriggerExit(Collider collider)
	{
		var landerMask = LayerMask.GetMask("Lander");
		var landerObj = collider.gameObject;
		if (!landerObj.IsInLayerMask(landerMask))
		{
			return;
		}
		
		var lander = landerObj.GetComponent<Lander>();
		if (lander == null)
		{
			// Should be impossible to NOT have a lander here. Layers broken?
			return;
		}

		// At most one miss line every two seconds per missile.
		float since = (Time.time - lastTrigger);
		if (since < 2.0f)
		{
			// Prevent double-talk / spam.
			return;
		}
		
		var missile = GetComponentInParent<BanditMissile>();
		// Missiles without a launcher, such as those spawned elsewhere, stay silent.
		var missileLauncher = missile.parentLauncher;
		if (missileLauncher == null)
		{
			return;
		}

		lastTrigger = Time.time;
		
		// 50% chance to play a 'yer to slow' type line.
		// These are just 'bonus' funnies, so comprehension isn't as important.
		if (RandomExtension.Roll(0.5f))
		{
			AudioManager.PlayEvent("bandit_miss_vo", missileLauncher.transform.position);
		}
	}
	
}
