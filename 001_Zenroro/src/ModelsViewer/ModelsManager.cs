/*
 * Keeps one shared list of downloadable 3D models. Init creates the single instance, and
 * RetrieveModelsList fetches a JSON array of file names from the "get-models" link. Each name is
 * stored under a capitalised display name, and listeners are then notified. DownloadGlbAsync maps
 * a display name back to its file name and returns the .glb bytes, or null on an unknown id or
 * HTTP failure.
 */
using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ModelsViewer
{
    /// <summary>
    /// Singleton class that handles the models database
    /// </summary>
    public class ModelsManager
    {
        public static ModelsManager Singleton { get; private set; }
        public event Action OnModelsDatabaseLoaded;
        /// <summary>
        /// Keys are ClearName output and values are the raw server names. When two names clean to
        /// the same key, TryAdd keeps the first.
        /// </summary>
        public Dictionary<string, string> ModelsDatabase = new Dictionary<string, string>();

        #region Settings
        /// <summary>
        /// The same link serves as the list endpoint and as the base path for model files.
        /// </summary>
        private const string k_getModelsKey = "get-models"; 
        #endregion

        #region Initialization
        public static void Init()
        {
            //return if already initialized
            if (Singleton != null) return;

            Singleton = new ModelsManager();
        }

        ~ModelsManager()
        {
            Singleton = null;
        }

        public async Task<bool> RetrieveModelsList()
        {
            var url = Links.GetUrl(k_getModelsKey);
            var client = new HttpClient();
            var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                Debug.LogError($"Failed to retrieve the models database:\n{response.RequestMessage}\n");
                return false;
            }

            // Entries are added to whatever is already stored, so a second fetch does not remove
            // old names.
            foreach (var name in JsonConvert.DeserializeObject<string[]>(await response.Content.ReadAsStringAsync()))
                ModelsDatabase.TryAdd(ClearName(name), name);

            // Raised after every successful fetch, including repeat ones.
            OnModelsDatabaseLoaded?.Invoke();

            return true;
        } 

        public async Task<byte[]> DownloadGlbAsync(string id)
        {
            if (!ModelsDatabase.TryGetValue(id, out string value))
            {
                Debug.LogWarning($"No glb with id '{id}' was found\n");
                return null;
            }

            // The raw name "chair_01" resolves to the list URL followed by "/chair_01.glb".
            var url = Links.GetUrl(k_getModelsKey) + "/" + value + ".glb";
            var client = new HttpClient();
            var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                Debug.LogError($"Failed to retrieve the models database:\n{response.RequestMessage}\n");
                return null;
            }

            return await response.Content.ReadAsByteArrayAsync();
        }
        #endregion

        /// <summary>
        /// Splits on underscores and hyphens, capitalises the first letter of each part and joins
        /// the parts with no separator: "red_sports-car" becomes "RedSportsCar". An empty part,
        /// from a doubled or leading separator, makes word[0] throw.
        /// </summary>
        string ClearName(string name)
        {
            string toBeReturned = string.Empty;

            foreach (var word in name.Split('_', '-'))
                toBeReturned += $"{word[0].ToString().ToUpperInvariant()}{word[1..]}";

            return toBeReturned;
        }
    } 
}
