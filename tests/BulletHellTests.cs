// Bullet hell (BulletHellManager, BanditBulletHellBoss) and hard mode (GameHard in LevelManager2 and TroubleManager).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BulletHellTests : BanditWorld
{
    LeaderboardManager Board;
    Transform TaxiStop;
    TroubleManager Trouble;

    /// <summary>
    /// Builds the bandit scene, then configures the BulletHellManager and LevelManager2 prefabs and
    /// places clones of them, so the clones carry TaxiStopJoint and both random groups. It waits
    /// for FirstTimeStartup and sets money to 50 before switching to the requested state, which
    /// lets a test see whether that state resets the money.
    /// </summary>
    void Enter(GameState state, params GameObject[] prefabs)
    {
        BuildBanditScene(prefabs);
        Sky();
        Board = new GameObject("Leaderboard", typeof(LeaderboardManager)).GetComponent<LeaderboardManager>();
        TaxiStop = new GameObject("TaxiStop").transform;
        var manager = Prefab("BulletHellManager", typeof(BulletHellManager)).GetComponent<BulletHellManager>();
        manager.TaxiStopJoint = TaxiStop;
        Object.Instantiate(manager);
        var level = Prefab("LevelManager2", typeof(LevelManager2)).GetComponent<LevelManager2>();
        level.randomGroupLeftObj = Tree("Left", "Default", p => Node("Platform", Node("Group", p)), typeof(RandomGroup));
        level.randomGroupRightObj = Tree("Right", "Default", p => Node("Platform", Node("Group", p)), typeof(RandomGroup));
        Object.Instantiate(level);
        Trouble = new GameObject("TroubleManager", typeof(TroubleManager)).GetComponent<TroubleManager>();
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        GameStatusManager.Instance.money = 50;
        GameStateManager.Instance.ChangeGameState(state);
    }

    [Fact]
    public void BulletHellSpawnsTheBossWithNoMoneyOnTheBulletHellBoardUnderTheNightSkyAndAnyChangeRemovesIt()
    {
        Enter(GameState.BulletHell, BossPrefab());
        // Single also asserts that exactly one boss exists.
        var boss = TypedObjectTracking<BanditBulletHellBoss>.Instances.Single();
        Assert.Equal(new Vector3(19.05f, 26.32f, 71.54f), boss.transform.position);
        Assert.Equal(0, GameStatusManager.Instance.money);
        // The board name is a mode prefix joined to the settings hash: bullethell_, normal_ and
        // challenge_ in these tests.
        Assert.Equal("bullethell_" + GameSettings.Instance.SettingsHash, Board.LeaderBoardApiName);
        // The Night skybox and the hidden taxi stop are checked only after 60 frames.
        EngineHost.Step(60);
        Assert.Equal("Night", RenderSettings.skybox.name);
        Assert.False(TaxiStop.gameObject.activeSelf);
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        // One frame after leaving for Title the boss is gone (Unity's == null for destroyed
        // objects), the taxi stop is active again and RoundEnds equals the current time to one
        // decimal place.
        EngineHost.Step();
        Assert.True(boss == null);
        Assert.True(TaxiStop.gameObject.activeSelf);
        Assert.Equal(Time.time, GameStatusManager.Instance.RoundEnds, 1);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void BossWavesRunThePatternsAndItsAngerRisesAfterWaves3_6_9And12()
    {
        // An AnalyticsManager is needed because the wave numbers are read from its session
        // snapshots.
        new GameObject("AnalyticsManager", typeof(AnalyticsManager));
        Enter(GameState.BulletHell, BossPrefab(), MinePrefab(), MinePrefab("BanditMineBlack"), MissilePrefab(), DrillPrefab(), HoneyPrefab());
        EventManager.Instance.EventLanderFrenzyStart(lander);
        var boss = TypedObjectTracking<BanditBulletHellBoss>.Instances.Single();
        var anger = boss.transform.Find("ScoreBillboard/ScoreBillboardMobile/TextAnger").GetComponent<TMPro.TMP_Text>();
        var angers = new List<string>();
        bool minesBeforeAnger = false;
        // Each frame notes whether any mine exists while at most the first anger text has been
        // seen, and appends the anger text whenever it changes; the loop stops after five distinct
        // texts or at 400 seconds.
        EngineHost.RunUntil(() =>
        {
            minesBeforeAnger |= angers.Count <= 1 && TypedObjectTracking<BanditMine>.Instances.Count > 0;
            if (angers.LastOrDefault() != anger.text) angers.Add(anger.text);
            return angers.Count > 4 || Time.time > 400;
        });
        var waves = AnalyticsManager.CurrentSession.Snapshots.Select(s => s.BulletHellWaveNumber).ToList();
        Assert.True(minesBeforeAnger);
        // The anger steps go 20, 40, 80 and 100 percent, with no 60 between them.
        Assert.Equal(new[] { "", "ANGER: 20%", "ANGER: 40%", "ANGER: 80%", "ANGER: 100%" }, angers);
        Assert.Equal(0, waves[0]);
        // Snapshot 0 must be wave 0, and each later snapshot must be past wave 3 × tier and above
        // the one before; e.g. tier 2 needs wave 7 or more.
        for (int tier = 1; tier <= 4; tier++) Assert.True(waves[tier] > 3 * tier && waves[tier] > waves[tier - 1]);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void GameHardNamesTheChallengeBoardUsesTheSummerSkyAndTheTroubleBoost()
    {
        // With the chance increase at zero, 2000 frames of normal Game must leave TroubleLevel at
        // 0; in GameHard it must still rise, between TroubleStartDelay and 40 seconds after
        // entering.
        GameSettings.Instance.TroubleChanceIncrease = 0f;
        Enter(GameState.Game, MagnetPrefab());
        Assert.Equal("normal_" + GameSettings.Instance.SettingsHash, Board.LeaderBoardApiName);
        EngineHost.Step(2000);
        Assert.Equal(0, Trouble.TroubleLevel);
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        // Goes through Title into GameHard; start records the entry time for the trouble timing
        // below.
        GameStateManager.Instance.ChangeGameState(GameState.GameHard);
        float start = Time.time;
        Assert.Equal("challenge_" + GameSettings.Instance.SettingsHash, Board.LeaderBoardApiName);
        Assert.Equal("Summer", RenderSettings.skybox.name);
        EngineHost.RunUntil(() => Trouble.TroubleLevel > 0, 2000);
        Assert.InRange(Time.time - start, GameSettings.Instance.TroubleStartDelay, 40f);
        Assert.Empty(Exceptions);
    }
}
