/*
 * Marks a UI object as a slot for dragged instrument images: a drop sends the image back under
 * this object's first child when the drag ends, and drop containers advance the tutorial.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    public class ImageDrop : MonoBehaviour, IDropHandler
    {
        [SerializeField]
        private bool isDropContainer;
        
        public void OnDrop(PointerEventData eventData)
        {
            if (eventData.pointerDrag == null) return;
            var imageDrag = eventData.pointerDrag.GetComponent<ImageDrag>();
            if (!imageDrag) return; //not a right element
        
            // Needs at least one child; because OnDrop runs before the drag's OnEndDrag, the image
            // is reparented here rather than to its old parent.
            imageDrag.PreviousParent = transform.GetChild(0).transform;

            if (isDropContainer && GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
            {
                GameStateManager.UpdateTutorial();
            }
        }
    }
}
