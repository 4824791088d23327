/*
 * Each frame, casts a ray from the first tracked lander along the wall's back direction, up to 15
 * units, against the wall's own layer. The wall's renderer is shown only while that ray hits. Each
 * hit passes the hit UV and a distance-based strength to the material's _LanderPosition.
 */
using System.Collections;
using UnityEngine;

public class InGameWall : MonoBehaviour
{
	private Renderer Visual;
	private LayerMask WallMask;

	private void Start()
	{
		Visual = GetComponentInChildren<Renderer>();
		// This mask holds only the wall's own layer.
		WallMask = LayerMask.GetMask(LayerMask.LayerToName(gameObject.layer));

		StartCoroutine(DoHandleRenderer());
	}

	private IEnumerator DoHandleRenderer()
	{
		yield return null;
		// Waits one frame before taking the first tracked Lander.
		Lander bear = TypedObjectTracking<Lander>.Instances[0];
		Vector3 wallForward = transform.forward;
		Material mat = Visual.material;
		bool lastHit = false;
		Visual.gameObject.SetActive(lastHit);

		while (true)
		{
			yield return null;

			RaycastHit info;
			bool hit = Physics.Raycast(bear.transform.position, -wallForward, out info, 15f, WallMask);

			if (hit)
			{
				// The Z value is (1 - distance * 0.05) * 15. That gives 15 at 0 units, 7.5 at 10
				// units and 3.75 at 15 units.
				mat.SetVector("_LanderPosition", new Vector4(info.textureCoord.x, info.textureCoord.y, (1f - (info.distance*0.05f)) * 15f, 0));
			}

			// The renderer is toggled only when the hit state changes.
			if (hit != lastHit)
			{
				Visual.gameObject.SetActive(hit);
				lastHit = hit;
			}
		}
	}
}
