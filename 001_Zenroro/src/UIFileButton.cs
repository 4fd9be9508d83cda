/*
 * One entry in the file list. Initialize stores the file's icon, type, name and directory and sets
 * the button's image and label. Selecting the entry shows the shared open and download buttons and
 * wires them to this file. Deselecting hides them and removes all their listeners, so only the
 * selected entry acts. Both actions build the URL from dowloandUrlPublic, a fixed folder prefix
 * and the directory.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFileButton : MonoBehaviour, ISelectHandler, IDeselectHandler {
    public URLs urls;
    [SerializeField] private Button openFileButton;
    [SerializeField] private Button downloadFileButton;

    private Sprite icon;
    private FileType fileType;
    private string fileName;
    private string directory;
    private Button button;
    private Callbacks callbacks;

    public void Initialize(Sprite icon, FileType fileType, string fileName, string directory) {
        this.icon = icon;
        this.fileType = fileType;
        this.fileName = fileName;
        this.directory = directory;

        button = GetComponent<Button>();
        button.GetComponent<Image>().sprite = icon;
        // The label drops the extension, so lesson.pdf shows as lesson.
        button.GetComponentInChildren<TextMeshProUGUI>().text = System.IO.Path.GetFileNameWithoutExtension(fileName);
        callbacks = CallbackContainer.Instance.callbacks;
    }

    private void OnDestroy() {
        if (button != null) {
            button.onClick.RemoveAllListeners();
        }
    }

    public void OnSelect(BaseEventData eventData) {
        openFileButton.gameObject.SetActive(true);
        downloadFileButton.gameObject.SetActive(true);
        // Listeners are added on every select; OnDeselect clears them, so the buttons act only for
        // the entry selected last.
        openFileButton.GetComponent<Button>().onClick.AddListener(() => OpenFile());
        downloadFileButton.GetComponent<Button>().onClick.AddListener(() => DownloadFile());
    }

    public void OnDeselect(BaseEventData eventData) {
        openFileButton.gameObject.SetActive(false);
        downloadFileButton.gameObject.SetActive(false);
        openFileButton.GetComponent<Button>().onClick.RemoveAllListeners();
        downloadFileButton.GetComponent<Button>().onClick.RemoveAllListeners();
    }

    private void OpenFile() {
        // While FileLoader is busy the request is only logged and dropped, so a second file cannot
        // start during a download.
        if (!FileLoader.Instance.isBusy) {
            DigitalBoardMediaHandler.Instance.OpenFileFromUrl(
                urls.dowloandUrlPublic + "materialeLIM/" + directory, fileName, fileType);
        }
        else {
            Debug.Log("There is already a file loading");
        }
    }

    private void DownloadFile() {
        FileDownloader.Instance.DownloadFile(urls.dowloandUrlPublic + "materialeLIM/" + directory);
    }
}
