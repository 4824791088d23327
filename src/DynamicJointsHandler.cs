using UnityEngine;

/// <summary>
/// Lists the jointed bodies of a controller model, root first and tip last. PlayerControllerLander
/// lays them out in a line, shifts them with the controller and pushes the tip on trigger.
/// </summary>
public class DynamicJointsHandler : MonoBehaviour
{
    public GameObject[] DynamicJoints = new GameObject[0];
}
