// Stand-in for StandaloneFileBrowser (SFB) (not the real package): dialogs answer the pick a setting names.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>What the user picks in an open dialog; default: SFB_OPEN_PATHS (Path.PathSeparator-separated). None → cancelled.</summary>
        public static string[] OpenPaths { get; set; } =
            (Environment.GetEnvironmentVariable("SFB_OPEN_PATHS") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>What the user picks in a save dialog; default: SFB_SAVE_PATH. Empty → cancelled.</summary>
        public static string SavePath { get; set; } = Environment.GetEnvironmentVariable("SFB_SAVE_PATH") ?? "";

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            OpenFilePanel(title, directory, new ExtensionFilter[0], multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] picked = OpenPaths ?? new string[0];
            return multiselect ? picked.ToArray() : picked.Take(1).ToArray();
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => SavePath ?? "";
    }
}
