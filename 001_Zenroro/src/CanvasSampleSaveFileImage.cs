using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;

    /// <summary>
    /// Builds a 100×100 solid red PNG once, so every save writes the same bytes.
    /// </summary>
    private void Awake()
    {
        int width = 100;
        int height = 100;
        var texture = new Texture2D(width, height, TextureFormat.RGB24, false);

        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                texture.SetPixel(i, j, Color.red);
            }
        }
        texture.Apply();

        // Only the encoded bytes are kept, so the texture is destroyed right after encoding.
        _textureBytes = texture.EncodeToPNG();

        Destroy(texture);
    }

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
        // The default name is "sample" with a png extension. Cancelling returns an empty path, and
        // then nothing is written.
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
