/*
 * Plays audio fetched through FileLoader. OpenFile subscribes to fileLoaded and starts the
 * download, and the handler unsubscribes before it assigns the clip and plays it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DBAudioPlayer : MonoBehaviour, IFileReader {
    [SerializeField] private AudioSource audioSource;

    public void OpenFile(string fileName, FileType fileType, string url) {
        FileLoader.Instance.fileLoaded += OnFileLoaded;
        FileLoader.Instance.LoadFileFromUrl(fileType, url);
    }

    private void OnFileLoaded(UnityWebRequest downloadResponse) {
        FileLoader.Instance.fileLoaded -= OnFileLoaded;
        // The cast holds because FileLoader builds Audio requests with GetAudioClip, whose handler
        // is a DownloadHandlerAudioClip.
        audioSource.clip = ((DownloadHandlerAudioClip)downloadResponse.downloadHandler).audioClip;
        audioSource.Play();
    }

    public void CloseFile() {
        audioSource.Stop();
        audioSource.clip = null;
    }

    private void OnDestroy() {
        CloseFile();
        FileLoader.Instance.fileLoaded -= OnFileLoaded;
    }
}
