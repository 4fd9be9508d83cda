/*
 * Plays a note and animates a tile's press and release in response to each PianoTile's pointer
 * events. OnEnable subscribes TileDown and TileUp to every tile and exposes the tiles and clips
 * through Tiles and Notes; OnDisable removes the handlers. TileDown plays the clip chosen by the
 * tile's note and flashes its glitter. It then rotates the tile down frame by frame. TileUp
 * rotates it back, and the tile's IsGoingUp flag lets a release interrupt a press. Both act only
 * while the game state is Running or Tutorial.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;
using UnityEngine;


namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles
{
    public class PianoPlayer : MonoBehaviour
    {
        [SerializeField] [Space(10)] private List<PianoTile> pianoTiles = new List<PianoTile>();

        [SerializeField] private List<AudioClip> keys = new List<AudioClip>();

        /// <summary>
        /// GetTileAction points Tiles and Notes at the same list objects as pianoTiles and keys.
        /// </summary>
        [HideInInspector] public List<PianoTile> Tiles =
            new List<PianoTile>();

        [HideInInspector] public List<AudioClip> Notes =
            new List<AudioClip>();

        private AudioSource pianoSource;

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so disabling and re-enabling leaves one
            // handler per tile.
            GetTileAction();
        }


        private void OnDisable()
        {
            foreach (var tile in pianoTiles)
                tile.OnTileDown -= TileDown;

            foreach (var tile in pianoTiles)
                tile.OnTileUp -= TileUp;
        }

        public void GetTileAction()
        {
            pianoSource = GetComponent<AudioSource>();
            Notes = keys;
            Tiles = pianoTiles;

            foreach (var tile in pianoTiles)
                tile.OnTileDown += TileDown;

            foreach (var tile in pianoTiles)
                tile.OnTileUp += TileUp;
        }

        public async void TileDown(PianoTile tile)
        {
            // Keys respond only while the game runs or in the tutorial.
            if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Running || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
            {
                // The enum value is the index into keys, so keys must follow NoteType's order; Re
                // (2) plays keys[2].
                pianoSource.PlayOneShot(keys[(int)tile.Note]);
                PlayGlitter(tile);

                // rotLerp grows by 5 per second, and Mathf.Lerp clamps it to 1, so the tile
                // reaches 2.8 degrees in about 0.2 s and the loop ends.
                var curLerpRot = 0f;
                var lastLerpRot = 0f;
                const float maxLerp = 2.8f;
                var rotLerp = 0f;

                while (curLerpRot < maxLerp)
                {
                    if (!tile) return;
                    // A release has taken over the tile, so the press animation stops where it is.
                    if (tile.IsGoingUp) return;

                    rotLerp += Time.deltaTime * 5;
                    curLerpRot = Mathf.Lerp(lastLerpRot, maxLerp, rotLerp);
                    tile.gameObject.transform.eulerAngles = new Vector3(curLerpRot, 0, 0);

                    await Task.Yield();
                }

                // In challenge or tutorial the key springs back by itself; in free mode it stays
                // down until the pointer is released.
                if (MemoryTilesUIManager.IsChallengeActive || GameStateManager.GameTimeScale ==
                    GameStateManager.GameTS.Tutorial) TileUp(tile);
            }
        }


        public async void TileUp(PianoTile tile)
        {
            // IsGoingUp blocks a second release from starting another animation on the same tile.
            if (!tile.IsGoingUp && (GameStateManager.GameTimeScale == GameStateManager.GameTS.Running || GameStateManager.GameTimeScale ==
                    GameStateManager.GameTS.Tutorial))
            {
                tile.IsGoingUp = true;
                var lastLerpRot = 0f;
                const float maxLerp = 2.8f;
                // Always starts from 2.8 degrees, whatever the tile's angle was; at 7 per second
                // it returns to 0 in about 0.14 s.
                var curLerpRot = 2.8f;
                var rotLerp = 0f;

                while (curLerpRot > lastLerpRot)
                {
                    if (!tile) return;

                    rotLerp += Time.deltaTime * 7;
                    curLerpRot = Mathf.Lerp(maxLerp, lastLerpRot, rotLerp);
                    tile.gameObject.transform.eulerAngles = new Vector3(curLerpRot, 0, 0);

                    await Task.Yield();
                }

                // Cleared only after reaching 0, so a press during the return is cut short by the
                // check in TileDown.
                tile.IsGoingUp = false;
            }
        }

        private async void PlayGlitter(PianoTile _tile)
        {
            // glitterPos is the tile's last child, found in PianoTile.Start; the effect is hidden
            // again after one second.
            _tile.glitterPos.gameObject.SetActive(true);
            await new WaitForSeconds(1f);
            _tile.glitterPos
                .gameObject
                .SetActive(
                    false
                );
        }
    }
}
