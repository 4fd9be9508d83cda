using Zenroro.UrlSystem.Runtime.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The JsonProperty names map the server's keys, such as "file-name", onto these properties.
/// </summary>
public record AppVersionInfo(
    [property: JsonProperty("version")] string VersionName,
    [property: JsonProperty("file-name")] string FileName,
    [property: JsonProperty("approx-size")] uint FileSize
)
{
    /// <summary>
    /// Parsed again on every access. A name that is not dotted numbers makes the constructor throw.
    /// </summary>
    public Version Version => new Version(VersionName);
}

public static class UpdateChecker
{
    const string k_getVersionsUrl = "get-mac-version";
    const string k_getFileUrl = "get-mac-file";

    public static async Task<(bool hasUpdates, string targetUrl, Version targetVersion)> CheckForUpdates()
    {
        // Effettua la richiesta per ricevere le versioni disponibili
        using var versionsRequest = UnityWebRequest.Get(Links.GetUrl(k_getVersionsUrl));
        await versionsRequest.SendWebRequest();

        // On a network or HTTP failure the result reads as "no update", so callers cannot tell the
        // two apart.
        if (versionsRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Version check failed to retrieve online versions\n");
            return (false, null, null);
        }

        // Deserializza le versioni e ordina la collezione
        var versions = JsonConvert.DeserializeObject<List<AppVersionInfo>>(versionsRequest.downloadHandler.text);
        // Ascending numeric order, so the last item is the newest. For example, 1.2.10 sorts after
        // 1.2.9, which plain string order would not do.
        versions.Sort((v1, v2) => v1.Version.CompareTo(v2.Version));

        // Controlla se l'applicazione è attualmente aggiornata
        var onlineVersion = versions[versions.Count - 1];

        // Only an exact string match with Application.version counts as up to date. Any other name
        // offers the newest listed version.
        if(onlineVersion.VersionName == Application.version)
        {
            Debug.Log("The application is up to date\n");
            return (false, null, null);
        }

        // Prepara la richiesta di download del file
        string url = Links.GetUrl(k_getFileUrl);
        using var downloadRequest = UnityWebRequest.Get(url);
        downloadRequest.SetRequestHeader("filename", onlineVersion.FileName);

        // Ritorna un updated con l'indirizzo finale del download e la versione
        return (true, url + "?filename=" + onlineVersion.FileName, onlineVersion.Version);
    }
}
