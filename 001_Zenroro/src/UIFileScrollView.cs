/*
 * Rebuilds the file list from a folder listing. Existing buttons are destroyed, the JSON is
 * parsed, and one button per entry is created and placed in the viewport. Disabling the view
 * clears it as well.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class UIFileScrollView : MonoBehaviour {
    [SerializeField] private Transform scrollViewportContainer;
    [SerializeField] private TypeExtensionDictionary dictionary;
    private bool isViewPopulated;

    private void Start() {
    }

    private void OnDisable() {
        DisposeFileDataView();
    }

    private void OnDestroy() {
    }

    public void CreateFileDataView(string json, string folderName) {
        if (isViewPopulated) {
            DisposeFileDataView();
        }

        var content = JsonConvert.DeserializeObject<FileData>(json);
        var i = 0;
        foreach (var jsonResponseFile in content.jsonResponseFiles) {
            // The type comes from the dictionary entry whose folderName equals the requested
            // folder; with no match, Find returns a default entry whose type is the enum's default
            // value.
            var fileType = dictionary.typeExtensions.Find(x => x.folderName == folderName).type;
            var newFileButton = FileButtonFactory.Instance.CreateFileButton(fileType, Path.GetFileName(jsonResponseFile),
                folderName + jsonResponseFile);
            // SetParent keeps the world transform by default, so the scale and position are reset
            // afterward to fit the layout.
            newFileButton.GetComponent<RectTransform>().SetParent(scrollViewportContainer);
            newFileButton.GetComponent<RectTransform>().localScale = Vector3.one;
            newFileButton.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            i++;
        }

        isViewPopulated = true;
    }

    private void DisposeFileDataView() {
        foreach (Transform child in scrollViewportContainer.transform) {
            Destroy(child.gameObject);
        }

        isViewPopulated = false;
    }
}
