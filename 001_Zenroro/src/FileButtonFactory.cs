/*
 * Singleton that instantiates the file button prefab, picks an icon from the file type and hands
 * the icon, type, name and directory to the prefab's UIFileButton. An unlisted type falls back to
 * the audio icon.
 */
using UnityEngine;

public class FileButtonFactory : MonoBehaviour {
    // singleton pattern
    public static FileButtonFactory Instance { get; private set; }

    public GameObject fileButtonPrefab;
    public Sprite audioIcon;
    public Sprite documentIcon;
    public Sprite imageIcon;
    public Sprite videoIcon;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
        }
        else {
            Instance = this;
        }
    }

    public GameObject CreateFileButton(FileType fileType, string fileName, string directory) {
        // The button is created without a parent; UIFileScrollView then moves it into the list.
        var fileButtonObject = Instantiate(fileButtonPrefab);
        var icon = fileType switch {
            FileType.Audio => audioIcon,
            FileType.Document => documentIcon,
            FileType.Image => imageIcon,
            FileType.Video => videoIcon,
            _ => audioIcon
        };
        fileButtonObject.GetComponent<UIFileButton>().Initialize(icon, fileType, fileName, directory);
        return fileButtonObject;
    }
}
