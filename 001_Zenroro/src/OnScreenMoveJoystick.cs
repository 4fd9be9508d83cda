using UnityEngine;
using UnityEngine.InputSystem;

public class OnScreenMoveJoystick : MonoBehaviour
{
    RectTransform myRectTransform;
    void Start()
    {
        myRectTransform = GetComponent<RectTransform>();

    }

    //this method should be attached to either the OnMouseDown() or the OnDragStart() methods of an eventoTrigger
    //attach that eventtrigger to the joystick's parent
    public void GetMousePos()
    {
        // Reads the pointer used last, a touch or the mouse.
        Vector2 mousePos = Pointer.current.position.ReadValue();
        myRectTransform.anchoredPosition = ScreenPointToAnchoredPosition(mousePos);
    }

    //takes the mouse position and converts it to the corresponding anchored position
    Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        Vector2 localPoint= Vector2.zero;
        // Camera.main is passed, so this fits a canvas drawn by a camera; it returns zero when the
        // point cannot be mapped.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(myRectTransform, screenPosition, Camera.main, out localPoint))
        {
            Vector2 pivotOffset = myRectTransform.pivot * myRectTransform.sizeDelta;
            //Changes the anchored position from the parent's bottom-left corner to its pivot
            return localPoint - (myRectTransform.GetChild(0).GetComponent<RectTransform>().anchorMax) * myRectTransform.sizeDelta + pivotOffset;
        }
        return Vector2.zero;
    }

}
