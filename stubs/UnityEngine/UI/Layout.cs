// Stand-in for Unity's UI layout types, RectOffset and RectTransformUtility; not Unity. Layout is
// not computed (nothing is drawn): the components hold their settings.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    /// <summary>Plain, as for a screen-space overlay canvas: a screen point is the world point on the rect's plane (the camera is not used).</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 normal = rect.rotation * Vector3.forward, origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            float facing = Vector3.Dot(normal, Vector3.forward);
            worldPoint = Vector3.zero;
            if (Mathf.Abs(facing) < 1e-6f) return false;
            worldPoint = origin + Vector3.forward * (Vector3.Dot(normal, rect.position - origin) / facing);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            bool hit = ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world);
            localPoint = hit ? (Vector2)rect.InverseTransformPoint(world) : Vector2.zero;
            return hit;
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f), m_Spacing;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredHeight = -1f;

        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No-op: the stand-in computes no layout.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
