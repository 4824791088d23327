// Cheat codes entered on the gamepad while the lander is paused.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static GameCheatInput;

public class CheatTests : LanderWorld
{
    CheatcodeManager cheats;
    PauseMenu menu;
    static Rewired.Player Pad => Rewired.ReInput.players.GetPlayer("Lander1");
    static GameSettings Settings => GameSettings.Instance;

    void BuildCheatScene(GameObject friendBot = null)
    {
        BuildScene();
        menu = BuildPauseMenu();
        lander.PauseMessage = new GameObject("PauseMessage");
        Object.Instantiate(Build(() =>
        {
            var go = new GameObject("PfbPlayerControllerLanderGamepad", typeof(PlayerControllerInputGamepad), typeof(PlayerControllerLander));
            Child(Child(go, "Helper"), "HoldPoint");
            var c = go.GetComponent<PlayerControllerLander>();
            c.TriggerBone = Child(go, "TriggerBone").transform;
            c.meshObj = Child(go, "Mesh");
            return go;
        }));
        cheats = Object.Instantiate(Build(() =>
        {
            var go = new GameObject("CheatcodeManager", typeof(CheatcodeManager));
            var m = go.GetComponent<CheatcodeManager>();
            m.PS_RainingBears = Child(go, "RainingBears");
            m.PfbFriendBot = friendBot;
            return go;
        })).GetComponent<CheatcodeManager>();
        StartRound();
        EngineHost.Step(3);
        Pause(true);
    }

    // Escape opens the game's pause menu, which pauses the lander (cheats are read only then) and shows
    // its pause message over it; closing the menu unpauses the lander and hides the message.
    void Pause(bool paused)
    {
        if (paused) Input.StandInPress(KeyCode.Escape);
        else menu.Close();
        EngineHost.Step(2);
        Assert.Equal((paused, paused), (lander.IsPaused, lander.PauseMessage.activeSelf));
        if (paused) Assert.Equal(lander.transform.position + Vector3.up * 4.5f, lander.PauseMessage.transform.position);
    }

    static void Enter(params GameCheatInput[] code)
    {
        foreach (var input in code)
        {
            for (int down = 1; down >= 0; down--)
            {
                if (input == Up || input == Down) Pad.SetAxis("Tilt Vertical", input == Up ? down : -down);
                if (input == Left || input == Right) Pad.SetAxis("Tilt Horizontal", input == Right ? down : -down);
                if (input == Grip) Pad.SetButton("Debug_Reset", down == 1);
                if (input == Trigger) Pad.SetAxis("Thruster", down);
                EngineHost.Step(2);
            }
        }
    }

    static string[] Popups() => Object.FindObjectsOfType<GamePopupMessage>().Select(p => p.GetComponentInChildren<TextMeshPro>().text).ToArray();

    [Fact] // SPEED_UP entered while paused shows its popup and runs the game at double speed; entered again it turns off.
    public void SpeedUpActivatesWithPopupAndTogglesOff()
    {
        BuildCheatScene();
        Enter(Up, Up, Right, Right);
        Assert.Contains("Speed up!", Popups());
        Pause(false);
        Assert.Equal(2f, Time.timeScale);
        Pause(true);
        Enter(Up, Up, Right, Right);
        Assert.Contains("Cheat disabled", Popups());
        Pause(false);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact] // SPEED_DOWN slows the game, BOUNCY_LANDER and HEAVY_LANDER change the lander's settings; Finish turns them all off.
    public void CheatsChangeTheGameUntilFinish()
    {
        BuildCheatScene();
        float bounce = Settings.LanderHitSurfaceBounceForce, thrust = Settings.LanderThrustForce;
        Enter(Down, Down, Left, Left);
        Enter(Left, Left, Left, Left, Left);
        Enter(Grip, Grip, Trigger, Grip, Grip);
        Pause(false);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(50f, Settings.LanderHitSurfaceBounceForce);
        Assert.Equal(thrust * 0.75f, Settings.LanderThrustForce);
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        EngineHost.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal((bounce, thrust), (Settings.LanderHitSurfaceBounceForce, Settings.LanderThrustForce));
        Assert.Empty(cheats.ActiveCodes);
    }

    [Fact] // Inputs while the lander is not paused are not read.
    public void CodesNeedThePause()
    {
        BuildCheatScene();
        Pause(false);
        Enter(Left, Left, Left, Left, Left);
        Assert.Empty(cheats.ActiveCodes);
        Assert.NotEqual(50f, Settings.LanderHitSurfaceBounceForce);
    }

    [Fact] // MORE_CARS lifts the car limit and spawns cars up to it.
    public void MoreCarsSpawnsCarsUpToItsLimit()
    {
        Settings.TrafficPreSpawn = false;
        BuildCheatScene();
        var spawner = new GameObject("Spawner", typeof(TrafficNodeSpawner)).GetComponent<TrafficNodeSpawner>();
        spawner.connected.Add(new GameObject("Next", typeof(TrafficNode)).GetComponent<TrafficNode>());
        spawner.connected[0].transform.position = new Vector3(0, 0, 500);
        spawner.pfbVehicles = new[] { Prefab("Sedan", typeof(Rigidbody), typeof(CivilianVehicle)) };
        Enter(Left, Right, Trigger, Trigger, Grip, Grip);
        Pause(false);
        Assert.Equal(100, Settings.TrafficCarLimit);
        EngineHost.Step(520);
        Assert.Equal(100, TypedObjectTracking<CivilianVehicle>.Instances.Count);
    }

    [Fact] // FRIEND_BOT brings a drone to the lander; entered again it goes.
    public void FriendBotSpawnsTheDrone()
    {
        BuildCheatScene(Prefab("PfbFriendBot", typeof(Rigidbody), typeof(DroneFriend)));
        Enter(Up, Up, Grip, Grip, Up, Up);
        Assert.Single(TypedObjectTracking<DroneFriend>.Instances);
        Enter(Up, Up, Grip, Grip, Up, Up);
        Pause(false);
        EngineHost.Step(10);
        Assert.Empty(TypedObjectTracking<DroneFriend>.Instances);
    }

    [Fact] // With cheat codes off the manager removes itself.
    public void ManagerRemovesItselfWithCheatsOff()
    {
        Settings.GameOptionEnableCheatCodes = false;
        BuildCheatScene();
        Assert.True(cheats == null);
    }
}
