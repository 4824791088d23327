/*
 * Picks the startup language for I2 Localization and exposes static lookups through the on-demand
 * singleton. Start reads the language setting, resolves "system" or "steam" to a language code,
 * refreshes the sources, then sets the current language.
 */
using I2.Loc;
using Steamworks;
using System.Threading;
using UnityEngine;

public class LOC : SingletonMonoBehaviourOnDemand<LOC>
{
	public static string Get(string key) {
		return SingletonMonoBehaviourOnDemand<LOC>.Instance.GetLocalizedString(key);
	}

	public static string GetLanguageCode() {
		return LocalizationManager.CurrentLanguageCode;
	}

	public void Start() {
		DontDestroyOnLoad(gameObject);

		var settingsLanguageCode = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanguageCodeDefault;
		// A null setting is handled as "system"; any value other than "system" or "steam" is used
		// as a language code as is.
		if (settingsLanguageCode == null) {
			settingsLanguageCode = "system";
		}

		string newLanguageCode = "en";

		Debug.LogFormat("Localization: settings language code: {0}", settingsLanguageCode);
		if (settingsLanguageCode == "system") {
			// Because system languages here are forced to english
			var systemLanguageName = Application.systemLanguage.ToString ();
			// Unity's enum names have no space, so the Chinese variants are respelled before the
			// name lookup below; plain Chinese is treated as Traditional.
			if (systemLanguageName == "Chinese") {
				// Too generic to map to country code
				systemLanguageName = "Chinese Traditional";
			} else if (systemLanguageName == "ChineseSimplified") {
				systemLanguageName = "Chinese Simplified";
			} else if (systemLanguageName == "ChineseTraditional") {
				systemLanguageName = "Chinese Traditional";
			} 

			var systemLanguageCode = LocalizationManager.GetLanguageCode (systemLanguageName);
			Debug.LogFormat("Localization: using system language: {0} ({1})", systemLanguageName, systemLanguageCode);
			newLanguageCode = systemLanguageCode;
		} else if (settingsLanguageCode == "steam") {
			// The wait's result is not checked here; if Steam never initializes,
			// GetSteamLanguageCode falls back to "en".
			WaitSteamBlocking ();
			var langCode = GetSteamLanguageCode ();
			var langName = LocalizationManager.GetLanguageFromCode (langCode);
			Debug.LogFormat ("Localization: Steam language: {0} ({1})", langName, langCode);

			newLanguageCode = langCode;
		} else {
			newLanguageCode = settingsLanguageCode;
		}

		LocalizationManager.UpdateSources ();
		LocalizationManager.CurrentLanguageCode = newLanguageCode;
		Debug.LogFormat("Localization: Set to language: {0} ({1})", LocalizationManager.CurrentLanguage, LocalizationManager.CurrentLanguageCode);
	}

	/// <summary>
	/// Blocks the calling thread, checking SteamManager.Initialized every 100 ms until it is set or
	/// the timeout runs out; the default 1000 ms allows at most ten sleeps. A timeout of zero or
	/// less only checks once.
	/// </summary>
	public bool WaitSteamBlocking(int timeout = 1000) {
		if (SteamManager.Initialized) {
			// Already ready for work
			return true;
		}

		// Start doing an expensive wait in steps
		var timeLeft = timeout;
		var stepMs = 100;
		while (timeLeft > 0) {
			Thread.Sleep (stepMs);
			timeLeft -= stepMs;

			if (SteamManager.Initialized) {
				break;
			}
		}

		if (SteamManager.Initialized) {
			// Acquired intialization within wait period
			return true;
		}

		// Timed out, can't do steam work
		return false;
	}

	public string GetSteamLanguageCode() {
		if (!SteamManager.Initialized) {
			return "en";
		}

		var steamApiLang = SteamApps.GetCurrentGameLanguage ();
		var result = "en";
		// Any Steam language name not listed here yields "en", as does an uninitialized Steam
		// above.
		switch (steamApiLang) {
		case "english":
			result = "en";
			break;
		case "french":
			result = "fr";
			break;
		case "german":
			result = "de";
			break;
		case "japanese":
			result = "ja";
			break;
		case "koreana":
			result = "ko";
			break;
		case "schinese":
			result = "zh";
			break;
		case "tchinese":
			result = "zh-TW";
			break;
		default:
			break;
		}

		return result;
	}

	public string GetLocalizedString(string key) {
		return ScriptLocalization.Get(key);
	}
}
