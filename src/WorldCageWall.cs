/*
 * On any collision, plays a "CageHit" effect at the first contact point facing along the wall's
 * forward axis, and pushes any rigidbody that has one along that axis.
 */
using UnityEngine;

public class WorldCageWall : MonoBehaviour 
{
	public void OnEnable() {
	}
	public void OnDisable() {

	}
	public void OnCollisionEnter(Collision collision) {
		ContactPoint contact = collision.contacts[0];
        Vector3 pos = contact.point;
        Vector3 normal = contact.normal;

		var particle = ParticleManager.PlayEffect("CageHit", pos);
		particle.transform.LookAt(pos+transform.forward, Vector3.up);

		GameObject otherbear = collision.gameObject;
		Rigidbody rb = otherbear.GetComponent<Rigidbody>();
		if( rb != null ) {
			Vector3 normalDirection = transform.forward;
			Vector3 force = normalDirection*1000;
			// Acceleration mode ignores mass, so every body gets the same push.
			rb.AddForce(force, ForceMode.Acceleration);
		}
	}

}
