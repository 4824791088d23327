/*
 * Keeps a booster on the pad. After the initial delay, it checks the slot once per second and
 * instantiates a kinematic booster there whenever no RocketPieceBooster collider lies within 0.5
 * units.
 */
using UnityEngine;
using System.Collections;

[SelectionBase]
public  class LaunchPad : MonoBehaviour   {

	public Transform				tfmPadSlot;
	public GameObject				dockedRocketPieceObj;
	public GameObject				pfbBooster;
	public GameObject 				booster;

	//================================================================================

	public void OnEnable()
	{	SpawnBooster(0); }

	public void SpawnBooster(float delay)
	{
		// A remembered booster blocks a new spawn loop; once that object is destroyed, the check
		// lets another loop start.
		if ( booster ) return;
		StartCoroutine(DoSpawnBooster(delay));
	}

	public IEnumerator DoSpawnBooster(float delay)
	{
		yield return new WaitForSeconds(delay);
		while (true) {
			Collider[] hits = Physics.OverlapSphere(tfmPadSlot.transform.position, 0.5f);
			bool isOccupied = false;
			foreach (  Collider col in hits ) {
				if ( col.gameObject.GetComponent<RocketPieceBooster>() != null ) { isOccupied = true; break; };
			}
			if ( !isOccupied ) {
				// Each spawn replaces the booster reference, and the loop keeps running
				// afterwards.
				booster = GameObject.Instantiate(pfbBooster);
				booster.transform.position = tfmPadSlot.position;
				booster.transform.rotation = tfmPadSlot.rotation;
				booster.GetComponent<Rigidbody>().isKinematic	= true;
			}
			yield return new WaitForSeconds(1);
		}
	}

}
