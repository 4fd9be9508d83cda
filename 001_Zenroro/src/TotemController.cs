/*
 * Applies one downloaded totem entry to a scene totem. The title and body are copied into its
 * InfoPoint at once, while the image URL is downloaded as a texture and shown later as one sprite
 * on both images.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;

public class TotemController : MonoBehaviour
{
    /// <summary>
    /// Matched exactly against the downloaded entries' ids.
    /// </summary>
    public string id;

    public Image image1;
    public Image image2;
    public InfoPoint infoPoint;

    public void SetupTotem(TotemInfoDownloader.Totem totem)
    {
        // The coroutine finishes later, so the text is updated before the image arrives.
        StartCoroutine(LoadImage(totem.image));
        
        infoPoint.SetupInfo(totem.title, totem.body);
        FindObjectOfType<InfoVideoManager>();
    }

    IEnumerator LoadImage(string imageUrl)
    {
        using (UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(imageUrl))
        {
            yield return imageRequest.SendWebRequest();

            // Any failed request (connection, HTTP or undecodable image) keeps the current sprites.
            if (imageRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(imageRequest.error);
            }
            else
            {
                Texture2D imageTexture = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
                // The rectangle covers the whole texture, and the pivot is at its centre.
                Sprite imageSprite = Sprite.Create(imageTexture, new Rect(0, 0, imageTexture.width, imageTexture.height), new Vector2(0.5f, 0.5f));
                image1.sprite = imageSprite;
                image2.sprite = imageSprite;
            }
        }
    }
}
