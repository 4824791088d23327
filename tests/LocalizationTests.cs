// LOC picks the language from LanguageCodeDefault and returns each term's text.
using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit calls Dispose after each test, which puts the system language back to English for the
/// tests that follow.
/// </summary>
public class LocalizationTests : WorldTest, IDisposable
{
    public void Dispose() => Application.systemLanguage = SystemLanguage.English;

    [Fact]
    public void GetReturnsShippedTextInSystemLanguage()
    {
        // Touching Instance creates LOC, and one frame lets it settle on a language.
        _ = LOC.Instance;
        EngineHost.Step();
        Assert.Equal("en", LOC.GetLanguageCode());
        Assert.Equal("Thanks for playing!", LOC.Get("TAXI/THANKS_FOR_PLAYING"));
        Assert.Equal("Could not refresh the leaderboard: {0}", LOC.Get("LEADERBOARD/refresh_error"));
    }

    [Theory]
    [InlineData("system", "fr", "Merci")]
    [InlineData("steam", "de", "Danke")]
    [InlineData("steam-offline", "en", "Thanks")]
    [InlineData("fr", "fr", "Merci")]
    public void LanguageComesFromSetting(string setting, string code, string text)
    {
        // Builds a settings folder under persistentDataPath/game with a copy of Default.json and a
        // three-language CSV, then points dataPath at game/Data.
        var dir = Path.Combine(Application.persistentDataPath, "game");
        Directory.CreateDirectory(Path.Combine(dir, "GameSettings"));
        File.Copy(Path.Combine(Root, "GameSettings", "Default.json"), Path.Combine(dir, "GameSettings", "Default.json"));
        File.WriteAllText(Path.Combine(dir, "GameSettings", "Localization.csv"),
            "Key,English [en],French [fr],German [de]\nTAXI/THANKS_FOR_PLAYING,Thanks,Merci,Danke\n");
        Application.dataPath = Path.Combine(dir, "Data");
        Application.systemLanguage = SystemLanguage.French;
        // Steam reports "german", which the "steam" row expects to become code de.
        SteamStandIn.Language = "german";
        SteamStandIn.ClientRunning = setting != "steam-offline";
        // "steam-offline" splits to "steam". With the client off, that row expects a fallback to
        // en.
        GameSettings.Instance.LanguageCodeDefault = setting.Split('-')[0];

        // Before any frame runs, Get returns the English text, because the language setting has
        // not been applied yet.
        Assert.Equal("Thanks", LOC.Get("TAXI/THANKS_FOR_PLAYING"));
        EngineHost.Step();
        Assert.Equal(code, LOC.GetLanguageCode());
        Assert.Equal(text, LOC.Get("TAXI/THANKS_FOR_PLAYING"));
    }
}
