using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private string _data = "Example text created by StandaloneFileBrowser";

    // Called by the EventSystem when the ui gets clicked
    // We want to do this to prevent stealing focus from the dialog when clicking on this button
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        this.GetComponent<Button>().onClick.AddListener(this.OnClick);
    }

    public void OnClick()
    {
        // Suggests "sample.txt". An empty path means the dialog was cancelled.
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        if (!string.IsNullOrEmpty(path))
        {
            // Overwrites any existing file at the chosen path.
            File.WriteAllText(path, _data);
        }
    }
}
