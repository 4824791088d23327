/*
 * Collects every FlightAvoidanceTrigger under this object on enable and averages their avoid
 * vectors into one steering offset. Meanwhile it spins at 30 degrees per second around its local Z
 * axis, carrying the child triggers around.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class FlightAvoidance : MonoBehaviour
{
	[System.NonSerialized] public List<FlightAvoidanceTrigger> triggers;

	public void OnEnable()
	{
		triggers = new List<FlightAvoidanceTrigger>(GetComponentsInChildren<FlightAvoidanceTrigger>());
	}

	public void Update()
	{
		transform.rotation = transform.rotation * Quaternion.Euler(0,0, 30f * Time.deltaTime);
	}

	public Vector3 GetAvoidanceVector()
	{
		// An empty trigger list returns zero instead of dividing by zero.
		if (triggers.Count <= 0) return Vector3.zero;
		Vector3 averageAvoid = Vector3.zero;

		foreach (FlightAvoidanceTrigger trigger in triggers)
		{
			averageAvoid += trigger.avoid;
		}

		averageAvoid /= triggers.Count;

		return averageAvoid;
	}
}
