/*
 * Factory variant that adds three crew to each spawned piece, one per second.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class FactoryCrew : Factory
{
	public override void OnSpawned(GameObject obj)
	{
		var crew = obj.GetComponent<RocketPieceCrew>();
		StartCoroutine(DoFillCrew(crew));
	}

	IEnumerator DoFillCrew(RocketPieceCrew crew)
	{
		for (int i=0; i < 3; ++i)
		{
			yield return new WaitForSeconds(1f);
			crew.AddCrew();
		}
	}
}
