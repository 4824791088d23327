// Audio events, music by state, the particle effects registry and popups.
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

public class AudioEffectsTests : WorldTest
{
    /// <summary>
    /// Names of all playing sources, sorted so assertions compare the set of sounds regardless of
    /// the order their sources were made.
    /// </summary>
    static string[] Playing() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.name).OrderBy(n => n).ToArray();

    [Fact]
    public void PlaysNamedEventFromResourcesPrefabAndNullForUnknown()
    {
        AudioScene.Register(AudioScene.Event("ding"));
        // The returned source carries the event's name, sits at the given position and hangs under
        // the AudioManager object; a name with no registered event gives null.
        var source = AudioManager.PlayEvent("ding", new Vector3(1, 2, 3));
        Assert.True(source.isPlaying);
        Assert.Equal("ding", source.name);
        Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
        Assert.Equal("AudioManager", source.transform.parent.name);
        Assert.Null(AudioManager.PlayEvent("nope"));
    }

    [Fact]
    public void CooldownBlocksReplayAndQuickPlaysClimbThePitchLadder()
    {
        // Cooldown 0.1, one increment per play and a 0.5 deadzone: replays inside the cooldown are
        // refused, and plays that follow the last one within the deadzone raise the pitch.
        var e = AudioScene.Event("coin");
        e.Cooldown = 0.1f;
        e.IncrementPerPlay = 1;
        AudioScene.Register(e).IncrementalPlayDeadzone = 0.5f;
        var pitches = new float[4];
        EngineHost.Step(30);
        pitches[0] = AudioManager.PlayEvent("coin").pitch;
        // Immediately after the first play, still inside the cooldown, so no source is returned.
        Assert.Null(AudioManager.PlayEvent("coin"));
        for (int i = 1; i < 4; i++)
        {
            // Two gaps of 6 steps fall after the cooldown and inside the deadzone, so the pitch
            // climbs from 1 to 25/24 and then 16/15; the final gap of 30 steps is expected to lie
            // beyond the deadzone and returns the pitch to 1.
            EngineHost.Step(i < 3 ? 6 : 30);
            pitches[i] = AudioManager.PlayEvent("coin").pitch;
        }
        Assert.Equal(new[] { 1f, 25f / 24f, 16f / 15f, 1f }, pitches);
    }

    [Fact]
    public void PoolHoldsPoolSizeSourcesStealsTheOldestAndReusesFinishedOnes()
    {
        // PoolSize 2 caps the event at two sources.
        var e = AudioScene.Event("hit");
        e.PoolSize = 2;
        AudioScene.Register(e);
        // a is first attached to a holder transform; when it is taken for a later play it is moved
        // back under AudioManager.
        var a = AudioManager.PlayEventAttachTransform("hit", new GameObject("Holder").transform);
        EngineHost.Step();
        var b = AudioManager.PlayEvent("hit");
        EngineHost.Step(25);
        Assert.NotSame(a, b);
        // With both sources busy, the third play takes a, the oldest, instead of making a new
        // source, and places it at the new position.
        Assert.Same(a, AudioManager.PlayEvent("hit", Vector3.right));
        Assert.Equal(("AudioManager", Vector3.right), (a.transform.parent.name, a.transform.position));
        // The stolen source plays on past the end of its first play.
        EngineHost.Step(30);
        Assert.True(a.gameObject.activeSelf && a.isPlaying);
        EngineHost.Step(25);
        // Once both plays end, their sources are deactivated rather than destroyed.
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        // The next play reuses the inactive a, and AudioManager still holds only the two pooled
        // sources.
        Assert.Same(a, AudioManager.PlayEvent("hit"));
        Assert.Equal(2, AudioManager.Instance.transform.childCount);
    }

    [Fact]
    public void PooledLoopingEventPlaysOnPastItsClip()
    {
        var e = AudioScene.Event("hum");
        e.Loop = true;
        AudioScene.Register(e);
        // The Loop flag keeps this pooled source active and playing 90 steps on.
        var hum = AudioManager.PlayEvent("hum");
        EngineHost.Step(90);
        Assert.True(hum.gameObject.activeSelf && hum.isPlaying);
    }

    // The ambient sounds of a scene with the given audio events, once the game has reached FirstTimeStartup.
    static GameStateManager StartMusic(params AudioEvent[] events)
    {
        AudioScene.Register(events);
        // The ambient player is created before the wait for FirstTimeStartup, so it exists for
        // every state change the test makes afterwards.
        new GameObject("Ambient", typeof(AmbientSounds));
        var states = GameStateManager.Instance;
        StepUntil(() => states.gameState == GameState.FirstTimeStartup);
        return states;
    }

    [Fact]
    public void AmbientSoundsPlayTheMusicOfEachState()
    {
        // Six looping events, to which two more registered with 0.5f and no loop flag are added:
        // music_main_intro and boss_music_loop.
        var loops = new[] { "amb_wind", "music_lobby", "music_uke", "music_main_loop", "starbear_revenge", "music_leaderboard" }.Select(n => AudioScene.Event(n, 1f, true));
        var states = StartMusic(loops.Append(AudioScene.Event("music_main_intro", 0.5f)).Append(AudioScene.Event("boss_music_loop", 0.5f)).ToArray());
        states.ChangeGameState(GameState.Title);
        EngineHost.Step(2);
        // Title: wind plus lobby music.
        Assert.Equal(new[] { "amb_wind", "music_lobby" }, Playing());

        states.ChangeGameState(GameState.Game);
        EngineHost.Step(40);
        // In Game the test accepts either music_uke or music_main_loop beside the wind, and
        // exactly one of them.
        Assert.Contains(Playing().Single(n => n != "amb_wind"), new[] { "music_uke", "music_main_loop" });
        EventManager.Instance.EventLanderFrenzyStart(null);
        EngineHost.Step();
        // A frenzy silences the game music and leaves only the wind; its end brings a second sound
        // back.
        Assert.Equal(new[] { "amb_wind" }, Playing());
        EventManager.Instance.EventLanderFrenzyEnd(null);
        EngineHost.Step();
        Assert.Equal(2, Playing().Length);

        states.ChangeGameState(GameState.BulletHell);
        EngineHost.Step(2);
        // BulletHell opens with boss_music_loop, and 30 steps on the test expects starbear_revenge
        // in its place.
        Assert.Equal(new[] { "amb_wind", "boss_music_loop" }, Playing());
        EngineHost.Step(30);
        Assert.Equal(new[] { "amb_wind", "starbear_revenge" }, Playing());

        states.ChangeGameState(GameState.Finish);
        EngineHost.Step(45);
        // On Finish the music is expected to be silent for 45 steps, then the leaderboard music
        // starts within 10 more.
        Assert.Equal(new[] { "amb_wind" }, Playing());
        EngineHost.Step(10);
        Assert.Equal(new[] { "amb_wind", "music_leaderboard" }, Playing());
    }

    [Fact]
    public void MusicGoesOnAfterAFinishWithoutLeaderboardMusic()
    {
        // Only wind and lobby are registered, so the Finish has no leaderboard music to play; the
        // Title change after it must still start the lobby music.
        var states = StartMusic(AudioScene.Event("amb_wind", 1f, true), AudioScene.Event("music_lobby", 1f, true));
        states.ChangeGameState(GameState.Finish);
        EngineHost.Step(60);
        states.ChangeGameState(GameState.Title);
        EngineHost.Step(2);
        Assert.Equal(new[] { "amb_wind", "music_lobby" }, Playing());
    }

    [Fact]
    public void FrenzyPausesTheGameMusicAndResumesItWhereItWas()
    {
        var states = StartMusic(AudioScene.Event("amb_wind", 5f, true), AudioScene.Event("music_uke", 5f, true), AudioScene.Event("music_main_intro", 0.2f), AudioScene.Event("music_main_loop", 5f, true));
        states.ChangeGameState(GameState.Game);
        EngineHost.Step(40);
        var music = Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying && s.name != "amb_wind");
        float before = music.time;
        EventManager.Instance.EventLanderFrenzyStart(null);
        EngineHost.Step();
        EventManager.Instance.EventLanderFrenzyEnd(null);
        EngineHost.Step();
        // The same source is playing again with a later time, so the frenzy paused it and its end
        // resumed it rather than restarting it from zero.
        Assert.True(music.isPlaying && music.time > before, $"{before} s, then {music.time} s");
    }

    [Fact]
    public void ParticleManagerSpawnsDeviceEffectAndPoolsIt()
    {
        // Builds a prefab holding one particle system of the given duration with a 0.1 s particle
        // lifetime.
        GameObject System(float duration) => EngineHost.BuildPrefab(() =>
        {
            var ps = new GameObject("System", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            var main = ps.main;
            main.duration = duration;
            main.startLifetime = 0.1f;
            return ps.gameObject;
        });
        var manager = EngineHost.BuildPrefab(() => new GameObject("ParticleManager", typeof(ParticleManager))).GetComponent<ParticleManager>();
        // A default 5 s system for Burst, with a 0.2 s override for the GAMEPAD device type.
        manager.Effects = new[] { new ParticleEffect { Name = "Burst", ParticlePrefab = System(5f),
            Overrides = new[] { new ParticleEffectSystemType { TypeOverride = HardwareSetup.DeviceType.GAMEPAD, PrefabOverride = System(0.2f) } } } };
        // Registered under the resource path Prefabs/Support/ParticleManager, the same path
        // RigWorld.Support fills.
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", manager.gameObject);

        var burst = ParticleManager.PlayEffect("Burst", Vector3.up);
        // The 0.2 duration shows the GAMEPAD override was chosen over the default prefab; the
        // instance is named after the effect and placed where asked.
        Assert.Equal(("Burst", 0.2f, Vector3.up), (burst.name, burst.main.duration, burst.transform.position));
        Assert.True(burst.isPlaying);
        EngineHost.Step(30);
        // After 30 steps the short system has ended and its object is deactivated, which returns
        // it to the pool.
        Assert.False(burst.gameObject.activeSelf);
        // The pooled instance is handed out again and restarted; an unknown effect name gives
        // null.
        Assert.Same(burst, ParticleManager.PlayEffect("Burst", Vector3.zero));
        Assert.True(burst.isPlaying);
        Assert.Null(ParticleManager.PlayEffect("Nope", Vector3.zero));
    }

    [Fact]
    public void EffectWhoseSystemDoesNotPlayOnAwakeStillPlaysUntilItEnds()
    {
        var system = EngineHost.BuildPrefab(() =>
        {
            var ps = new GameObject("System", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            var main = ps.main;
            // With playOnAwake off, the system runs only if PlayEffect starts it.
            main.playOnAwake = false;
            main.duration = 0.5f;
            main.startLifetime = 0.1f;
            return ps.gameObject;
        });
        var manager = EngineHost.BuildPrefab(() => new GameObject("ParticleManager", typeof(ParticleManager))).GetComponent<ParticleManager>();
        manager.Effects = new[] { new ParticleEffect { Name = "Sparks", ParticlePrefab = system, Overrides = new ParticleEffectSystemType[0] } };
        EngineHost.RegisterResource("Prefabs/Support/ParticleManager", manager.gameObject);

        var sparks = ParticleManager.PlayEffect("Sparks", Vector3.zero);
        EngineHost.Step(5);
        // Still active and playing 5 steps after PlayEffect, and hidden 50 steps after that.
        Assert.True(sparks.gameObject.activeSelf && sparks.isPlaying, "effect hidden or stopped right after it was played");
        EngineHost.Step(50);
        Assert.False(sparks.gameObject.activeSelf);
    }

    [Fact]
    public void PopupsShowTextOrTermLiftAndTimeOut()
    {
        // Builds a popup prefab with a Text child carrying the given components; the LOC variant
        // adds Localize.
        GameObject Popup(string name, params System.Type[] text) => EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject(name, typeof(GamePopupMessage));
            new GameObject("Text", text).transform.SetParent(go.transform);
            return go;
        });
        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessage", Popup("Popup", typeof(TextMeshPro)));
        EngineHost.RegisterResource("Prefabs/UI/PfbPopupMessageLOC", Popup("PopupLOC", typeof(TextMeshPro), typeof(Localize)));
        // A main camera and a Player are put in the scene before any popup is made.
        new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("Player", typeof(Player));

        // Lifted to y 2 with 0.5, and given Timer(1f) so it is removed later.
        var popup = GamePopupMessage.Popup(Vector3.zero, "+5$").Lift(2f, 0.5f).Timer(1f);
        var term = GamePopupMessage.PopupLOC(Vector3.zero, "TAXI/THANKS_FOR_PLAYING", Color.green, 1f);
        var parent = new GameObject("Parent");
        parent.transform.position = Vector3.up * 3f;
        var local = GamePopupMessage.Popup(Vector3.zero, "local");
        // Passing false keeps the popup's local position at zero under the parent.
        local.transform.SetParent(parent.transform, false);
        local.LocalLift(2f, 0.5f);
        EngineHost.Step(10);
        // The parent moves from y 3 to y 6 mid-lift, yet the popup's local y still ends at 2, so
        // LocalLift works in the parent's space.
        parent.transform.position = Vector3.up * 6f;
        EngineHost.Step(20);

        Assert.Equal("+5$", popup.GetComponentInChildren<TextMeshPro>().text);
        Assert.Equal(2f, popup.transform.position.y, 3);
        // The test expects this exact scale on the lifted popup.
        Assert.Equal(new Vector3(-40f, 40f, 40f), popup.transform.localScale);
        // The term is expected to resolve to its English text and to take the given colour.
        Assert.Equal(("Thanks for playing!", Color.green), (term.GetComponentInChildren<TextMeshPro>().text, term.GetComponentInChildren<TextMeshPro>().color));
        Assert.Equal(2f, local.transform.localPosition.y, 3);
        EngineHost.Step(40);
        // Unity's == reports a destroyed object as null: the timed popup is gone 70 steps after
        // creation, while the localized one, which has no Timer call, is not.
        Assert.True(popup == null);
        Assert.False(term == null);
    }
}
