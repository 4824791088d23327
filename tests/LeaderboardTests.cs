// Steam leaderboards on Finish: upload keeping the best, global and friends rows, offline message.
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test builds its panel through Panel, which also takes the game from start-up through Game
/// into Finish.
/// </summary>
public class LeaderboardTests : WorldTest
{
    /// <summary>
    /// The same name is used for the manager's API name and for every SteamStandIn board lookup.
    /// </summary>
    const string Board = "normal_test";
    /// <summary>
    /// Only Friend is added as a friend; Stranger gets a name and a score and must show up in the
    /// global rows only.
    /// </summary>
    static readonly CSteamID Friend = new CSteamID(2), Stranger = new CSteamID(3);

    static LeaderboardManager Panel(int money)
    {
        AudioScene.Register(AudioScene.Event("game_timer_low_alert", 1f, true));
        // "steam" selects the Steam leaderboard path, so no panel is built until this is set.
        GameSettings.Instance.PlatformSDK = "steam";
        var m = new GameObject("Leaderboard").AddComponent<LeaderboardManager>();
        m.LeaderBoardApiName = Board;
        // Each entry has Rank, Name and Score texts and an icon; Rows reads those three texts
        // back.
        m.EntryPrefab = EngineHost.BuildPrefab(() =>
        {
            var e = new GameObject("Entry").AddComponent<LeaderboardEntry>();
            e.Rank = e.Child<Text>("Rank");
            e.Username = e.Child<Text>("Name");
            e.Score = e.Child<Text>("Score");
            e.ProfileImage = e.Child<RawImage>("Icon");
            return e.gameObject;
        });
        m.EntryGlobalParent = m.Child<RectTransform>("Global");
        m.EntryRelativeParent = m.Child<RectTransform>("Friends");
        m.ErrorMessage = m.Child<TextMeshProUGUI>("Error");
        m.PlayerRank = m.Child<TextMeshProUGUI>("Rank");
        m.PlayerName = m.Child<Text>("Name");
        m.PlayerHighestScore = m.Child<TextMeshProUGUI>("Best");
        m.PlayerHighestScoreGroup = m.Child<RectTransform>("BestGroup");
        m.PlayerIcon = m.Child<RectTransform>("IconParent").Child<RawImage>("Icon");
        m.RefreshingText = m.Child<TextMeshProUGUI>("Refreshing");
        // Money is added inside Game before Finish is entered; that amount is the score Finish
        // uploads, which is 600 in the upload test.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.FirstTimeStartup);
        GameStateManager.Instance.ChangeGameState(GameState.Game);
        GameStatusManager.Instance.AddMoney(money);
        GameStateManager.Instance.ChangeGameState(GameState.Finish);
        return m;
    }

    /// <summary>
    /// Reads the children in hierarchy order and formats each one as "rank name score".
    /// </summary>
    static string[] Rows(Transform parent) => parent.Cast<Transform>().Select(t => t.GetComponent<LeaderboardEntry>())
        .Select(e => $"{e.Rank.text} {e.Username.text} {e.Score.text}").ToArray();

    [Fact]
    public void FinishUploadsKeepingBestAndShowsGlobalAndFriendsRows()
    {
        SteamStandIn.AddFriend(Friend, "Friend");
        SteamStandIn.Names[Stranger.m_SteamID] = "Stranger";
        SteamStandIn.SetScore(Board, Stranger, 900);
        // The local user already has 800, which beats the 600 uploaded at Finish, so the rows
        // still show 800.
        SteamStandIn.SetScore(Board, SteamStandIn.LocalUser, 800);
        SteamStandIn.SetScore(Board, Friend, 500);
        var m = Panel(600);
        StepUntil(() => m.StatsFinishedDownloading);
        EngineHost.Step();

        Assert.Equal(new[] { "1 Stranger 900", "2 Player 800", "3 Friend 500" }, Rows(m.EntryGlobalParent));
        // The friends list keeps global ranks (2 and 3) and leaves out the stranger's 900.
        Assert.Equal(new[] { "2 Player 800", "3 Friend 500" }, Rows(m.EntryRelativeParent));
        Assert.Equal("2", m.PlayerRank.text);
        Assert.Equal("800", m.PlayerHighestScore.text);
        Assert.True(m.PlayerHighestScoreGroup.gameObject.activeSelf);
        Assert.False(m.RefreshingText.gameObject.activeSelf);
        Assert.Equal("Player", m.PlayerName.text);
    }

    [Fact]
    public void UploadCountsAsDoneOnlyOnceSteamConfirmsIt()
    {
        var m = Panel(600);
        // The entry appears on the board a frame before the manager's flag is set, so the flag is
        // checked while it is still false.
        StepUntil(() => SteamStandIn.FindBoard(Board)?.Entries.Count == 1);
        Assert.False(m.StatsFinishedUploading);
        StepUntil(() => m.StatsFinishedUploading);
        Assert.Equal(600, SteamStandIn.FindBoard(Board).Entries[0].Score);
    }

    [Fact]
    public void SteamNotInitializedShowsOfflineMessage()
    {
        // With the client down, the test expects the offline text, the fallback name "Starbear",
        // no rows and no board created.
        SteamStandIn.ClientRunning = false;
        var m = Panel(600);
        EngineHost.Step(30);
        Assert.Equal("Error: Steam offline?", m.RefreshingText.text);
        Assert.True(m.RefreshingText.gameObject.activeSelf);
        Assert.Equal("Starbear", m.PlayerName.text);
        Assert.Empty(Rows(m.EntryGlobalParent));
        Assert.Empty(SteamStandIn.Boards);
    }
}
