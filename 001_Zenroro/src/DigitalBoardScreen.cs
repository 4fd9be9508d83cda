/*
 * Fits the media renderer child to a source's aspect ratio, inside a frame whose width is the
 * letterboxing child's X scale.
 */
using UnityEngine;

public class DigitalBoardScreen : MonoBehaviour {
    private GameObject letterboxing;
    private GameObject screenRenderer;
    private float maxWidth;

    private void Start() {
        gameObject.SetActive(false);
        // Children are read by index, so the letterboxing child must stay first and the renderer
        // second.
        letterboxing = transform.GetChild(0).gameObject;
        screenRenderer = transform.GetChild(1).gameObject;
        maxWidth = letterboxing.transform.localScale.x;
    }

    /// <summary>
    /// Example with maxWidth 1.78: a 4:3 image gives 1.33, which fits, so X becomes 1.33; a 2.4:1
    /// video exceeds the limit, giving X 1.78 and Z 1.78/2.4 ≈ 0.74.
    /// </summary>
    public void ResizeScreenRenderer(float width, float height) {
        var aspectRatio = width / height;
        if (aspectRatio <= maxWidth) {
            screenRenderer.transform.localScale = new Vector3(
                aspectRatio, 1f, 1f);
        }
        else {
            screenRenderer.transform.localScale = new Vector3(
                maxWidth, 1f, maxWidth / aspectRatio);
        }
    }

    public void ResetScreenRenderer() {
        screenRenderer.transform.localScale = Vector3.one;
    }
}
