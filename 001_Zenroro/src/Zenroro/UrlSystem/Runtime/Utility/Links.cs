/*
 * Keeps a key-to-URL table that is fetched with UnityWebRequest and parsed by Json.NET from a JSON
 * object of strings. Initialize runs before the first scene loads through
 * RuntimeInitializeOnLoadMethod and can be called again. Its completion callback either swaps in
 * the new table and raises OnUrlsLoaded, or logs the error and raises OnUrlsFailed, leaving the
 * previous table in place. GetUrl reads whatever table is current, so callers wait for IsLoaded or
 * OnUrlsLoaded first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenroro.UrlSystem.Runtime.Utility
{
    /// <summary>
    /// The school backend's URL table, key to URL. It downloads itself when the game starts;
    /// Initialize downloads it again.
    /// </summary>
    public static class Links
    {
        /// <summary>
        /// Where the table is served: the stand-in school server on this machine.
        /// </summary>
        public static string TableUrl = "http://127.0.0.1:5080/urls";

        /// <summary>
        /// Starts empty, so GetUrl before the first load logs an error and returns null instead of
        /// throwing.
        /// </summary>
        private static Dictionary<string, string> _urls = new Dictionary<string, string>();

        public static bool IsLoaded { get; private set; }

        public static event Action OnUrlsLoaded;
        public static event Action OnUrlsFailed;

        [RuntimeInitializeOnLoadMethod]
        public static void Initialize()
        {
            // Stays false for the whole reload, and after a failed reload, even though GetUrl
            // still serves the previous table.
            IsLoaded = false;
            UnityWebRequest request = UnityWebRequest.Get(TableUrl);
            request.SendWebRequest().completed += _ =>
            {
                // Stays null for a failed request, unreadable JSON or a body of literal null, so
                // every failure reaches the one branch below.
                Dictionary<string, string> urls = null;
                if (request.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        urls = JsonConvert.DeserializeObject<Dictionary<string, string>>(request.downloadHandler.text);
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError($"URL table unreadable: {e.Message}\n");
                    }
                }
                // Read before Dispose. For unreadable JSON the request itself succeeded, so error
                // is null and the failure message ends empty.
                string error = request.error;
                request.Dispose();

                if (urls == null)
                {
                    Debug.LogError($"URL table not loaded from {TableUrl}: {error}\n");
                    OnUrlsFailed?.Invoke();
                    return;
                }

                // The table is replaced whole, not merged, so keys missing from the new download
                // stop resolving.
                _urls = urls;
                IsLoaded = true;
                Debug.Log($"URL table loaded: {_urls.Count} links\n");
                OnUrlsLoaded?.Invoke();
            };
        }

        public static string GetUrl(string key)
        {
            if (_urls.TryGetValue(key, out string url)) return url;
            Debug.LogError($"No URL for key '{key}'\n");
            return null;
        }
    }
}
