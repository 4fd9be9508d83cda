/*
 * Keeps this RectTransform as large as the target plus a margin. The vertical size is refreshed
 * every frame and on resize, while the horizontal size changes only when Unity's layout system
 * calls SetLayoutHorizontal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Sets the size of the Layout Root (this component) to be match the target.
/// </summary>
[ExecuteAlways]
public class CopySizeLayout : UIBehaviour, ILayoutSelfController
{
    [SerializeField] private RectTransform targetToCopy;
    [SerializeField] private RectOffset margin;
    [SerializeField] [ReadOnly] private RectTransform _rectTransform;

    protected override void OnRectTransformDimensionsChange()
    {
        SetLayoutVertical();
    }

    void Update()
    {
        SetLayoutVertical();
    }

    public void SetLayoutHorizontal()
    {
        if (!targetToCopy) { return; }
        // A target 200 wide with left and right padding of 10 each gives a width of 220; with no
        // target nothing changes.
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetToCopy.sizeDelta.x + margin.horizontal);
    }

    public void SetLayoutVertical()
    {
        if (!targetToCopy) { return; }
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetToCopy.sizeDelta.y + margin.vertical);
    }
}
