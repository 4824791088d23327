/*
 * Collects the parent golden car when a collider on the Lander layer enters this trigger, but only
 * while the game state is Game or GameHard; repeat entries are absorbed by OnCollect's own
 * collected flag.
 */
using UnityEngine;

[SelectionBase]
public class CivilianVehicleGoldTrigger : MonoBehaviour
{
    //============================================================================
    // METHODS 
    //============================================================================
    
    public void OnTriggerEnter(Collider collider)
    {
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
            SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
        {
            return;
        }

        var mask = LayerMask.GetMask("Lander");
        if (collider.gameObject.IsInLayerMask(mask))
        {
            GetComponentInParent<CivilianVehicleGold>().OnCollect();
        }
    }
}
