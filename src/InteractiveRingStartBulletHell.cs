/*
 * Starts the BulletHell state when a Lander passes through while the ring is enabled. On entering
 * Title or FirstTimeStartup, it uses PlayerPrefs keys to choose whether the ring is hidden, locked
 * with a how-to-unlock hint, or unlocked. Here only CheckUnlock changes Enabled, and so it decides
 * whether entry reaches OnStartGame.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class InteractiveRingStartBulletHell : InteractiveRing
{
    protected override void OnEnable()
    {
        base.OnEnable();
        EventLanderEntered += OnStartGame;
    }

    protected override void OnDisable()
    {
        EventLanderEntered -= OnStartGame;
        base.OnDisable();
    }

    public override void OnGameStateChange(GameState oldState, GameState newState){
        base.OnGameStateChange(oldState, newState);
        if (newState == GameState.Title || newState == GameState.FirstTimeStartup){
            CheckUnlock();
        }
    }

    private void CheckUnlock(){
        var UnLocked =  transform.Find("Label").gameObject;
        var Locked =    transform.Find("LabelNotUnlocked").gameObject;
        var RingEnabled = ScaleNode.transform.Find("RingMeshEnabled").gameObject;
        var RingDisabled = ScaleNode.transform.Find("RingMeshDisabled").gameObject;
        
        var lockedLabel =  HowToUnlockInstructionsLabel.GetComponent<TMP_Text>();
        // The hint text takes the money threshold from GameSettings as its format argument.
        lockedLabel.SetText( string.Format(LOC.Get("TAXI/HOWTOUNLOCK_BULLETHECK"), SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameMoneyRequiredToUnlockBulletHell));

        // Only the presence of each key is tested, not its stored value. Without HardModeUnlocked,
        // every ring part is hidden and neither entry nor the hint does anything.
        bool HasPlayed = PlayerPrefs.HasKey("HardModeUnlocked");
        if(!HasPlayed){
            UnLocked.SetActive(false);
            Locked.SetActive(false);
            RingEnabled.SetActive(false);
            RingDisabled.SetActive(false);
            Enabled = false;
            ShowHowToUnlock = false;
            return;
        }


        // With BulletHellUnlocked present, the enabled mesh and label show and entry starts the
        // mode. Otherwise the locked visuals show and entry pops up the hint.
        bool Unlocked = PlayerPrefs.HasKey("BulletHellUnlocked");
        if(Unlocked) {
            UnLocked.SetActive(true);
            Locked.SetActive(false);
            RingEnabled.SetActive(true);
            RingDisabled.SetActive(false);
            Enabled = true;
            ShowHowToUnlock = false;
        } else {
            UnLocked.SetActive(false);
            Locked.SetActive(true);
            RingEnabled.SetActive(false);
            RingDisabled.SetActive(true);
            Enabled = false;
            ShowHowToUnlock = true;
        }
    }

    void Update(){
        // Pressing 3 switches to BulletHell directly, regardless of Enabled or the unlock keys.
        if (Input.GetKeyDown(KeyCode.Alpha3)){
            SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.BulletHell);
        }
    }

    public void OnStartGame(Lander lander, InteractiveRing ring)
    {
        AudioManager.PlayEvent("game_start", ring.transform.position);

        DOVirtual.DelayedCall(0.30f, () =>
        {
            AudioManager.PlayEvent("play_ring_lets_go", transform.position); //emanated by ring
        });


        SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.BulletHell);
    }
}
