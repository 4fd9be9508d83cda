/*
 * On a button click, fetches the file list of one remote folder and passes the JSON to the scroll
 * view. The folder is sent as a query parameter on downloadUrl. On success it raises UI code 2
 * before the view is rebuilt, and on failure it only logs.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FileDataLoader : MonoBehaviour {
    private Button button;
    [SerializeField] private string remoteRelativePath;

    [SerializeField] private URLs urls;

    [SerializeField] private UIFileScrollView scrollView;

    // Kept so OnDestroy removes the same listener that Start added.
    private UnityEngine.Events.UnityAction loadListener;

    private void Start() {
        button = GetComponent<Button>();
        // The lambda reads the field each time it runs, so a path changed after Start still takes
        // effect.
        loadListener = () => LoadFileData(remoteRelativePath);
        button.onClick.AddListener(loadListener);
    }

    private void OnDestroy() {
        if (button != null) {
            button.onClick.RemoveListener(loadListener);
        }
    }

    public void LoadFileData(string remoteRelativePath) {
        StartCoroutine(LoadFileDataCoroutine(remoteRelativePath));
    }

    private IEnumerator LoadFileDataCoroutine(string remoteRelativePath) {
        // For example, the folder images produces the request downloadUrl?folder=images.
        var request = UnityWebRequest.Get(urls.downloadUrl + "?folder=" + remoteRelativePath);
        var response = request.SendWebRequest();
        // The loop only logs progress each frame; the result is checked once the request is done.
        while (!response.isDone) {
            Debug.Log($"Downloading... {request.downloadProgress}\n");
            yield return null;
        }

        if (request.result != UnityWebRequest.Result.Success) {
            Debug.LogError($"WebRequestFailedException: There was a problem with the web request\nError: {request.error}\n");
            yield break;
        }

        CallbackContainer.Instance.callbacks.InvokeCallbackEventUI(2);
        scrollView.CreateFileDataView(request.downloadHandler?.text, remoteRelativePath);
    }
}
