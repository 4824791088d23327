// Stand-in for Steamworks.NET's static API classes (SteamAPI, SteamUserStats, SteamFriends, SteamUser, SteamUtils, SteamApps), answered by SteamStandIn.
using System;
using System.Linq;

namespace Steamworks;

public static class SteamAPI
{
    public static bool Init() => SteamStandIn.Initialized = SteamStandIn.ClientRunning;
    public static void RunCallbacks() { if (SteamStandIn.Initialized) SteamStandIn.RunCallbacks(); }
    public static void Shutdown() => SteamStandIn.Initialized = false;
}

public static class SteamUser
{
    public static CSteamID GetSteamID() => SteamStandIn.LocalUser;
}

public static class SteamApps
{
    public static string GetCurrentGameLanguage() => SteamStandIn.Language;
}

public static class SteamFriends
{
    public static string GetPersonaName() => SteamStandIn.LocalName;
    public static string GetFriendPersonaName(CSteamID id)
    {
        if (id == SteamStandIn.LocalUser) return SteamStandIn.LocalName;
        return SteamStandIn.KnowsPersona(id.m_SteamID) && SteamStandIn.Names.TryGetValue(id.m_SteamID, out var n) ? n : "[unknown]";
    }
    /// <summary>
    /// bRequireNameOnly is ignored: only a name change is ever announced, never an avatar one.
    /// </summary>
    public static bool RequestUserInformation(CSteamID id, bool bRequireNameOnly) => SteamStandIn.RequestPersona(id.m_SteamID);
    public static int GetLargeFriendAvatar(CSteamID id) => SteamStandIn.AvatarHandle(id);
}

public static class SteamUtils
{
    static SteamStandIn.Avatar Image(int i) => i >= 1 && i <= SteamStandIn.Images.Count ? SteamStandIn.Images[i - 1] : null;
    public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
    {
        var a = Image(iImage);
        pnWidth = a == null ? 0 : (uint)a.Width; pnHeight = a == null ? 0 : (uint)a.Height;
        return a != null;
    }
    public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
    {
        var a = Image(iImage);
        int n = a == null ? 0 : a.Width * a.Height * 4;
        if (a == null || pubDest == null || nDestBufferSize < n || pubDest.Length < n) return false;
        Array.Copy(a.Rgba, pubDest, Math.Min(n, a.Rgba.Length));
        return true;
    }
}

public static class SteamUserStats
{
    public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType) =>
        SteamStandIn.Post(() =>
        {
            var b = SteamStandIn.FindBoard(pchLeaderboardName) ?? SteamStandIn.CreateBoard(pchLeaderboardName, eLeaderboardSortMethod, eLeaderboardDisplayType);
            return new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(b.Handle), m_bLeaderboardFound = 1 };
        });

    public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount) =>
        SteamStandIn.Post(() =>
        {
            var r = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            var b = SteamStandIn.BoardOf(hSteamLeaderboard);
            if (b == null) return r;
            var me = SteamStandIn.LocalUser;
            var old = b.Entries.Find(e => e.User == me);
            r.m_nGlobalRankPrevious = b.RankOf(me);
            bool replace = old == null || eLeaderboardUploadScoreMethod != ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest || b.Better(nScore, old.Score);
            if (replace && (old == null || old.Score != nScore))
            {
                var details = pScoreDetails == null ? new int[0] : pScoreDetails.Take(Math.Max(0, cScoreDetailsCount)).ToArray();
                SteamStandIn.SetScore(b.Name, me, nScore, details);
                r.m_bScoreChanged = 1;
            }
            r.m_nGlobalRankNew = b.RankOf(me);
            r.m_bSuccess = 1;
            return r;
        });

    // Global: ranks nRangeStart..nRangeEnd (1-based, inclusive); GlobalAroundUser: offsets around the local user's rank;
    // Friends: every friend's entry and the local user's own, the range ignored.
    public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd) =>
        SteamStandIn.Post(() =>
        {
            var b = SteamStandIn.BoardOf(hSteamLeaderboard);
            var rows = new (LeaderboardEntry_t, int[])[0];
            if (b != null)
            {
                var ranked = b.Ranked().Select((e, i) => (e, rank: i + 1)).ToList();
                int mine = b.RankOf(SteamStandIn.LocalUser);
                var picked = eLeaderboardDataRequest switch
                {
                    ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal => ranked.Where(x => x.rank >= nRangeStart && x.rank <= nRangeEnd),
                    ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser => mine == 0 ? ranked.Take(0) : ranked.Where(x => x.rank >= mine + nRangeStart && x.rank <= mine + nRangeEnd),
                    ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends => ranked.Where(x => x.e.User == SteamStandIn.LocalUser || SteamStandIn.Friends.Contains(x.e.User.m_SteamID)),
                    _ => ranked.Take(0),
                };
                rows = picked.Select(x => (new LeaderboardEntry_t { m_steamIDUser = x.e.User, m_nGlobalRank = x.rank, m_nScore = x.e.Score, m_cDetails = x.e.Details.Length }, (int[])x.e.Details.Clone())).ToArray();
            }
            return new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(SteamStandIn.StoreDownload(rows)), m_cEntryCount = rows.Length };
        });

    public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
    {
        pLeaderboardEntry = default;
        if (!SteamStandIn.Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var rows) || index < 0 || index >= rows.Length) return false;
        pLeaderboardEntry = rows[index].entry;
        if (pDetails != null) Array.Copy(rows[index].details, pDetails, Math.Min(rows[index].details.Length, Math.Min(cDetailsMax, pDetails.Length)));
        return true;
    }
}
