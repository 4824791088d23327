// Settings from Default.json, a --config override, SettingsHash and reload.
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests : WorldTest
{
    /// <summary>
    /// The live settings are serialized with JsonUtility and parsed again, so they can be compared
    /// with the shipped JSON as token trees.
    /// </summary>
    static JObject Live() => JObject.Parse(JsonUtility.ToJson(GameSettings.Instance));

    [Fact]
    public void DefaultJsonGivesEverySetting()
    {
        var shipped = JObject.Parse(File.ReadAllText(Path.Combine(Root, "GameSettings", "Default.json")));
        // DeepEquals needs the same fields and values on both sides, so a setting missing from
        // Default.json, or one not read from it, fails here.
        Assert.True(JToken.DeepEquals(shipped, Live()));
    }

    [Fact]
    public void OverrideChangesOnlyItsFieldsAndReloadRestoresDefault()
    {
        // Default.json is copied and a one-field Short.json is written into a GameSettings folder.
        // dataPath is then set to a Data folder beside that GameSettings folder.
        var dir = Path.Combine(Application.persistentDataPath, "game");
        Directory.CreateDirectory(Path.Combine(dir, "GameSettings"));
        File.Copy(Path.Combine(Root, "GameSettings", "Default.json"), Path.Combine(dir, "GameSettings", "Default.json"));
        File.WriteAllText(Path.Combine(dir, "GameSettings", "Short.json"), "{ \"RoundTimeSeconds\": 42 }");
        Application.dataPath = Path.Combine(dir, "Data");

        // The snapshot is taken before the read, so the only expected change is RoundTimeSeconds
        // becoming 42.
        var expected = Live();
        int hash = GameSettingsSerializeHelper.Instance.ReadSingle<GameSettings>("Short", GameSettings.Instance);
        expected["RoundTimeSeconds"] = 42;
        Assert.True(JToken.DeepEquals(expected, Live()));
        Assert.Equal(-2096137566, hash); // the same in every start, so leaderboard names stay the same
        // Asking for a settings name that has no file returns -1 instead of a hash.
        Assert.Equal(-1, GameSettingsSerializeHelper.Instance.ReadSingle<GameSettings>("Missing", GameSettings.Instance));

        // Reloading discards the 42 that came from the override.
        GameSettings.SettingsReload();
        Assert.NotEqual(42, GameSettings.Instance.RoundTimeSeconds);
    }

    [Fact]
    public void PlayerReadsConfigNamedOnTheCommandLine()
    {
        // The Player build is started as a child process with two --config overrides, one that
        // exists and one that does not. Its standard input is closed at once, and its output is
        // read to the end before WaitForExit, so a full output pipe cannot block the wait.
        var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Player.dll") + " --config Default --config NoSuchFile")
        { RedirectStandardInput = true, RedirectStandardOutput = true };
        using (var player = Process.Start(start))
        {
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd();
            Assert.True(player.WaitForExit(30000));
            Assert.Equal(0, player.ExitCode);
            Assert.Contains("Loading --config override: 'Default'", output);
            Assert.Contains("Settings not found", output);
            // Even after the missing file, the run reaches its first state change and exits with
            // code 0.
            Assert.Contains("change state: 'None' -> 'FirstTimeStartup'", output);
        }
    }
}
