/*
 * Multiplies two independent time-scale requests, one for the lander and one for menus, into
 * Time.timeScale every frame. For example, lander 0.5 and menu 0 pause the game, and both at 1
 * give normal speed.
 */
using UnityEngine;

public class PauseTimeScaleManager : SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>
{
    [System.NonSerialized]
    public float LanderTargetTimeScale;

    [System.NonSerialized]
    public float MenuTargetTimeScale;

    public void Awake()
    {
        LanderTargetTimeScale = 1.0f;
        MenuTargetTimeScale = 1.0f;
    }

    public void Update()
    {
        float clampedDT = 1.0f;
        Time.timeScale = LanderTargetTimeScale * MenuTargetTimeScale * clampedDT;
    }
}
