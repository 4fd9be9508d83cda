// Stand-in for Unity's UI graphics (Graphic, Image, RawImage, Text, Canvas, CanvasRenderer): they
// hold their state and draw nothing; not Unity.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private float m_alpha = 1f;

        public void SetAlpha(float alpha) => m_alpha = alpha;
        public float GetAlpha() => m_alpha;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private int m_fade;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        /// <summary>Sets the renderer's alpha once the duration has passed in simulated time (at once when inactive); a later fade replaces it.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            int fade = ++m_fade;
            if (duration <= 0f || !gameObject.activeInHierarchy) { canvasRenderer.SetAlpha(alpha); return; }
            // No alpha in between is set; Unity's tween changes it gradually over the duration.
            float end = (ignoreTimeScale ? Time.unscaledTime : Time.time) + duration;
            EngineHost.WhenReady(() => fade != m_fade || this == null || (ignoreTimeScale ? Time.unscaledTime : Time.time) >= end - 1e-4f,
                () => { if (fade == m_fade && this != null) canvasRenderer.SetAlpha(alpha); });
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
