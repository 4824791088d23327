/*
 * Deactivates this object at Start when the DisableEverythingExceptShipAndTower setting is on.
 */
using UnityEngine;

public class TrailerDisable : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        if(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableEverythingExceptShipAndTower)
        {
            this.gameObject.SetActive(false);         
        }
    }
}
