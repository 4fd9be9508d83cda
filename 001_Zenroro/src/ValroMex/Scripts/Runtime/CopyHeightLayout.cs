/*
 * Keeps the LayoutElement's preferred height at targetToCopy's height plus _padding, updating
 * every frame and on size change, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValroMex.Scripts.Runtime
{
    [ExecuteAlways, RequireComponent(typeof(LayoutElement))]
    public class CopyHeightLayout : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private RectTransform targetToCopy;

        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private int _padding;

        private void Update()
        {
            SetLayoutVertical();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetLayoutVertical();
            base.OnRectTransformDimensionsChange();
        }

        public void SetLayoutHorizontal()
        {
        }

        public void SetLayoutVertical()
        {
            if (!_layoutElement || !targetToCopy) return;

            // For example, a target 120 high with padding 16 gives 136; nothing changes until both
            // references are set.
            _layoutElement.preferredHeight = targetToCopy.rect.height + _padding;
        }
    }
}
