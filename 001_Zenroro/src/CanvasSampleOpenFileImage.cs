using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
    public RawImage output;

    // Called by the EventSystem when the ui gets clicked
    // We want to do this to prevent stealing focus from the dialog when clicking on this button
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        this.GetComponent<Button>().onClick.AddListener(this.OnClick);
    }

    private void OnClick()
    {
        // Arguments are title, start directory, extension filter, and single selection. Cancelling
        // returns an empty array.
        var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
        if (paths.Length > 0)
        {
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        // Waits until the file is read, then replaces the texture with the decoded image.
        var loader = new WWW(url);
        yield return loader;
        output.texture = loader.texture;
    }
}
