/*
 * Each frame, while the parent BanditMagnet has no detected lander, this overlaps an 11-unit
 * sphere on the Lander layer and reports every Lander found to ScanSphereTriggered, unless the
 * magnet is departing. A fixed 32-slot buffer avoids per-frame allocation, and hits beyond 32 are
 * dropped.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class BanditScanBubble : MonoBehaviour 
{
	private Collider selfCollider;
	private BanditMagnet PatrolParent;
	
	private Collider[] CollisionCache = new Collider[32];
	
	private LayerMask landerMask;
	
	private void OnEnable()
	{
		selfCollider = GetComponent<Collider>();
		
		// A BanditMagnet must exist on this object or a parent; Update reads it every frame.
		PatrolParent = GetComponentInParent<BanditMagnet>();
		
		landerMask = LayerMask.GetMask("Lander");
	}
	
	private void Update()
	{
		if(PatrolParent.detectedLander != null)
		{
			return;
		}
		
		int hits = Physics.OverlapSphereNonAlloc(transform.position, 11.0f, CollisionCache, (int)landerMask, QueryTriggerInteraction.Ignore);
		for(int i = 0; i < hits; ++i)
		{
			// Every Lander collider found is reported, so a lander with several colliders in range
			// triggers ScanSphereTriggered several times in one frame.
			Collider collider = CollisionCache[i];
			GameObject obj = collider.gameObject;
	
			if(PatrolParent.departing)
			{
				// Don't prevent the patrol from doing its patrol.
				continue;
			}
			
			Lander lander = obj.GetComponentInParent<Lander>();
			if(lander == null)
			{
				continue;
			}
			
			PatrolParent.ScanSphereTriggered(lander);
		}
	}
	
	/// <summary>
	/// Returns false when WorldSolid geometry lies on the straight line from this object to the
	/// lander, and true otherwise.
	/// </summary>
	private bool HasLanderSight(Lander lander)
	{
		Vector3 ray = lander.transform.position - this.transform.position;
		Vector3 nrm = ray.SafeNormalize();
		float dst = ray.SafeMagnitude();
		
		int layerMask = LayerMask.GetMask("WorldSolid");
		bool blocked = Physics.Raycast(transform.position, nrm, dst, layerMask, QueryTriggerInteraction.Ignore);
		if(blocked == true)
		{
			return false;
		}
		
		return true;
	}
}
