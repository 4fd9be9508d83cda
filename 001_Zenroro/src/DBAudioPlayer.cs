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
        var x = (DownloadHandlerAudioClip)downloadResponse.downloadHandler;
        audioSource.clip = x.audioClip;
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
