// Stand-in for the Steam client behind Steamworks.NET: the local user, friends, avatars and leaderboards as plain data a test can set, and the queue of call results and callbacks that SteamAPI.RunCallbacks delivers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks;

public static class SteamStandIn
{
    public sealed class Avatar { public int Width, Height; public byte[] Rgba; }
    public sealed class Entry { public CSteamID User; public int Score; public int[] Details; public long Seq; }
    public sealed class Board
    {
        public string Name; public ulong Handle; public ELeaderboardSortMethod Sort; public ELeaderboardDisplayType Display;
        public readonly List<Entry> Entries = new List<Entry>();
        public List<Entry> Ranked() => (Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
            ? Entries.OrderBy(e => e.Score) : Entries.OrderByDescending(e => e.Score)).ThenBy(e => e.Seq).ToList();
        public int RankOf(CSteamID u) { var r = Ranked(); int i = r.FindIndex(e => e.User == u); return i < 0 ? 0 : i + 1; }
        public bool Better(int a, int b) => Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? a < b : a > b;
    }

    // Plain data a test may set (restored on EngineHost.Resetting).
    public static bool ClientRunning;               // SteamAPI.Init succeeds only while the client runs
    public static bool NetworkFailure;              // call results then arrive with bIOFailure set and change nothing
    public static CSteamID LocalUser;
    public static string LocalName;
    public static string Language;                  // what SteamApps.GetCurrentGameLanguage answers
    public static Dictionary<ulong, string> Names;  // persona names of every user the client can look up
    public static HashSet<ulong> Friends;
    public static Dictionary<ulong, Avatar> Avatars;
    public static List<Board> Boards;

    internal static bool Initialized;
    static ulong nextCall, nextEntries;
    static List<(ulong call, object result, bool fail)> pendingCalls;
    static List<object> pendingEvents;
    static HashSet<ulong> personaKnown, personaRequested;
    static Dictionary<ulong, int> avatarImage;
    internal static List<Avatar> Images;
    internal static Dictionary<ulong, (LeaderboardEntry_t entry, int[] details)[]> Downloads;
    static long seq;

    static SteamStandIn() { Reset(); EngineHost.Resetting += Reset; }

    public static void Reset()
    {
        ClientRunning = true; NetworkFailure = false;
        // The local user, persona name and language are fixed values after each reset, and
        // ClientRunning set to true lets SteamAPI.Init succeed; the Steam client reports the
        // signed-in account instead.
        LocalUser = new CSteamID(76561197960265729UL); LocalName = "Player"; Language = "english";
        Names = new Dictionary<ulong, string>(); Friends = new HashSet<ulong>(); Avatars = new Dictionary<ulong, Avatar>();
        Boards = new List<Board>();
        Initialized = false; nextCall = 1; nextEntries = 1; seq = 0;
        pendingCalls = new List<(ulong, object, bool)>(); pendingEvents = new List<object>();
        personaKnown = new HashSet<ulong>(); personaRequested = new HashSet<ulong>(); avatarImage = new Dictionary<ulong, int>(); Images = new List<Avatar>();
        Downloads = new Dictionary<ulong, (LeaderboardEntry_t, int[])[]>();
        CallResult.Registry.Clear(); Callback.Live.Clear();
    }

    public static void AddFriend(CSteamID id, string name) { Names[id.m_SteamID] = name; Friends.Add(id.m_SteamID); }

    public static Board FindBoard(string name) => Boards.Find(b => b.Name == name);
    internal static Board BoardOf(SteamLeaderboard_t h) => Boards.Find(b => b.Handle == h.m_SteamLeaderboard);
    internal static Board CreateBoard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
    {
        var b = new Board { Name = name, Handle = (ulong)Boards.Count + 1, Sort = sort, Display = display };
        Boards.Add(b);
        return b;
    }

    // Sets a user's stored score outright (creating a descending board if absent).
    public static void SetScore(string board, CSteamID user, int score, int[] details = null)
    {
        var b = FindBoard(board) ?? CreateBoard(board, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
        var e = b.Entries.Find(x => x.User == user);
        if (e == null) b.Entries.Add(e = new Entry { User = user });
        e.Score = score; e.Details = details ?? new int[0]; e.Seq = seq++;
    }

    internal static bool KnowsPersona(ulong id) => id == LocalUser.m_SteamID || Friends.Contains(id) || personaKnown.Contains(id);
    internal static bool RequestPersona(ulong id)
    {
        if (KnowsPersona(id)) return false;
        if (personaRequested.Add(id)) PostEvent(new PersonaStateChange_t { m_ulSteamID = id, m_nChangeFlags = EPersonaChange.k_EPersonaChangeName });
        return true;
    }
    internal static int AvatarHandle(CSteamID id)
    {
        if (!Avatars.TryGetValue(id.m_SteamID, out var a)) return 0;
        if (avatarImage.TryGetValue(id.m_SteamID, out var h)) return h;
        Images.Add(a);
        avatarImage[id.m_SteamID] = h = Images.Count;
        PostEvent(new AvatarImageLoaded_t { m_steamID = id, m_iImage = h, m_iWide = a.Width, m_iTall = a.Height });
        return -1;
    }

    internal static ulong StoreDownload((LeaderboardEntry_t, int[])[] rows) { ulong h = nextEntries++; Downloads[h] = rows; return h; }

    // Queues a call result; apply runs now unless the network fails. Delivered on the next RunCallbacks.
    internal static SteamAPICall_t Post<T>(Func<T> apply)
    {
        if (!Initialized) return SteamAPICall_t.Invalid;
        ulong h = nextCall++;
        bool fail = NetworkFailure;
        // apply changes the boards at call time here, so the new state is visible before the
        // result is delivered; with Steam the server does this work asynchronously.
        pendingCalls.Add((h, fail ? default(T) : apply(), fail));
        return new SteamAPICall_t(h);
    }
    internal static void PostEvent(object e) => pendingEvents.Add(e);

    internal static void RunCallbacks()
    {
        var calls = pendingCalls.ToArray(); pendingCalls.Clear();
        var events = pendingEvents.ToArray(); pendingEvents.Clear();
        foreach (var c in calls)
            if (CallResult.Registry.TryGetValue(c.call, out var cr)) { CallResult.Registry.Remove(c.call); cr.Deliver(c.result, c.fail); }
        foreach (var e in events)
        {
            if (e is PersonaStateChange_t p) personaKnown.Add(p.m_ulSteamID);
            foreach (var cb in Callback.Live.ToArray()) cb.Deliver(e);
        }
    }
}
