/*
 * Applies scenario tweaks by changing shared GameSettings values in place; the multiplied values
 * compound if a scenario is applied twice.
 */
using UnityEngine;

[SelectionBase]
public class ScenarioManager : MonoBehaviour
{
    public void ApplyScenarioMagnets()
    {
        // Only magnets remain: the other bandit weights are zeroed and magnets scaled by 25, then
        // TroubleManager.Restart rebuilds its weights from these settings.
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceCap = 1.0f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceIncrease = 0.1f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMagnets *= 25.0f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMissiles *= 0.0f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMines *= 0.0f;
        SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.Restart();
    }
    public void ApplyScenarioSuperThrusters()
    {
        // Thrust is multiplied by six, the carry-mass penalty halved and torque doubled.
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustForce *= 6.0f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustCarryPenaltyMassFactor *= 0.5f;
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderTorqueForce *= 2.0f;
    }
}
