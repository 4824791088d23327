// Trouble, bandit magnets, missile launchers and missiles, mine droppers and mines, drills and lasers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TroubleTests : BanditWorld
{
    /// <summary>
    /// Play sets this field, and the tests read TroubleLevel from it.
    /// </summary>
    TroubleManager Trouble;

    void Play(params GameObject[] prefabs)
    {
        BuildBanditScene(prefabs);
        Trouble = new GameObject("TroubleManager", typeof(TroubleManager)).GetComponent<TroubleManager>();
        // Game is entered only after the state has reached FirstTimeStartup.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        GameStateManager.Instance.ChangeGameState(GameState.Game);
    }

    [Fact]
    public void GameRollsTroubleIntoTheWeightedBanditWithItsDangerArrowAndLeavingClearsIt()
    {
        // With missile and mine weights at zero, the magnet is the only bandit trouble can roll.
        GameSettings.Instance.TroubleChanceWeightBanditMissiles = GameSettings.Instance.TroubleChanceWeightBanditMines = 0f;
        Play(MagnetPrefab());
        EngineHost.RunUntil(() => TypedObjectTracking<BanditMagnet>.Instances.Count > 0);
        var magnet = TypedObjectTracking<BanditMagnet>.Instances[0];
        // The first bandit arrives after TroubleStartDelay, raises TroubleLevel to 1, and has a
        // notification arrow tracking it.
        Assert.True(Time.time > GameSettings.Instance.TroubleStartDelay);
        Assert.Equal(1, Trouble.TroubleLevel);
        Assert.Contains(TypedObjectTracking<NotificationArrow>.Instances, a => a.Tracking == magnet.transform);
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        // Fifty-five steps after Finish, the magnet is gone and TroubleLevel is back to 0.
        EngineHost.Step(55);
        Assert.True(magnet == null);
        Assert.Equal(0, Trouble.TroubleLevel);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void MagnetThatSeesTheLanderPullsItStealsEveryEighthSecondWithinItsLimitAndAWreckingHitPaysBack()
    {
        Play(MagnetPrefab());
        GameStatusManager.Instance.money = 30;
        TroubleManager.ConsoleSpawnBanditMagnet();
        EngineHost.Step();
        var magnet = TypedObjectTracking<BanditMagnet>.Instances[0];
        // Money starts at 30, and the lander is placed 8 units from the magnet.
        lander.transform.position = magnet.transform.position + new Vector3(0f, 0f, 8f);
        var steals = new List<float>();
        float closest = 8f;
        EngineHost.RunUntil(() =>
        {
            // A steal is logged whenever money falls below 30 minus the steals so far. For
            // example, money of 29 with nothing logged records the first steal. The loop also
            // tracks the closest approach to show the pull.
            if (GameStatusManager.Instance.money < 30 - steals.Count) steals.Add(Time.time);
            closest = Mathf.Min(closest, (lander.transform.position - magnet.transform.position).magnitude);
            return magnet.departing;
        });
        Assert.True(closest < 6f);
        Assert.Equal(10, magnet.stolenTotal);
        Assert.Equal(10, steals.Count);
        // Ten steals give nine gaps, so (last − first) / 9 is the interval, which must be 0.125 s
        // to two places.
        Assert.Equal(0.125f, (steals[9] - steals[0]) / 9f, 2);

        // The bear starts 4 behind the magnet moving right at 5, with the lander 4 in front.
        // Within 20 steps the hit restores money to 30 and stolenTotal to 0.
        var bear = Object.Instantiate(WreckingBear(), magnet.transform.position + Vector3.back * 4f, Quaternion.identity).GetComponent<BearPassengerWrecking>();
        bear.ConnectedLander = lander;
        bear.GetComponent<Rigidbody>().isKinematic = false;
        bear.GetComponent<Rigidbody>().velocity = Vector3.right * 5f;
        lander.transform.position = magnet.transform.position + Vector3.forward * 4f;
        EngineHost.Step(20);
        Assert.Equal(30, GameStatusManager.Instance.money);
        Assert.Equal(0, magnet.stolenTotal);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void LauncherLandsScansAndFiresABarrageWhoseHitDropsThePassengerAndTakesGameTime()
    {
        Play(LauncherPrefab(), MissilePrefab());
        var dock = Dock(Vector3.zero);
        // The lander is 2 up and 15 out from the dock and carries a passenger, while aborts and
        // the round end are recorded.
        lander.transform.position = new Vector3(0f, 2f, 15f);
        lander.CurrentPassenger = Object.Instantiate(PassengerPrefab()).GetComponent<BearPassenger>();
        int aborts = 0;
        EventManager.Instance.EventOnAbort += (l, from, to) => aborts++;
        float roundEnds = GameStatusManager.Instance.RoundEnds;
        TroubleManager.ConsoleSpawnBanditMissileLauncher();
        var launcher = dock.GetComponentInChildren<BanditMissileLauncher>();
        // The launcher appears 200 above the dock and is at height 0 when the first missile
        // exists.
        Assert.Equal(200f, launcher.transform.position.y, 1);
        EngineHost.RunUntil(() => TypedObjectTracking<BanditMissile>.Instances.Count > 0);
        Assert.Equal(0f, launcher.transform.position.y, 2);
        var missiles = new HashSet<BanditMissile>();
        // Every missile seen in any frame is collected, until at least three have been seen and
        // none remain.
        EngineHost.RunUntil(() => { missiles.UnionWith(TypedObjectTracking<BanditMissile>.Instances); return missiles.Count >= 3 && TypedObjectTracking<BanditMissile>.Instances.Count == 0; });
        Assert.Null(lander.CurrentPassenger);
        Assert.Equal(1, aborts);
        // A single hit must drop the passenger, raise one abort, and cut the round end once by
        // LanderDamageStunLoseGameTime, out of exactly three missiles.
        Assert.Equal(roundEnds - GameSettings.Instance.LanderDamageStunLoseGameTime, GameStatusManager.Instance.RoundEnds);
        Assert.Equal(3, missiles.Count);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void LaunchersAndDroppersLandOnlyAtASiloWithNoBanditDocked()
    {
        Play(LauncherPrefab(), DropperPrefab());
        // With no silo the launcher does not spawn. With one dock, the launcher takes it and the
        // dropper finds no free dock, leaving one child on it.
        TroubleManager.ConsoleSpawnBanditMissileLauncher();
        Assert.Empty(TypedObjectTracking<BanditMissileLauncher>.Instances);
        var dock = Dock(Vector3.zero);
        TroubleManager.ConsoleSpawnBanditMissileLauncher();
        TroubleManager.ConsoleSpawnBanditMineDropper();
        Assert.Single(TypedObjectTracking<BanditMissileLauncher>.Instances);
        Assert.Empty(TypedObjectTracking<BanditMineDropper>.Instances);
        Assert.Equal(1, dock.childCount);
    }

    [Fact]
    public void MineDropperLandsDropsItsShotsAsArmedMinesThatItsRotatorTurnsAndLeavesWhenTheyAreGone()
    {
        Play(DropperPrefab(), MinePrefab());
        var dock = Dock(new Vector3(0f, 0f, 40f));
        TroubleManager.ConsoleSpawnBanditMineDropper();
        var dropper = dock.GetComponentInChildren<BanditMineDropper>();
        var rotator = dropper.rotator;
        // Local position is used because the dropper is a child of the dock at z 40.
        Assert.Equal(200f, dropper.transform.localPosition.y, 1);
        EngineHost.RunUntil(() => TypedObjectTracking<BanditMine>.Instances.Count > 0);
        Assert.Equal(0f, dropper.transform.localPosition.y, 2);
        EngineHost.Step(300);
        var mines = TypedObjectTracking<BanditMine>.Instances;
        // After 300 steps there are BanditMineDropperShots mines. Each rotates at 20 and lies
        // BanditMineWide (±1) from the point BanditMineHeight above the dock, and no two are
        // within 1 unit of each other.
        Assert.Equal(GameSettings.Instance.BanditMineDropperShots, mines.Count);
        Assert.All(mines, m => Assert.Equal(20f, m.GetComponent<AutoMoverRotateY>().RotationSpeed));
        Assert.All(mines, m => Assert.Equal(GameSettings.Instance.BanditMineWide, Vector3.Distance(m.transform.position, dock.position + Vector3.up * GameSettings.Instance.BanditMineHeight), 1));
        Assert.All(mines, m => Assert.Single(mines, o => Vector3.Distance(o.transform.position, m.transform.position) < 1f));
        // Five steps after the last mine is gone, both the dropper and its rotator are destroyed.
        EngineHost.RunUntil(() => TypedObjectTracking<BanditMine>.Instances.Count == 0);
        EngineHost.Step(5);
        Assert.True(rotator == null && dropper == null);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void TriggeredMinePulsesThenExplodesHittingTheLanderAndTheMinesWithinItsRadius()
    {
        Play(MinePrefab());
        BanditMine Mine(float x, float z) => PrefabManager.Instantiate(PrefabNames.BanditMine, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<BanditMine>();
        // The near mine is at z 10, the chained mine 4 to its side, and the far mine 10 beyond the
        // near one. The lander arrives 4 on the near mine's other side, which is 8 from the
        // chained mine.
        var near = Mine(0f, 10f);
        var chained = Mine(4f, 10f);
        var far = Mine(0f, 20f);
        EngineHost.Step(100);
        float roundEnds = GameStatusManager.Instance.RoundEnds, start = Time.time;
        lander.transform.position = new Vector3(-4f, 0f, 10f);
        EngineHost.RunUntil(() => near == null);
        // The near mine blows 1.2 to 1.35 s after the lander arrives and costs game time once.
        Assert.InRange(Time.time - start, 1.2f, 1.35f);
        Assert.Equal(roundEnds - GameSettings.Instance.LanderDamageStunLoseGameTime, GameStatusManager.Instance.RoundEnds);
        // The chained mine survives the first blast and goes off within 70 steps, while the far
        // one stays. The round end still shows only one hit on the lander.
        Assert.True(chained != null);
        EngineHost.Step(70);
        Assert.True(chained == null && far != null);
        Assert.Equal(roundEnds - GameSettings.Instance.LanderDamageStunLoseGameTime, GameStatusManager.Instance.RoundEnds);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void MineAlreadyCountingDownKeepsItsCountdownAndCountsOnceWhenASecondBlastReachesIt()
    {
        // The AnalyticsManager exists before Play so that its session can count the triggered
        // mine.
        new GameObject("AnalyticsManager", typeof(AnalyticsManager));
        Play(MinePrefab());
        var mine = PrefabManager.Instantiate(PrefabNames.BanditMine, new Vector3(0f, 0f, 10f), Quaternion.identity).GetComponent<BanditMine>();
        EngineHost.Step(10);
        float start = Time.time;
        mine.TriggerDetonation();
        EngineHost.Step(30);
        // A second trigger, 30 steps into the countdown, must not restart it: the mine still blows
        // 1.2 to 1.35 s after the first trigger and is counted once.
        mine.TriggerDetonation();
        EngineHost.RunUntil(() => mine == null);
        Assert.InRange(Time.time - start, 1.2f, 1.35f);
        Assert.Equal(1, AnalyticsManager.CurrentSession.TriggeredMine);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void DrillAndLaserHitAFlyingLanderOnceAndLetAnInvincibleOnePass()
    {
        Play(DrillPrefab());
        var drill = PrefabManager.Instantiate(PrefabNames.ProjectileDrill, new Vector3(0f, 0f, 10f), Quaternion.identity);
        var laser = ParticleManager.PlayEffect("MineLaser", new Vector3(0f, 0f, -10f), Quaternion.identity);
        float roundEnds = GameStatusManager.Instance.RoundEnds;
        // The lander overlaps the hazard for 3 steps and then waits 110 steps at the origin.
        void FlyThrough(GameObject hazard)
        {
            lander.transform.position = hazard.transform.position;
            EngineHost.Step(3);
            lander.transform.position = Vector3.zero;
            EngineHost.Step(110);
        }
        // While frenzy is on, neither hazard is destroyed and the round end stays the same.
        EventManager.Instance.EventLanderFrenzyStart(lander);
        FlyThrough(drill);
        FlyThrough(laser.gameObject);
        Assert.True(drill != null && laser != null);
        Assert.Equal(roundEnds, GameStatusManager.Instance.RoundEnds);
        EventManager.Instance.EventLanderFrenzyEnd(lander);
        FlyThrough(drill);
        FlyThrough(laser.gameObject);
        // After frenzy ends, each hazard is destroyed by its hit, and the round end is cut twice.
        Assert.True(drill == null && laser == null);
        Assert.Equal(roundEnds - 2 * GameSettings.Instance.LanderDamageStunLoseGameTime, GameStatusManager.Instance.RoundEnds);
        Assert.Empty(Exceptions);
    }
}
