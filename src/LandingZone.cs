/*
 * When a collider on the Lander layer with a Lander component enters the trigger, calls LandInZone
 * with this zone.
 */
using UnityEngine;

public class LandingZone : MonoBehaviour {

	public Transform tfmLanding;

	public virtual void OnTriggerEnter(Collider other)
	{
		int layerMaskLander = LayerMask.GetMask( "Lander" );

		if ( !other	 .gameObject.IsInLayerMask(layerMaskLander)	) return;

		Lander	lander	=  other.gameObject.GetComponent<Lander>();
		if (lander != null) {
			lander.LandInZone( this );
		}
	}

}
