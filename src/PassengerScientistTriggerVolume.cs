/*
 * Forwards every trigger enter on this collider to the BearPassengerScientist parent that was
 * found on enable.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PassengerScientistTriggerVolume : MonoBehaviour
{

	//================================================================================

	#region INITIAL

	private BearPassengerScientist Parent;

	void OnEnable ()
	{
		Parent = GetComponentInParent<BearPassengerScientist>();
	}

	#endregion INITIAL

	//================================================================================

	void OnTriggerEnter(Collider other)
	{
		Parent.OnTriggerVolumeEntered(other);
	}

}
