/*
 * Runs a memory round on a piano. It plays back a growing sequence of tiles, each with its sound,
 * a highlight material and a short tilt animation, and then checks the player's presses against
 * that sequence. PlayRandomNote replays tilesToPlay and notesToPlay, adds one random tile, and
 * hands control to the player by enabling the PianoPlayer and setting playersTurn. CheckIfValidKey
 * then moves toPlayIndex through the sequence and either starts the next round or ends the game. A
 * separate tutorial path, started by GameStateManager's player-input event, plays the first tile
 * and waits for that tile alone to be pressed.
 */
using Zenroro.SchoolMetaverse.Laboratori.Timescale;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles
{
    public class MemoryChallenger : MonoBehaviour
    {
        #region PrivateVariables
        /// <summary>
        /// Position in tilesToPlay of the next tile the player must press. It is reset to 0 at the
        /// start of every playback and every tutorial step.
        /// </summary>
        private int toPlayIndex = 0;
        /// <summary>
        /// Gate for CheckIfValidKey: presses are ignored while the sequence plays back or an
        /// outcome is shown.
        /// </summary>
        private bool playersTurn = false;
        /// <summary>
        /// Replaced in OnEnable by PianoPlayer's lists. One drawn index is used for both tiles and
        /// notes, so the two lists are expected to line up.
        /// </summary>
        private List<PianoTile> tiles = new List<PianoTile>();
        private List<AudioClip> notes = new List<AudioClip>();
        /// <summary>
        /// The round's sequence so far. It grows by one tile per round and stays parallel with
        /// notesToPlay.
        /// </summary>
        private List<PianoTile> tilesToPlay = new List<PianoTile>();
        private List<AudioClip> notesToPlay = new List<AudioClip>();
        private PianoPlayer pianoPlayer = null;
        [SerializeField] private MemoryTilesUIManager uiManager = null;
        #endregion PrivateVariables

        #region ComponentsVariables

        private AudioSource audioSource = null;

        #endregion

        #region Materials

        [Header("Materials")]
        [SerializeField] private Material pianoStandardMaterial = null;
        [SerializeField] private Material pianoHighlightMaterial = null;

        #endregion Materials

        #region MonoBehaviour

        private void OnEnable()
        {
            // Both components must sit on the same GameObject; without a PianoPlayer, reading
            // Tiles throws.
            pianoPlayer = GetComponent<PianoPlayer>();
            audioSource = GetComponent<AudioSource>();
            tiles = pianoPlayer.Tiles;
            notes = pianoPlayer.Notes;
        }

        private void Start()
        {
            // Each stop, tutorial start and game start empties the sequence, so the next
            // PlayRandomNote begins from a single note.
            GameStateManager.OnGameStop += ClearNotesLists;
            GameStateManager.OnTutorialStart += ClearNotesLists;
            GameStateManager.OnGameStart += ClearNotesLists;
            GameStateManager.OnActivatePlayerInput += PlayTutorialNote;

        }

        private void OnDisable()
        {
            // Detaches the round checker and returns every surviving tile to the standard
            // material, undoing any highlight left by an interrupted animation.
            foreach (var tile in tiles)
            {
                tile.OnTileDown -= CheckIfValidKey;

                if (tile)
                    tile.GetComponent<MeshRenderer>().material = pianoStandardMaterial;
            }
        }

        private void OnDestroy()
        {
            // Mirrors the subscriptions made in Start, so the static events stop calling into a
            // destroyed component.
            GameStateManager.OnGameStart -= ClearNotesLists;
            GameStateManager.OnGameStop -= ClearNotesLists;
            GameStateManager.OnTutorialStart -= ClearNotesLists;
            GameStateManager.OnActivatePlayerInput -= PlayTutorialNote;
        }

        #endregion MonoBehaviour

        /// <summary>
        /// Calling this again before OnDisable or a failed round would attach the checker to each
        /// tile a second time.
        /// </summary>
        public void GameStart()
        {
            foreach (PianoTile tile in tiles)
                tile.OnTileDown += CheckIfValidKey;
        }

        /// <summary>
        /// For each tile, toggles every child except the last. With 3 children, i is 2 and only
        /// children 0 and 1 change; a tile with one child has none changed.
        /// </summary>
        public void DecalsActivation(bool _value)
        {
            foreach (PianoTile _tile in tiles)
                for (int i = _tile.transform.childCount - 1, n = 0; n < i; n++)
                    _tile.transform.GetChild(n).gameObject.SetActive(_value);
        }

        private void ClearNotesLists()
        {
            // New lists, so an animation still replaying the old ones never indexes an emptied list.
            notesToPlay = new List<AudioClip>();
            tilesToPlay = new List<PianoTile>();
        }

        private async void CheckIfValidKey(PianoTile _tile)
        {
            if (playersTurn && GameStateManager.GameTimeScale == GameStateManager.GameTS.Running)
            {
                // A correct press advances toPlayIndex. In a 3-tile sequence the third correct
                // press makes it 3, equal to Count, which ends the round.
                if (_tile == tilesToPlay[toPlayIndex])
                {
                    toPlayIndex++;
                    uiManager.SetScore(20);
                    if (toPlayIndex == tilesToPlay.Count)
                    {
                        // Finishing the sequence passes 110 to SetScore, on top of the 20 already
                        // passed for the last tile.
                        uiManager.SetScore(110);
                        // The turn is closed before the awaits, so presses during the outcome
                        // display are not checked.
                        playersTurn = false;

                        await new WaitForSeconds(0.1f);
                        pianoPlayer.enabled = false;
                        await uiManager.DisplayRoundOutcome(true);
                        // The state is checked again because the game can stop while the outcome
                        // is shown; only a still-running game gets the next, longer sequence.
                        if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Running)
                            PlayRandomNote();
                    }
                }
                else
                {
                    // A wrong press detaches both the checker and the PianoPlayer's own handler
                    // from every tile, so further presses neither score nor sound.
                    foreach (PianoTile _t in tiles)
                    {
                        _t.OnTileDown -= CheckIfValidKey;
                        _t.OnTileDown -= pianoPlayer.TileDown;
                    }

                    // Emptying the sequence means a later PlayRandomNote starts over from one
                    // note.
                    ClearNotesLists();
                    playersTurn = false;

                    await new WaitForSeconds(0.1f);
                    pianoPlayer.enabled = false;
                    await uiManager.DisplayRoundOutcome(false);
                }
            }
        }

        public async void PlayRandomNote()
        {
            // Input is shut off and the cursor reset before playback, so presses during the replay
            // are ignored.
            playersTurn = false;
            toPlayIndex = 0;

            if (notesToPlay.Count > 0)
            {
                // Stored tiles replay in order, each animation awaited before the next, so they
                // never overlap.
                for (int i = 0; i < notesToPlay.Count; i++)
                {
                    await PlayTileAnimation(notesToPlay, tilesToPlay, i);
                }
            }

            if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Running)
            {
                // The int overload of Random.Range excludes the upper bound, giving 0 to
                // notes.Count - 1.
                var index = Random.Range(0, notes.Count);

                notesToPlay.Add(notes[index]);
                tilesToPlay.Add(tiles[index]);

                await PlayTileAnimation(notes, tiles, index);

                // Unity's destroyed-object check: if the PianoPlayer is gone after the awaited
                // animation, the turn is not handed over.
                if (pianoPlayer)
                {
                    pianoPlayer.enabled = true;
                    playersTurn = true;
                }
            }
        }

        /// <summary>
        /// Plays the note at _noteIndex, switches its tile to the highlight material, tilts it on X
        /// up to 2.8 degrees and back, then restores the standard material.
        /// GameStateManager.Pause() is awaited first and before each frame's step.
        /// </summary>
        private async Task PlayTileAnimation(List<AudioClip> _notes, List<PianoTile> _tiles, int _noteIndex)
        {
            await GameStateManager.Pause();
            //Play note and highlight pressable tile
            if (!_tiles[_noteIndex])
                return;

            audioSource.PlayOneShot(_notes[_noteIndex]);
            _tiles[_noteIndex].GetComponent<MeshRenderer>().material = pianoHighlightMaterial;

            // The tilt starts from the tile's current X angle, so an upright tile begins at 0.
            float _eulerAnglesTransitionX = _tiles[_noteIndex].gameObject.transform.eulerAngles.x;
            float _minValue = 0;
            float _maxvalue = 2.8f;
            float _elapsedTime = 0;

            //Animate tile going "pressed"
            while (_eulerAnglesTransitionX < _maxvalue)
            {
                if (_tiles.Count > 0 && _tiles[_noteIndex])
                {
                    await GameStateManager.Pause();
                    // If the game stops or enters the tutorial mid-press, every tile is set
                    // upright and the method returns before the standard material is restored.
                    if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                    {
                        foreach (PianoTile _tile in tiles)
                            if (_tile.gameObject.transform.eulerAngles != Vector3.zero)
                                _tile.gameObject.transform.eulerAngles = Vector3.zero;

                        return;
                    }

                    // A factor of 5 makes t reach 1 after 0.2 seconds of summed deltaTime. Lerp
                    // clamps t, so the angle lands exactly on 2.8 and the loop exits; at 60 fps
                    // that takes about 12 frames.
                    _elapsedTime += Time.deltaTime * 5f;
                    _eulerAnglesTransitionX = Mathf.Lerp(_minValue, _maxvalue, _elapsedTime);
                    _tiles[_noteIndex].gameObject.transform.eulerAngles = new Vector3(_eulerAnglesTransitionX, 0, 0);
                    await Task.Yield();
                }
                else
                    return;
            }

            _elapsedTime = 0;
            //Animate tile going "down"
            while (_eulerAnglesTransitionX > _minValue)
            {
                if (_tiles[_noteIndex])
                {
                    await GameStateManager.Pause();
                    // On the way down, only Stopped aborts the animation.
                    if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped)
                    {
                        foreach (PianoTile _tile in tiles)
                            if (_tile.gameObject.transform.eulerAngles != Vector3.zero)
                                _tile.gameObject.transform.eulerAngles = Vector3.zero;

                        return;
                    }

                    // A factor of 7 brings the tile back to 0 after about 0.14 seconds of summed
                    // deltaTime.
                    _elapsedTime += Time.deltaTime * 7f;
                    _eulerAnglesTransitionX = Mathf.Lerp(_maxvalue, _minValue, _elapsedTime);
                    _tiles[_noteIndex].gameObject.transform.eulerAngles = new Vector3(_eulerAnglesTransitionX, 0, 0);
                    await Task.Yield();
                }
                else
                    return;
            }

            //Reset tile to standard material
            _tiles[_noteIndex].GetComponent<MeshRenderer>().material = pianoStandardMaterial;
        }

        /// <summary>
        /// Tutorial step: toPlayIndex is set to 0, so the step always uses the first tile and note.
        /// It repeats PlayTileAnimation's tilt without its pause waits or state checks.
        /// </summary>
        private async void PlayTutorialNote(int _null)
        {
            playersTurn = false;
            toPlayIndex = 0;
            
            //Play note and highlight the next one with animation

            if (tiles[toPlayIndex])
            {
                audioSource.pitch = 1;
                audioSource.PlayOneShot(notes[toPlayIndex]);
                tiles[toPlayIndex].GetComponent<MeshRenderer>().material = pianoHighlightMaterial;

                float _eulerAnglesTransitionX = tiles[toPlayIndex].gameObject.transform.eulerAngles.x;
                float _minValue = 0;
                float _maxvalue = 2.8f;
                float _elapsedTime = 0;

                //Animate tile going "pressed"
                while (_eulerAnglesTransitionX < _maxvalue)
                {
                    _elapsedTime += Time.deltaTime * 5f;
                    _eulerAnglesTransitionX = Mathf.Lerp(_minValue, _maxvalue, _elapsedTime);
                    tiles[toPlayIndex].gameObject.transform.eulerAngles = new Vector3(_eulerAnglesTransitionX, 0, 0);
                    await Task.Yield();
                }

                _elapsedTime = 0;
                //Animate tile going "down"
                while (_eulerAnglesTransitionX > _minValue)
                {
                    _elapsedTime += Time.deltaTime * 7;
                    _eulerAnglesTransitionX = Mathf.Lerp(_maxvalue, _minValue, _elapsedTime);
                    tiles[toPlayIndex].gameObject.transform.eulerAngles = new Vector3(_eulerAnglesTransitionX, 0, 0);
                    await Task.Yield();
                }

                pianoPlayer.enabled = true;
                playersTurn = true;
                // The PianoPlayer's handlers are removed from all tiles and TileDown is put back
                // only on the first tile, so only that tile sounds when pressed.
                foreach (PianoTile tile in tiles)
                {
                    tile.OnTileDown -= pianoPlayer.TileDown;
                    tile.OnTileUp -= pianoPlayer.TileUp;
                }
                tiles[toPlayIndex].OnTileDown += pianoPlayer.TileDown;
                tiles[toPlayIndex].OnTileDown += CheckKey;
            }
        }

        private async void CheckKey(PianoTile _tile)
        {
            // Only a press on the first tile counts, and its highlight is removed at once.
            if (_tile == tiles[toPlayIndex])
            {
                tiles[toPlayIndex].GetComponent<MeshRenderer>().material = pianoStandardMaterial;
                // After 1.5 seconds the tutorial advances and this component is disabled. That
                // runs OnDisable, which resets every tile's material; unhooking CheckKey
                // afterwards stops later presses from repeating the step.
                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                {
                    await new WaitForSeconds(1.5f);
                    GameStateManager.UpdateTutorial();
                    pianoPlayer.enabled = false;
                    playersTurn = false;
                    enabled = false;
                    _tile.OnTileDown -= CheckKey;
                }
            }
        }
    }
}
