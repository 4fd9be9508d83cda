/*
 * Singleton that saves a remote file locally. DownloadFile stores the URL and opens a save dialog
 * in the user's Documents folder, with the suggested name and extension taken from the URL. If a
 * path is chosen, a coroutine streams the response into that file and logs either success or the
 * error.
 */
using System.Collections;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.Networking;

public class FileDownloader : MonoBehaviour {
    // singleton pattern
    public static FileDownloader Instance { get; private set; }

    private string downloadFileUrl;
    private string selectedDownloadPath;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
        }
        else {
            Instance = this;
        }
    }

    public void DownloadFile(string downloadUrl) {
        downloadFileUrl = downloadUrl;
        OpenFileBrowser();
    }

    private void OpenFileBrowser() {
        var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        selectedDownloadPath = StandaloneFileBrowser.SaveFilePanel(
            "Download File",
            path,
            Path.GetFileNameWithoutExtension(downloadFileUrl),
            Path.GetExtension(downloadFileUrl).Remove(0, 1)
        );

        // An empty path, as when no file is chosen, starts no download.
        if (!string.IsNullOrEmpty(selectedDownloadPath)) {
            StartCoroutine(DownloadFileCoroutine());
        }
    }

    private IEnumerator DownloadFileCoroutine() {
        Debug.Log(downloadFileUrl);
        var request = UnityWebRequest.Get(downloadFileUrl);
        // DownloadHandlerFile writes the bytes to disk as they arrive instead of keeping them in
        // memory.
        request.downloadHandler = new DownloadHandlerFile(selectedDownloadPath);
        var response = request.SendWebRequest();
        while (!response.isDone) {
            Debug.Log($"Downloading... {request.downloadProgress}\n");
            yield return null;
        }

        if (request.result != UnityWebRequest.Result.Success) {
            Debug.LogError($"WebRequestFailedException: There was a problem with the web request\nError: {request.error}\n");
            yield break;
        }

        Debug.Log($"Successfully saved at : {selectedDownloadPath}\n");
    }
}
