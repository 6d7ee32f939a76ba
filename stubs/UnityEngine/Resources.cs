// Stand-in for Unity's Resources and TextAsset: assets are loaded from the `Resources/` folder beside
// the program (the game's `src/Resources/`, copied to the output). Texts (.json, .txt) become a
// TextAsset, audio files (.wav, .mp3, .ogg) an AudioClip named after the file. A path with no such
// file gives null. Each path loads once and is then served from memory, as Unity keeps loaded assets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt" };
        static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg" };
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>The asset at this path under Resources/, without its extension; null when there is none.</summary>
        public static Object Load(string path)
        {
            if (_loaded.TryGetValue(path, out var asset)) return asset;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var name = Path.GetFileName(path);
            foreach (var extension in TextExtensions)
            {
                if (asset == null && File.Exists(file + extension)) asset = new TextAsset(File.ReadAllText(file + extension)) { name = name };
            }
            foreach (var extension in AudioExtensions)
            {
                if (asset == null && File.Exists(file + extension)) asset = new AudioClip { name = name };
            }
            if (asset != null) _loaded[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
