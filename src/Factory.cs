/*
 * Spawns rocket pieces at tfmSpawn once a second while the spot is clear, using one unit of supply
 * per spawned stack. It can also refill the supply on a timer. A supplyMax of -1 means unlimited
 * supply and blanks the count text. Subclasses override OnSpawned to act on each new piece, and
 * FactoryShipment calls RefillSupplies too.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[SelectionBase]
public class Factory : MonoBehaviour
{
	public GameObject[] pfbPieces;

	public Transform tfmSpawn;

	public Transform tfmShipmentDelivery;

	public TextMeshPro supplyCountText;

	public int supplyMax;

	public int supply;

	public int stackSize;

	public float supplyRefreshTime;

	public void OnEnable()
	{
		StartCoroutine("DoProduction");

		UpdateSupplyText();

		// if the factory will replenish itself
		if (supplyRefreshTime > 0)
		{
			StartCoroutine(DoRefreshSupply());
		}
	}

	public IEnumerator DoRefreshSupply()
	{
		while (true) {
			// The check comes before the wait, so a factory below max refills as soon as it is
			// enabled, then once per period.
			if (supply < supplyMax)
			{
				RefillSupplies();
			}

			yield return new WaitForSeconds(supplyRefreshTime);
		}
	}

	public void RefillSupplies()
	{
		supply = supplyMax;
		UpdateSupplyText();

		GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "SUPPLIES", Color.white, 0.8f)
			.Lift(2.5f, 1.35f)
			.Timer(1.5f);
	}

	public IEnumerator DoProduction()
	{
		// A random 0 to 1 s start delay, so factories enabled together don't spawn on the same
		// frame.
		yield return new WaitForSeconds(Random.Range(0f, 1f));

		while (true)
		{
			// check if the spawn area is occupied by a piece already
			var hits = Physics.OverlapSphere(tfmSpawn.transform.position, 0.5f);
			bool occupied = false;
			foreach (var hit in hits) {
				var piece = hit.gameObject.GetComponent<RocketPiece>();
				if (piece != null){
					occupied = true;
					break;
				}
			}

			if (supply > 0 || IsInfiniteSupply())
			{
				if (occupied == false)
				{
					// A stackSize of zero or less still spawns one piece.
					int stackCount = Mathf.Max(stackSize, 1);

					float yHeight = 0f;

					for (int i=0; i < stackCount; ++i)
					{
						var templatePfb = pfbPieces[Random.Range(0, pfbPieces.Length)];

						// spawn on the production line
						var go = Instantiate(templatePfb);

						var p = tfmSpawn.position;
						p += Vector3.up * yHeight;

						go.transform.position = p;
						go.transform.rotation = tfmSpawn.rotation;

						// The next piece sits higher by this piece's radius plus 1.25. With a
						// radius of 0.5, the second piece goes 1.75 above the spawn point.
						yHeight += (go.EstimateRadius() + 1.25f);

						OnSpawned(go);
					}

					// One unit per stack, whatever its height. With unlimited supply this goes
					// negative, but IsInfiniteSupply keeps production going and the text stays
					// blank.
					supply--;

					UpdateSupplyText();
				}
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public virtual void OnSpawned(GameObject obj) {
	}

	bool IsInfiniteSupply()
	{
		// Only exactly -1 counts as unlimited.
		return supplyMax == -1;
	}

	void UpdateSupplyText()
	{
		if (supplyCountText == null)
			return;
		
		supplyCountText.text = IsInfiniteSupply() ? string.Empty : supply.ToString();
	}
}
