/*
 * Registers each enabled instance with TypedObjectTracking and unregisters it on disable.
 */
using UnityEngine;

public class GameStatusDisplay : MonoBehaviour
{
	// Use this for initialization
	public void OnEnable()
	{
		TypedObjectTracking<GameStatusDisplay>.OnEnable(this);
	}


	public void OnDisable()
	{
		TypedObjectTracking<GameStatusDisplay>.OnDisable(this);
	}
}
