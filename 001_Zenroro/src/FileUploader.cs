/*
 * Lets the user pick a local file and upload it. OpenFileBrowser builds one dialog filter for each
 * entry in the TypeExtensionDictionary and starts the upload coroutine if a file was chosen. The
 * coroutine checks the extension against FileExtension and takes the target folder from the
 * dictionary entry that lists that extension. It then posts the bytes, name and path as a form to
 * uploadUrl and logs the server's reply or the error.
 */
using System.Collections;
using System.IO;
using System.Linq;
using SFB;
using UnityEngine;
using UnityEngine.Networking;

public class FileUploader : MonoBehaviour {
    [SerializeField] private URLs urls;
    [SerializeField] private TypeExtensionDictionary dictionary;
    private string selectedFilePath;

    public void OpenFileBrowser() {
        var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

        var extensionFilters = new System.Collections.Generic.List<ExtensionFilter>();

        foreach (var format in dictionary.typeExtensions) {
            // Each filter is labelled with its file type and lists that type's extensions in
            // lowercase, for example jpg under Image.
            extensionFilters.Add(new ExtensionFilter(
                format.type.ToString() + " ",
                format.extensions.Select(e => e.ToString().ToLower()).ToArray()
            ));
        }

        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", path, extensionFilters.ToArray(), false);

        selectedFilePath = paths.Length > 0 ? paths[0] : "";

        if (!string.IsNullOrEmpty(selectedFilePath)) {
            StartCoroutine(UploadFileCoroutine());
        }
    }

    private IEnumerator UploadFileCoroutine() {
        var fileExtension = Path.GetExtension(selectedFilePath).ToLower();
        // The parse ignores case once the dot is trimmed, so .jpg matches Jpg; any name that is
        // not in FileExtension stops the upload.
        if (!IsValidExtension(fileExtension, out var extensionFromString)) {
            Debug.LogError("Invalid file extension. Only .mp4, .mp3, .wma, .jpg, .pdf are allowed.");
            yield break;
        }

        // When no entry lists the extension, Find returns a default entry whose folderName is
        // null, so the fallback gives an empty folder.
        var folderName = dictionary.typeExtensions
            .Find(d => d.extensions.Contains(extensionFromString)).folderName ?? "";
        
        Debug.Log($"{folderName}");

        var fileBytes = File.ReadAllBytes(selectedFilePath);

        var form = new WWWForm();
        form.AddBinaryData("item", fileBytes);
        form.AddField("name", Path.GetFileName(selectedFilePath));
        form.AddField("path", "materialeLIM/" + folderName);

        var request = UnityWebRequest.Post(urls.uploadUrl, form);
        var response = request.SendWebRequest();
        while (!response.isDone) {
            Debug.Log($"Uploading... {request.uploadProgress}\n");
            yield return null;
        }

        if (request.result != UnityWebRequest.Result.Success) {
            Debug.LogError($"WebRequestFailedException: There was a problem with the web request\nError: {request.error}\n");
            yield break;
        }

        Debug.Log(request.downloadHandler?.text);
    }

    private bool IsValidExtension(string extension, out FileExtension extensionFromString) {
        return System.Enum.TryParse(extension.TrimStart('.'), true, out extensionFromString);
    }
}
