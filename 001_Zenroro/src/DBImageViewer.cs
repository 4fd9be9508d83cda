/*
 * Shows a downloaded image on the board screen. OpenFile subscribes to FileLoader.fileLoaded and
 * starts a texture request. The handler unsubscribes, sizes the screen to the texture's aspect
 * ratio, puts the texture on the renderer's material and shows the screen. CloseFile destroys that
 * texture and hides the screen.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DBImageViewer : MonoBehaviour, IFileReader {
    [SerializeField] private DigitalBoardScreen screen;
    [SerializeField] private GameObject screenRenderer;

    public void OpenFile(string fileName, FileType fileType, string url) {
        FileLoader.Instance.fileLoaded += OnFileLoaded;
        FileLoader.Instance.LoadFileFromUrl(fileType, url);
    }

    private void OnFileLoaded(UnityWebRequest downloadResponse) {
        FileLoader.Instance.fileLoaded -= OnFileLoaded;
        var texture = ((DownloadHandlerTexture)downloadResponse.downloadHandler).texture;
        screen.ResizeScreenRenderer(texture.width, texture.height);
        screenRenderer.GetComponent<Renderer>().material.mainTexture = texture;
        screen.gameObject.SetActive(true);
    }

    public void CloseFile() {
        // Destroying the texture frees the downloaded image before its reference is cleared.
        Destroy(screenRenderer.GetComponent<Renderer>().material.mainTexture);
        screenRenderer.GetComponent<Renderer>().material.mainTexture = null;
        screen.gameObject.SetActive(false);
    }

    private void OnDestroy() {
        CloseFile();
        FileLoader.Instance.fileLoaded -= OnFileLoaded;
    }
}
