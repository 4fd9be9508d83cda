/*
 * Turns left-button presses and releases on a tile into OnTileDown and OnTileUp events carrying
 * the tile. It also holds the tile's note, the IsGoingUp animation flag and the glitter transform
 * that PianoPlayer uses.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles
{
    public class
        PianoTile : MonoBehaviour, IPointerDownHandler,
            IPointerUpHandler
    {
        public NoteType Note;

        /// <summary>
        /// Eighteen notes numbered 0 to 17; PianoPlayer uses the value as an index into its clip
        /// list.
        /// </summary>
        public enum NoteType
        {
            Do1 = 0,
            DoD,
            Re,
            ReD,
            Mi,
            Fa,
            FaD,
            Sol,
            SolD,
            La,
            LaD,
            Si,
            Do2,
            DoD2,
            Re2,
            ReD2,
            Mi2,
            Fa2
        }

        [HideInInspector] public bool IsGoingUp;

        [HideInInspector] public Transform glitterPos;

        public event
            Action<PianoTile>
            OnTileDown;

        public event
            Action<PianoTile>
            OnTileUp;

        private void Start()
        {
            // Takes the last child as the glitter, so a tile needs at least one child object.
            glitterPos = transform.GetChild(transform.childCount - 1);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Right and middle clicks are ignored, so only the left button plays notes.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            OnTileDown?.Invoke(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            OnTileUp?.Invoke(this);
        }
    }
}
