// The results (GameOverPanel) and the HUD (PlayerGui, LanderPopupScoreUI, BlimpTimer).
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class ResultsTests : RoundScene
{
    /// <summary>
    /// Handed to the panel as PfbRadialCheck; of its renderers only the ring is given a material
    /// through Painted.
    /// </summary>
    static GameObject RadialCheckPrefab() => EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject("PfbRadialCheck");
        var r = go.AddComponent<RadialCheck>();
        r.VisualNode = Part(go, "Visual").transform;
        r.RendererRing = Painted(Part<MeshRenderer>(go, "Visual/Ring"));
        r.RendererRingOuter = Part<MeshRenderer>(go, "Visual/Outer");
        r.StarbearSpriteWink = Part<SpriteRenderer>(go, "Visual/Wink");
        r.StarbearSpriteThumbsUp = Part<SpriteRenderer>(go, "Visual/ThumbsUp");
        r.Pfx = Part<ParticleSystem>(go, "Pfx");
        return go;
    });

    static GameOverPanel Panel()
    {
        // Built inactive so every reference is assigned before the panel's components wake on
        // SetActive(true); UseLocalHighscore is set so the finish test can check the table that
        // LocalTable reads back.
        var go = Inactive("PfbGameOverPanel");
        var p = go.AddComponent<GameOverPanel>();
        p.scaleNode = Part(go, "ScaleNode").transform;
        p.LabelCoins = Part<TextMeshPro>(go, "ScaleNode/Coins");
        p.LabelHighestCoins = Part<TextMeshPro>(go, "ScaleNode/Highest");
        p.HardModeUnlockedText = Part(go, "ScaleNode/HardModeUnlocked").transform;
        p.BulletHellUnlockedText = Part(go, "ScaleNode/BulletHellUnlocked").transform;
        p.HighScoreText = Part(go, "ScaleNode/HighScore").transform;
        p.HoverRings = Part<ParticleSystem>(go, "HoverRings");
        p.Confetti = Part(go, "Confetti");
        p.UseLocalHighscore = true;
        p.PfbRadialCheck = RadialCheckPrefab();
        go.SetActive(true);
        return p;
    }

    static PlayerGui Gui()
    {
        // Same inactive-then-activate pattern; the three rank labels Rank0 to Rank2 are cast to
        // TMP_Text to fill textHighScores.
        var go = Inactive("PlayerGui");
        var g = go.AddComponent<PlayerGui>();
        g.Logo = Part<RectTransform>(go, "Logo");
        g.spriteZenrirenTextLogo = Part<RectTransform>(go, "Logo/Text");
        g.spriteZenrirenIcon = Part<RectTransform>(go, "Logo/Icon");
        g.tfmRoundInfo = Part<RectTransform>(go, "Round");
        g.textMeshScore = Part<TextMeshProUGUI>(go, "Round/Score");
        g.textMeshTimer = Part<TextMeshProUGUI>(go, "Round/Timer");
        g.textHighScores = Enumerable.Range(0, 3).Select(i => (TMP_Text)Part<TextMeshProUGUI>(go, "Rank" + i)).ToArray();
        go.SetActive(true);
        return g;
    }

    static BlimpTimer Blimp()
    {
        var go = Inactive("Blimp");
        // A kinematic body is not moved by gravity or collisions, so the blimp's position comes
        // only from its own code, which the bob test measures.
        go.AddComponent<Rigidbody>().isKinematic = true;
        var b = go.AddComponent<BlimpTimer>();
        b.Timer = Part<TextMeshPro>(go, "Timer");
        b.Score = Part<TextMeshPro>(go, "Score");
        go.SetActive(true);
        return b;
    }

    static LanderPopupScoreUI Popup()
    {
        var go = Inactive("LanderPopupScore");
        var p = go.AddComponent<LanderPopupScoreUI>();
        p.tfmMotion = Part(go, "Motion").transform;
        p.TextTime = Part<TextMeshProUGUI>(go, "Motion/Time");
        p.TextScore = Part<TextMeshProUGUI>(go, "Motion/Score");
        // TransformTime and TransformScore point at the two text objects' own transforms.
        p.TransformTime = p.TextTime.transform;
        p.TransformScore = p.TextScore.transform;
        go.SetActive(true);
        return p;
    }

    /// <summary>
    /// Reads the three local ranks in order; a key that was never set reads as 0.
    /// </summary>
    static int[] LocalTable() => Enumerable.Range(0, 3).Select(i => PlayerPrefs.GetInt("local_highscore_Game_" + i)).ToArray();

    [Fact]
    public void FinishCountsUpSavesHighScoreAndHardModeAndTheRadialCheckAndFlyingReturnToTitle()
    {
        PlayerPrefs.SetInt("HighScore", 100);
        // Seeds a best score of 100 and a table of 500, 200, 100; scoring 300 should insert at
        // rank 1, push 200 down and drop 100, giving 500, 300, 200.
        for (int i = 0; i < 3; i++) PlayerPrefs.SetInt("local_highscore_Game_" + i, new[] { 500, 200, 100 }[i]);
        // A two-second round ends soon after the lander launches, so StepUntil reaches Finish
        // quickly.
        GameSettings.Instance.RoundTimeSeconds = 2;
        var lander = MakeLander(Vector3.zero);
        var panel = Panel();
        var gui = Gui();
        int[] newHighScore = null;
        EventManager.Instance.EventOnNewHighScore += (old, now) => newHighScore = new[] { old, now };
        Startup();
        Launch(lander);
        States.ChangeGameState(GameState.Game);
        GameStatusManager.Instance.AddMoney(300);

        // The HardModeUnlocked key appears while the lander is waiting on the radial check; 300 in
        // Game mode clears the hard-mode threshold, which the 249 row below does not.
        StepUntil(() => PlayerPrefs.HasKey("HardModeUnlocked"));
        Assert.Equal(GameState.Finish, States.gameState);
        Assert.Equal(Lander.LanderState.WaitingOnRadial, lander.landerState);
        Assert.Equal(new[] { 500, 300, 200 }, LocalTable());
        // The HUD shows each rank padded to four digits, e.g. 500 as 0500.
        Assert.Equal(new[] { "0500", "0300", "0200" }, gui.textHighScores.Select(t => t.text));

        // Holding the trigger completes the radial check and returns to Title; the high-score
        // event then reports the old 100 and the new 300.
        Pad.SetAxis("Thruster", 1);
        StepUntil(() => States.gameState == GameState.Title);
        Assert.Equal(new[] { 100, 300 }, newHighScore);
        Assert.Equal(300, PlayerPrefs.GetInt("HighScore"));
        Assert.Equal("0300", panel.LabelCoins.text);
        Assert.Equal("0300", panel.LabelHighestCoins.text);
        Assert.False(PlayerPrefs.HasKey("BulletHellUnlocked"));
    }

    [Fact]
    public void ANewHighScoreWithoutConfettiStillFinishesCountingAndReturnsToTitle()
    {
        GameSettings.Instance.RoundTimeSeconds = 2;
        MakeLander(Vector3.zero);
        var panel = Panel();
        // Without Confetti the finish sequence must still count up, save 300 and reach Title.
        panel.Confetti = null;
        Startup();
        // The trigger is held before the round starts, so the radial check completes without
        // another press.
        Pad.SetAxis("Thruster", 1);
        States.ChangeGameState(GameState.Game);
        GameStatusManager.Instance.AddMoney(300);
        StepUntil(() => States.gameState == GameState.Finish);
        StepUntil(() => States.gameState == GameState.Title);
        Assert.Equal(300, PlayerPrefs.GetInt("HighScore"));
    }

    [Theory]
    [InlineData(GameState.Game)]
    [InlineData(GameState.GameHard)]
    public void HudBlimpAndLanderPopupShowMoneyAndTimeLeft(GameState mode)
    {
        // Set to 75 seconds (01:15), the clock reads 01:14 after 12 frames, so partial seconds are
        // dropped; the HUD and blimp add a sized fraction after a further colon, while the popup
        // shows only minutes and seconds.
        GameSettings.Instance.RoundTimeSeconds = 75;
        MakeLander(Vector3.zero);
        var gui = Gui();
        var blimp = Blimp();
        var popup = Popup();
        Startup();
        States.ChangeGameState(mode);
        GameStatusManager.Instance.AddMoney(42);
        EngineHost.Step(12);
        Assert.True(blimp.gameObject.activeSelf);
        // The same 42 shows as 0042 on the HUD, the blimp and the popup.
        Assert.Equal(new[] { "0042", "0042", "0042" }, new[] { gui.textMeshScore.text, blimp.Score.text, popup.TextScore.text });
        Assert.StartsWith("01:14:<size=70%>", gui.textMeshTimer.text);
        Assert.StartsWith("<size=80%>01:</size><size=100%>14</size><size=50%>:", blimp.Timer.text);
        Assert.Equal("01:14", popup.TextTime.text);
    }

    [Fact]
    public void BlimpStaysShownWhenOneRoundStateFollowsAnother()
    {
        GameSettings.Instance.RoundTimeSeconds = 75;
        MakeLander(Vector3.zero);
        var blimp = Blimp();
        Startup();
        // Going from GameHard straight to Game must keep the blimp active and at full scale rather
        // than hiding it.
        States.ChangeGameState(GameState.GameHard);
        EngineHost.Step(12);
        States.ChangeGameState(GameState.Game);
        EngineHost.Step(60);
        Assert.True(blimp.gameObject.activeSelf);
        Assert.Equal(Vector3.one, blimp.transform.localScale);
    }

    [Theory]
    [InlineData(GameState.Game, 249, false)]
    [InlineData(GameState.GameHard, 400, true)]
    public void UnlocksFollowTheModeAndItsThresholdAndALowerScoreKeepsTheHighScore(GameState mode, int score, bool bulletHell)
    {
        // A stored 1000 is above both scores, so no high-score event fires and it stays saved. 249
        // in Game unlocks nothing, and 400 in GameHard unlocks bullet hell but never hard mode.
        PlayerPrefs.SetInt("HighScore", 1000);
        var lander = MakeLander(Vector3.zero);
        Panel();
        bool newHighScore = false;
        EventManager.Instance.EventOnNewHighScore += (old, now) => newHighScore = true;
        Startup();
        Launch(lander);
        States.ChangeGameState(mode);
        GameStatusManager.Instance.AddMoney(score);
        // Finish is entered directly instead of waiting out the round time.
        States.ChangeGameState(GameState.Finish);
        EngineHost.Step(500);
        Assert.Equal(bulletHell, PlayerPrefs.HasKey("BulletHellUnlocked"));
        Assert.False(PlayerPrefs.HasKey("HardModeUnlocked"));
        Assert.False(newHighScore);
        Assert.Equal(1000, PlayerPrefs.GetInt("HighScore"));
    }

    [Fact]
    public void ANewHighScoreShowsItsTextAtFullSizeEveryRound()
    {
        GameSettings.Instance.RoundTimeSeconds = 2;
        MakeLander(Vector3.zero);
        var text = Panel().HighScoreText;
        Startup();
        Assert.False(text.gameObject.activeSelf);
        Pad.SetAxis("Thruster", 1);
        // 200 beats the 100 of the round before, so the high-score text must reach full scale and
        // hide again in the second round as well as the first.
        foreach (var money in new[] { 100, 200 })
        {
            States.ChangeGameState(GameState.Game);
            GameStatusManager.Instance.AddMoney(money);
            StepUntil(() => text.gameObject.activeSelf && text.localScale == Vector3.one);
            StepUntil(() => !text.gameObject.activeSelf);
        }
    }

    [Fact]
    public void BlimpSpawnsForBulletHellCountingUpAndBobsAboutItsStart()
    {
        var blimp = Blimp();
        Startup();
        States.ChangeGameState(GameState.BulletHell);
        float low = 0, high = 0;
        // Starting from 0, low and high record the blimp's lowest and highest y until 4.5 s have
        // passed; the bob must go both below and above its start, and the timer counts up to
        // 00:04.
        StepUntil(() => { var y = blimp.transform.position.y; low = Mathf.Min(low, y); high = Mathf.Max(high, y); return Time.time > 4.5f; });
        Assert.True(blimp.gameObject.activeSelf);
        Assert.StartsWith("<size=80%>00:</size><size=100%>04</size>", blimp.Timer.text);
        Assert.True(low < 0 && high > 0);
    }

    [Fact]
    public void LanderPopupHidesItsTimeAndScoreBetweenRounds()
    {
        MakeLander(Vector3.zero);
        var popup = Popup();
        Startup();
        States.ChangeGameState(GameState.Game);
        // Game followed by Finish hides both popup texts; starting GameHard shows them again, with
        // the new 5 as 0005.
        States.ChangeGameState(GameState.Finish);
        EngineHost.Step(2);
        Assert.False(popup.TextTime.enabled || popup.TextScore.enabled);
        States.ChangeGameState(GameState.GameHard);
        GameStatusManager.Instance.AddMoney(5);
        EngineHost.Step(2);
        Assert.True(popup.TextTime.enabled && popup.TextScore.enabled);
        Assert.Equal("0005", popup.TextScore.text);
    }

    [Fact]
    public void HudShowsTheInitialMoneyWhenARoundStarts()
    {
        // With no AddMoney call, the HUD must still show the initial 7 as 0007 once the round
        // starts.
        GameSettings.Instance.GameMoneyInitial = 7;
        MakeLander(Vector3.zero);
        var gui = Gui();
        Startup();
        States.ChangeGameState(GameState.Game);
        EngineHost.Step(2);
        Assert.Equal("0007", gui.textMeshScore.text);
    }
}
