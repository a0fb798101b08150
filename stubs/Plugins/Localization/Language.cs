// Stand-in for the localisation plug-in's Language: strings of the current language, read from
// StreamingAssets/Languages/<CODE>.txt (or <code>.txt), lines "key = text" ("\n" = newline, # = comment).
// The chosen language is kept in PlayerPrefs; the first time it follows the system language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Language
{
    const string PrefsKey = "Language";
    static readonly object sync = new object();
    static Dictionary<string, string> strings;
    static LanguageCode current;

    public static LanguageCode CurrentLanguage
    {
        get { Load(); return current; }
    }

    public static string Get(string key)
    {
        Load();
        string text;
        return key != null && strings.TryGetValue(key, out text) ? text : key;
    }

    public static void SwitchLanguage(LanguageCode code)
    {
        lock (sync)
        {
            current = code;
            strings = Read(code);
        }
        PlayerPrefs.SetInt(PrefsKey, (int)code);
        PlayerPrefs.Save();
    }

    static void Load()
    {
        if (strings != null) return;
        lock (sync)
        {
            if (strings != null) return;
            int saved = PlayerPrefs.GetInt(PrefsKey, -1);
            LanguageCode code;
            if (Enum.IsDefined(typeof(LanguageCode), saved)) code = (LanguageCode)saved;
            else if (!Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, true, out code) || !Enum.IsDefined(typeof(LanguageCode), code)) code = LanguageCode.EN;
            current = code;
            strings = Read(code);
        }
    }

    static Dictionary<string, string> Read(LanguageCode code)
    {
        var result = new Dictionary<string, string>();
        var dir = Path.Combine(Application.streamingAssetsPath, "Languages");
        var path = Path.Combine(dir, code + ".txt");
        if (!File.Exists(path)) path = Path.Combine(dir, code.ToString().ToLowerInvariant() + ".txt");
        if (!File.Exists(path))
        {
            Debug.LogWarning("Language: no strings file " + path);
            return result;
        }
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || eq <= 0) continue;
            result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
        return result;
    }
}
