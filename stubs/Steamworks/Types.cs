// Stand-in for Steamworks.NET's handle, result and enum types that src uses.
using System;

namespace Steamworks;

public struct CSteamID : IEquatable<CSteamID>
{
    public ulong m_SteamID;
    public CSteamID(ulong id) => m_SteamID = id;
    public bool Equals(CSteamID o) => m_SteamID == o.m_SteamID;
    public override bool Equals(object o) => o is CSteamID c && Equals(c);
    public override int GetHashCode() => m_SteamID.GetHashCode();
    public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
    public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    public override string ToString() => m_SteamID.ToString();
}

public struct SteamAPICall_t
{
    public ulong m_SteamAPICall;
    public SteamAPICall_t(ulong v) => m_SteamAPICall = v;
    public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
    public override string ToString() => m_SteamAPICall.ToString();
}

public struct SteamLeaderboard_t
{
    public ulong m_SteamLeaderboard;
    public SteamLeaderboard_t(ulong v) => m_SteamLeaderboard = v;
    public override string ToString() => m_SteamLeaderboard.ToString();
}

public struct SteamLeaderboardEntries_t
{
    public ulong m_SteamLeaderboardEntries;
    public SteamLeaderboardEntries_t(ulong v) => m_SteamLeaderboardEntries = v;
    public override string ToString() => m_SteamLeaderboardEntries.ToString();
}

public struct UGCHandle_t { public ulong m_UGCHandle; }

public struct LeaderboardEntry_t
{
    public CSteamID m_steamIDUser;
    public int m_nGlobalRank;
    public int m_nScore;
    public int m_cDetails;
    public UGCHandle_t m_hUGC;
}

/// <summary>
/// Steamworks.NET's callback and call-result structs, this one and those below, also carry a
/// k_iCallback constant, which these leave out.
/// </summary>
public struct LeaderboardFindResult_t
{
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public byte m_bLeaderboardFound;
}

public struct LeaderboardScoreUploaded_t
{
    public byte m_bSuccess;
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public int m_nScore;
    public byte m_bScoreChanged;
    public int m_nGlobalRankNew;
    public int m_nGlobalRankPrevious;
}

public struct LeaderboardScoresDownloaded_t
{
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
    public int m_cEntryCount;
}

public struct PersonaStateChange_t
{
    public ulong m_ulSteamID;
    public EPersonaChange m_nChangeFlags;
}

public struct AvatarImageLoaded_t
{
    public CSteamID m_steamID;
    public int m_iImage;
    public int m_iWide;
    public int m_iTall;
}

public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone, k_ELeaderboardSortMethodAscending, k_ELeaderboardSortMethodDescending }
public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNone, k_ELeaderboardDisplayTypeNumeric, k_ELeaderboardDisplayTypeTimeSeconds, k_ELeaderboardDisplayTypeTimeMilliSeconds }
public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone, k_ELeaderboardUploadScoreMethodKeepBest, k_ELeaderboardUploadScoreMethodForceUpdate }
public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal, k_ELeaderboardDataRequestGlobalAroundUser, k_ELeaderboardDataRequestFriends, k_ELeaderboardDataRequestUsers }
/// <summary>
/// Only two flags are defined, with the same values as Steamworks.NET. The library's EPersonaChange
/// has further flags for status, game, nickname and others.
/// </summary>
[Flags] public enum EPersonaChange { k_EPersonaChangeName = 1, k_EPersonaChangeAvatar = 64 }
