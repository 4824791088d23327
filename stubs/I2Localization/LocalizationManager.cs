// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization: languages and terms from <Application.dataPath>/../GameSettings/Localization.csv (header "Key,<Language> [<code>],...", one term a row).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc;

public static class LocalizationManager
{
    static List<(string name, string code)> languages;
    static Dictionary<string, string[]> terms;
    static int current;

    // Codes of language names the game may ask about (Unity's system language names), beyond those in the data file.
    const string KnownCodes = "Afrikaans=af;Arabic=ar;Basque=eu;Belarusian=be;Bulgarian=bg;Catalan=ca;Chinese=zh;Chinese Simplified=zh-CN;Chinese Traditional=zh-TW;" +
        "Czech=cs;Danish=da;Dutch=nl;English=en;Estonian=et;Faroese=fo;Finnish=fi;French=fr;German=de;Greek=el;Hebrew=he;Hungarian=hu;Hugarian=hu;Icelandic=is;" +
        "Indonesian=id;Italian=it;Japanese=ja;Korean=ko;Latvian=lv;Lithuanian=lt;Norwegian=no;Polish=pl;Portuguese=pt;Romanian=ro;Russian=ru;SerboCroatian=sh;" +
        "Slovak=sk;Slovenian=sl;Spanish=es;Swedish=sv;Thai=th;Turkish=tr;Ukrainian=uk;Vietnamese=vi";

    static LocalizationManager() => EngineHost.Resetting += () => languages = null;

    public static string DataFile => Path.Combine(Application.dataPath, "..", "GameSettings", "Localization.csv");

    public static void UpdateSources()
    {
        languages = new List<(string, string)>(); terms = new Dictionary<string, string[]>(); current = 0;
        if (!File.Exists(DataFile)) { Debug.LogWarning("Localization: no data file at " + DataFile); return; }
        var rows = ReadCsv(File.ReadAllText(DataFile, Encoding.UTF8));
        if (rows.Count == 0) return;
        for (int i = 1; i < rows[0].Count; i++)
        {
            string h = rows[0][i].Trim();
            int b = h.IndexOf('[');
            languages.Add(b < 0 ? (h, "") : (h.Substring(0, b).Trim(), h.Substring(b + 1).TrimEnd(']', ' ')));
        }
        for (int r = 1; r < rows.Count; r++)
            if (rows[r].Count > 0 && rows[r][0].Trim().Length > 0)
                terms[rows[r][0].Trim()] = rows[r].GetRange(1, rows[r].Count - 1).ToArray();
    }

    static void EnsureSources() { if (languages == null) UpdateSources(); }

    public static string CurrentLanguage
    {
        get { EnsureSources(); return current < languages.Count ? languages[current].name : string.Empty; }
        set { EnsureSources(); int i = languages.FindIndex(l => string.Equals(l.name, value, StringComparison.OrdinalIgnoreCase)); if (i >= 0) Select(i); }
    }

    public static string CurrentLanguageCode
    {
        get { EnsureSources(); return current < languages.Count ? languages[current].code : string.Empty; }
        set { EnsureSources(); int i = languages.FindIndex(l => string.Equals(l.code, value, StringComparison.OrdinalIgnoreCase)); if (i >= 0) Select(i); }
    }

    static void Select(int i)
    {
        if (i == current) return;
        current = i;
        foreach (var l in UnityEngine.Object.FindObjectsOfType<Localize>()) l.OnLocalize(true);
    }

    public static List<string> GetAllLanguages() { EnsureSources(); return languages.ConvertAll(l => l.name); }

    public static string GetLanguageCode(string language)
    {
        EnsureSources();
        foreach (var l in languages) if (string.Equals(l.name, language, StringComparison.OrdinalIgnoreCase)) return l.code;
        foreach (var pair in KnownCodes.Split(';'))
        {
            int e = pair.IndexOf('=');
            if (string.Equals(pair.Substring(0, e), language, StringComparison.OrdinalIgnoreCase)) return pair.Substring(e + 1);
        }
        return string.Empty;
    }

    public static string GetLanguageFromCode(string code)
    {
        EnsureSources();
        foreach (var l in languages) if (string.Equals(l.code, code, StringComparison.OrdinalIgnoreCase)) return l.name;
        return null;
    }

    // The term's text in the current language (the first language's when that one is empty); null for an unknown term.
    public static string GetTranslation(string term)
    {
        EnsureSources();
        if (term == null || !terms.TryGetValue(term, out var texts)) return null;
        string t = current < texts.Length ? texts[current] : "";
        return t.Length > 0 || texts.Length == 0 ? t : texts[0];
    }

    static List<List<string>> ReadCsv(string s)
    {
        var rows = new List<List<string>>(); var row = new List<string>(); var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < s.Length && s[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else cell.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                row.Add(cell.ToString()); cell.Clear(); rows.Add(row); row = new List<string>();
            }
            else cell.Append(c);
        }
        if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); rows.Add(row); }
        rows.RemoveAll(r => r.Count == 1 && r[0].Length == 0);
        return rows;
    }
}

public static class ScriptLocalization
{
    public static string Get(string Term) => LocalizationManager.GetTranslation(Term);
}
