/*
 * Lets an instrument image be dragged across the UI and shows its name in a shared label on hover,
 * with sound cues from GuesserStages for pick-up, drop and hover. OnBeginDrag records the current
 * parent, lifts the image to the root and turns its raycasts off, and OnEndDrag puts it back under
 * PreviousParent. A drop target can replace PreviousParent while the drag is under way, and that
 * is how an image moves to a new slot. The image's raycast flag is the state that tells OnEndDrag
 * whether a drag was really started.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    /// <summary>
    /// Draggable instrument image; every handler but OnEndDrag ignores input unless the lab game is
    /// Running or in Tutorial.
    /// </summary>
    public class ImageDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        /// <summary>
        /// Parent the image returns to on OnEndDrag; it is set in OnBeginDrag and may be
        /// overwritten by ImageDrop.OnDrop, which Unity's event system calls before OnEndDrag.
        /// </summary>
        [HideInInspector]
        public Transform PreviousParent;
        [HideInInspector]
        public string InstrumentName;
    
        [SerializeField]
        private GuesserStages guesserGame;
    
        private RectTransform rect;
        private Image image;

        /// <summary>
        /// Caches the components in Start, so the pointer handlers rely on Start having already
        /// run.
        /// </summary>
        private void Start()
        {
            rect = GetComponent<RectTransform>();
            image = GetComponent<Image>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (GameStateManager.GameTimeScale != GameStateManager.GameTS.Running && GameStateManager.GameTimeScale != GameStateManager.GameTS.Tutorial) return;
            // Converts the screen pointer position to a world point on the image's plane; if there
            // is no hit, the image stays where it is for that frame.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, eventData.position,
                    eventData.pressEventCamera, out var worldPoint))
            {
                rect.position = worldPoint;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (GameStateManager.GameTimeScale != GameStateManager.GameTS.Running && GameStateManager.GameTimeScale != GameStateManager.GameTS.Tutorial) return;
            guesserGame.PlayPickUp();
            // Recorded before the reparenting, and moving to the root keeps the dragged image
            // above sibling UI while it moves.
            PreviousParent = transform.parent;
            transform.SetParent(transform.root);
            // With raycasts off, the pointer reaches the drop target under the image instead of
            // the image itself, so OnDrop can fire there.
            DeactivateRaycast();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Only a drag OnBeginDrag started (raycasts off) is ended, whatever the state is now, so
            // a pause or stop during the drag never leaves the image on the root.
            if (image.raycastTarget) return;
            guesserGame.PlayDrop();
            transform.SetParent(PreviousParent);
            ActivateRaycast();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (GameStateManager.GameTimeScale != GameStateManager.GameTS.Running && GameStateManager.GameTimeScale != GameStateManager.GameTS.Tutorial) return;
            guesserGame.PlayHover();
            // Passing true includes inactive children, so the text is found even while the
            // container is hidden.
            guesserGame.InstrumentNameContainer.GetComponentInChildren<TMPro.TMP_Text>(true).text = InstrumentName;
            guesserGame.InstrumentNameContainer.SetActive(true);
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, eventData.position,
                    eventData.pressEventCamera, out var worldPoint))
            {
                guesserGame.InstrumentNameContainer.transform.position = worldPoint;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (GameStateManager.GameTimeScale != GameStateManager.GameTS.Running && GameStateManager.GameTimeScale != GameStateManager.GameTS.Tutorial) return;
            guesserGame.InstrumentNameContainer.SetActive(false);
        }

        private void DeactivateRaycast() { image.raycastTarget = false; }
        private void ActivateRaycast()   { image.raycastTarget = true; }
    }
}
