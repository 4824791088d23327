/*
 * Holds public delegate fields that other components subscribe to and invoke directly; it contains
 * no logic of its own. A field with no subscribers is null, so invoking it throws. Assigning a
 * field with = instead of += replaces every existing subscriber.
 */
using UnityEngine;

public class EventManager : SingletonMonoBehaviourOnDemand<EventManager>
{
    public delegate void PlayConnectedEvent(Player player);
    public PlayConnectedEvent EventPlayerConnected;

    public delegate void GameStateChangeEvent(GameState oldState, GameState newState);
    public GameStateChangeEvent EventGameStateChanged;

    /// <summary>
    /// One signature is shared by the dropoff, pickup and abort fields; DropoffManager reads the
    /// third argument as the destination zone.
    /// </summary>
    public delegate void DropoffEvent(Lander lander, DropoffZone pickupZone, DropoffZone deliverZone);
    public DropoffEvent EventOnDropoff;
    public DropoffEvent EventOnPickup;
    public DropoffEvent EventOnAbort;

    /// <summary>
    /// The current value comes first here, while EventScore takes the old score first.
    /// </summary>
    public delegate void MoneyChangedEvent(int currMoney, int oldMoney);
    public MoneyChangedEvent EventMoneyChanged;

    public delegate void TimeChangedEvent(float secsLeft, float deltaSecs);
    public TimeChangedEvent EventTimeExtended;

    public delegate void LanderEvent(Lander lander);

    public LanderEvent EventLanderTakeOff;

    public LanderEvent EventLanderTakeOffRespawnPlatform;

    public LanderEvent EventLanderRespawn;

    public LanderEvent EventLanderRoundEnd;

    public LanderEvent EventLanderFrenzyStart;

    public LanderEvent EventLanderFrenzyEnd;

    public delegate void GoldenBirdCollectedEvent(Lander lander, GoldBirdCollectable bird);
    public GoldenBirdCollectedEvent EventLanderGoldenBirdCollected;
    public LanderEvent EventLanderGoldenBirdStart;
    public LanderEvent EventLanderGoldenBirdEnd;
    public LanderEvent EventLanderGoldenBirdFailed;

    public delegate void LanderBindToControllerEvent(Lander lander, PlayerControllerLander input);
    public LanderBindToControllerEvent EventLanderBindToController;

    public delegate void EventScore(int oldScore, int newScore);
    public EventScore EventOnNewHighScore;

    public delegate void HeightChangeEvent();
    public HeightChangeEvent EventHeightChange;




}
