using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
{
    public Text output;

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
        // An empty filter allows any file type, and true allows multi-selection.
        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var uri = new List<string>(paths.Length);
            for (int i = 0; i < paths.Length; ++i)
            {
                uri.Add(new System.Uri(paths[i]).AbsoluteUri);
            }
            StartCoroutine(OutputRoutine(uri.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr)
    {
        string outputText = "";
        // Files load one after another, and their texts are joined with no separator. The label
        // updates only after all of them are read.
        for (var i = 0; i < urlArr.Length; ++i)
        {
            var loader = new WWW(urlArr[i]);
            yield return loader;
            outputText += loader.text;
        }
        output.text = outputText;
    }
}
