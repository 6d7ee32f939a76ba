using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Translates UI strings into the device's language, from the JSON table
/// Resources/Translations/&lt;SystemLanguage&gt;.json ({"entries":[{"text":..., "translation":...}]}).
/// </summary>
public static class StringExtensions
{
    [Serializable]
    private class TranslationTable
    {
        public TranslationEntry[] entries;
    }

    [Serializable]
    private class TranslationEntry
    {
        public string text;
        public string translation;
    }

    private static SystemLanguage? _tableLanguage;
    private static Dictionary<string, string> _table;

    /// <summary>
    /// The text in Application.systemLanguage when that language has a table holding it, else the
    /// text itself.
    /// </summary>
    public static string translate(this string text)
    {
        SystemLanguage language = Application.systemLanguage;
        if (_tableLanguage != language)
        {
            _table = LoadTable(language);
            _tableLanguage = language;
        }

        string translation;
        if (text != null && _table != null && _table.TryGetValue(text, out translation)) return translation;
        return text;
    }

    private static Dictionary<string, string> LoadTable(SystemLanguage language)
    {
        TextAsset asset = Resources.Load("Translations/" + language) as TextAsset;
        if (asset == null) return null;

        var table = new Dictionary<string, string>();
        foreach (TranslationEntry entry in JsonUtility.FromJson<TranslationTable>(asset.text).entries)
        {
            table[entry.text] = entry.translation;
        }
        return table;
    }
}
