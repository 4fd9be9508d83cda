/*
 * Sets this element's height to the canvas height minus targetToCopy's height, every frame and on
 * its own size change, in edit mode too. Width is left alone, and SetLayoutVertical does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValroMex.Scripts.Runtime
{
    [ExecuteAlways]
    public class BottomStratchLayout : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private RectTransform targetToCopy;

        [SerializeField, ReadOnly] private RectTransform _rectTransform;
        [SerializeField, ReadOnly] private Canvas _canvas;

        protected override void OnRectTransformDimensionsChange()
        {
            SetLayoutHorizontal();
        }

        private void Update()
        {
            SetLayoutHorizontal();
        }

        public void SetLayoutHorizontal()
        {
            if (!targetToCopy) return;

            RectTransform _canvasRectTransform = _canvas.GetComponent<RectTransform>();
            // For example, a canvas 1080 high and a target 200 high give 880; _canvas and
            // _rectTransform must be set in the Inspector.
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                _canvasRectTransform.rect.height - targetToCopy.rect.height);
        }

        public void SetLayoutVertical()
        {
        }
    }
}
