/*
 * When an object with a Lander enters, flashes each child mesh's emission to white and back over
 * two 0.1 s yoyo loops.
 */
using UnityEngine;
using DG.Tweening;

public class ObstacleRing : MonoBehaviour {

	//================================================================================
	// PROCESSING
	//================================================================================

	private void OnTriggerEnter(Collider other)
	{
		if ( !other.gameObject.HasComponent<Lander>() )
			return;

		MeshRenderer[] renders		= gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach ( MeshRenderer r in renders ) {
			// Reading material gives each renderer its own instance, so only this ring's meshes
			// flash.
			Material m = r.material;

			m.EnableKeyword("_EMISSION");
			// DOKill(true) completes any flash already running before the new one starts.
			m.DOKill(true);
			m.DOColor( Color.white, "_EmissionColor", 0.100f) .SetLoops( 2, LoopType.Yoyo 	);
		}
	}
}
