/*
 * Singleton that downloads a file with the request type its FileType needs and sends the finished
 * request through fileLoaded. isBusy stays true while a download runs, and UIFileButton checks it
 * before it opens another file. Failures are only logged, so subscribers get no call and stay
 * subscribed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class FileLoader : MonoBehaviour {
    // singleton pattern
    public static FileLoader Instance { get; private set; }

    [HideInInspector] public bool isBusy;

    /// <summary>
    /// Every subscriber receives each successful request, which is why the readers unsubscribe
    /// inside their handlers.
    /// </summary>
    public Action<UnityWebRequest> fileLoaded;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
        }
        else {
            Instance = this;
        }
    }

    public void LoadFileFromUrl(FileType fileType, string url) {
        StartCoroutine(LoadFileCoroutine(fileType, url));
    }

    private IEnumerator LoadFileCoroutine(FileType fileType, string url) {
        isBusy = true;
        // Audio is requested as MPEG and images as readable textures; Document, Video and any
        // other type use a plain GET.
        var request = fileType switch {
            FileType.Audio => UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG),
            FileType.Document => UnityWebRequest.Get(url),
            FileType.Image => UnityWebRequestTexture.GetTexture(url, true),
            _ => UnityWebRequest.Get(url)
        };
        
        var response = request.SendWebRequest();
        while (!response.isDone) {
            Debug.Log($"Downloading... {request.downloadProgress}\n");
            yield return null;
        }

        if (request.result != UnityWebRequest.Result.Success) {
            Debug.LogError($"WebRequestFailedException: There was a problem with the web request\nError: {request.error}\n");
        }
        else {
            fileLoaded?.Invoke(request);
        }

        isBusy = false;
    }
}
