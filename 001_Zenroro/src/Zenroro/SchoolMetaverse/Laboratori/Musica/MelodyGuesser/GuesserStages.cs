/*
 * Runs the melody-guessing minigame: ten stages, each playing a song clip and spawning draggable
 * instrument icons, after which the player's chosen icons are scored against that song's
 * instruments. GameStateManager's static events drive the flow, and each start, pause, resume,
 * stop or tutorial event calls a handler here that switches between the main menu, game, pause and
 * game-over panels. The handlers share stage, score and highScore. Within a stage the confirm
 * button scores the choices and the next-level button advances, so these two buttons take turns
 * being visible. The high score is read from PlayerPrefs at Start and written when a full run ends
 * with a better score.
 */
using Zenroro.SchoolMetaverse.Laboratori.Timescale;
using Cinemachine;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    public class GuesserStages : MonoBehaviour
    {
        [Header("Messages")]
        [SerializeField] private List<Message> pauseMessages = new List<Message>();

        /// <summary>
        /// Index into songsContainer.SongValues for the current round, starting at 0; when it
        /// reaches 10, the run ends.
        /// </summary>
        int stage;
        int score;
        int highScore;

        /// <summary>
        /// The home and tutorial buttons set this just before pausing, so PauseTheGame knows which
        /// prompt and accept action to show.
        /// </summary>
        bool askedTutorial;

        [SerializeField] private Songs songsContainer;
        [SerializeField] private AudioSource audioSource;

        [Header("SFX")]

        [SerializeField] private AudioClip pickUpClip;
        [SerializeField] private AudioClip dropClip;
        [SerializeField] private AudioClip hoverClip;
        [SerializeField] private AudioClip confirmClip;
        [SerializeField] private AudioClip gameOverClip;

        [Header("Main UI")]

        [SerializeField] private GameObject mainMenu;
        [SerializeField] private Button playButton;
        [SerializeField] private Button laboratoryButton;

        [SerializeField] private Button homeButton;
        [SerializeField] private Button tutorialButton;

        [Header("Pause UI")]

        [SerializeField] private GameObject pauseMenu;
        [SerializeField] private Button acceptButton;
        [SerializeField] private Button undoButton;

        [SerializeField] private TMP_Text pauseText;


        [Header("Game UI")]

        public GameObject InstrumentNameContainer;

        [SerializeField] private GameObject game;

        [SerializeField] private Button confirmButton;

        [SerializeField] private Button nextLevelButton;
        [SerializeField] private Button listenButton;

        [SerializeField] private TMP_Text songNameText;
        [SerializeField] private TMP_Text warningText;
        [SerializeField] private TMP_Text scoreText;
        [SerializeField] private TMP_Text highScoreText;

        [SerializeField] private GameObject instrumentImage;

        [SerializeField] private LayoutGroup instrumentsToChooseLayout;
        [SerializeField] private LayoutGroup chosenInstrumentsLayout;

        [Header("Game Over UI")]

        [SerializeField] private GameObject gameOver;

        [SerializeField] private Button restartButton;
        [SerializeField] private Button exitButton;

        void Start()
        {
            AssignButtonEvents();

            DisplayHighScore();

            // Starts the warning fully transparent; ConfirmChoises fades it in only when nothing
            // was chosen.
            warningText.canvasRenderer.SetAlpha(0);

            // These are static events, so OnDestroy removes each subscription; otherwise the
            // events would keep calling into this component after it is destroyed.
            GameStateManager.OnGameStart += StartGuesser;
            GameStateManager.OnGameResume += ResumeGame;
            GameStateManager.OnGamePause += PauseTheGame;

            GameStateManager.OnTutorialStart += StartTutorial;
            GameStateManager.OnActivatePlayerInput += TutorialActions;
            GameStateManager.OnGameStop += OpenMainMenu;
        }

        void OnDestroy()
        {
            GameStateManager.OnGameStart -= StartGuesser;
            GameStateManager.OnGameResume -= ResumeGame;
            GameStateManager.OnGamePause -= PauseTheGame;

            GameStateManager.OnTutorialStart -= StartTutorial;
            GameStateManager.OnActivatePlayerInput -= TutorialActions;
            GameStateManager.OnGameStop -= OpenMainMenu;
        }

        void AssignButtonEvents()
        {
            // Play enters the tutorial state rather than calling StartGuesser directly;
            // GuesserTutorialManager calls GameStateManager.StartGame once its messages run out.
            playButton.onClick.AddListener(GameStateManager.SetTutorialState);
            laboratoryButton.onClick.AddListener(EnterLaboratory);

            restartButton.onClick.AddListener(GameStateManager.StartGame);
            exitButton.onClick.AddListener(GameStateManager.SetStopState);

            confirmButton.onClick.AddListener(ConfirmChoises);
            nextLevelButton.onClick.AddListener(IncreaseStage);

            // Both buttons pause the game; the flag each one sets chooses the message and accept
            // action in PauseTheGame.
            homeButton.onClick.AddListener(() => {
                askedTutorial = false;
                GameStateManager.SetPauseState();
            });
            tutorialButton.onClick.AddListener(() => {
                askedTutorial = true;
                GameStateManager.SetPauseState();
            });
        }

        private void EnterLaboratory()
        {
            SceneManager.LoadSceneAsync("LAB_Musica");
        }
        public void PlayPickUp()
        {
            audioSource.PlayOneShot(pickUpClip);
        }

        public void PlayDrop() 
        {
            audioSource.PlayOneShot(dropClip);
        }

        public void PlayHover() 
        {
            audioSource.PlayOneShot(hoverClip);
        }

        /// <summary>
        /// It initializes all the variables and parameters for the start of the game.
        /// </summary>
        void StartGuesser()
        {
            stage = 0;
            score = 0;
            scoreText.text = "PUNTEGGIO: " + score;

            mainMenu.SetActive(false);
            gameOver.SetActive(false);

            homeButton.gameObject.SetActive(true);
            tutorialButton.gameObject.SetActive(true);

            game.SetActive(true);

            // A game that ended or was left after a confirm still shows the next-level button.
            nextLevelButton.gameObject.SetActive(false);
            confirmButton.gameObject.SetActive(true);

            SetupStage(stage);
        }

        /// <summary>
        /// It prepares all the gameplay values, playing a song and setting up all the instruments.
        /// </summary>
        /// <param name="_stage">The current stage from 0 to 9.</param>
        void SetupStage(int _stage)
        {
            // SongValues must hold an entry for every stage index from 0 to 9.
            PlaySong(songsContainer.SongValues[_stage].Clip);

            // Clears the previous stage's listener so the listen button replays only this stage's
            // clip; the lambda captures the _stage argument, not the field.
            listenButton.onClick.RemoveAllListeners();
            listenButton.onClick.AddListener(() => PlaySong(songsContainer.SongValues[_stage].Clip));

            songNameText.text = songsContainer.SongValues[_stage].SongName;

            // Removes the previous stage's icons, then spawns a full set with one icon per entry
            // in InstrumentList.
            InstrumentsReset();

            foreach (var instrument in songsContainer.InstrumentList)
            {
                // Each icon is a clone of instrumentImage that is then activated; InstrumentsReset
                // destroys only active children, so inactive objects under the layouts survive a
                // reset.
                var instr = Instantiate(instrumentImage, instrumentsToChooseLayout.transform);
                instr.GetComponent<Image>().sprite = instrument.InstrumentSprite;
                instr.GetComponent<ImageDrag>().InstrumentName = instrument.InstrumentName;
                instr.SetActive(true);
            }
        }

        /// <summary>
        /// It destroys all the icons of the instruments after the player clicked the confirm button.
        /// </summary>
        void InstrumentsReset()
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount and the child
            // indices stay stable while this loop runs.
            for (int i = 0; i < instrumentsToChooseLayout.transform.childCount; i++)
            {
                if (instrumentsToChooseLayout.transform.GetChild(i).gameObject.activeSelf)
                {
                    Destroy(instrumentsToChooseLayout.transform.GetChild(i).gameObject);
                }

            }

            for (int i = 0; i < chosenInstrumentsLayout.transform.childCount; i++)
            {

                if (chosenInstrumentsLayout.transform.GetChild(i).gameObject.activeSelf)
                {
                    Destroy(chosenInstrumentsLayout.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// It plays a song and disables the buttons until the clip is finished.
        /// </summary>
        /// <param name="clip">The song of the corresponding stage.</param>
        async void PlaySong(AudioClip clip)
        {
            // Stopping first keeps a replay from layering over a clip that is still sounding, and
            // the pitch is forced back to 1 so the clip plays at normal speed.
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            if (audioSource.pitch != 1)
            {
                audioSource.pitch = 1;
            }
            audioSource.PlayOneShot(clip);

            // Both buttons stay locked while the clip plays, so the player cannot confirm before
            // hearing the song.
            listenButton.interactable = false;
            confirmButton.interactable = false;

            // Waits until the clip ends and the game is running. The loop also stops if
            // the audio source is destroyed, so a scene unload cannot leave it spinning.
            while (audioSource && (audioSource.isPlaying || GameStateManager.GameTimeScale != GameStateManager.GameTS.Running))
            {
                await Task.Yield();
            }

            // The component may have been destroyed during the wait; this check avoids touching
            // the buttons in that case.
            if (listenButton)
            {
                listenButton.interactable = true;
                confirmButton.interactable = true;
            }
        }

        /// <summary>
        /// It checks the choises made by the player from selecting the instruments to displaying the icons of the instruments used in the corresponding song and adding the score.
        /// </summary>
        async void ConfirmChoises()
        {
            // When nothing has been dropped into the chosen layout, the warning fades in for about
            // a second and the stage is not scored.
            if (chosenInstrumentsLayout.transform.childCount == 0)
            {
                warningText.CrossFadeAlpha(1f, 0.3f, false);
                await new WaitForSeconds(1);
                warningText.CrossFadeAlpha(0f, 0.3f, false);
                return;
            }
            audioSource.PlayOneShot(confirmClip);

            // Collects the distinct chosen sprites that matched no instrument of the current song;
            // each one costs 40 points afterwards.
            List<Sprite> chosenInstrumentList = new List<Sprite>();

            for (int i = 0; i < chosenInstrumentsLayout.transform.childCount; i++)
            {

                var chosenInstruments = chosenInstrumentsLayout.transform.GetChild(i).GetComponent<Image>();
                Sprite chosenSprites = chosenInstrumentsLayout.transform.GetChild(i).GetComponent<Image>().sprite;


                // A sprite that fails to match an earlier instrument is added to the wrong list
                // and marked with child 1; if a later instrument matches, it is removed from the
                // list and marked with child 0. Example: chosen [A, X] against song [B, A]. A
                // misses B and is added, then matches A, is removed and scores 70. X misses both
                // and stays listed, so the stage nets 70 - 40 = 30.
                for (int j = 0; j < songsContainer.SongValues[stage].Instruments.Count; j++)
                {
                    if (chosenSprites == songsContainer.SongValues[stage].Instruments[j])
                    {
                        chosenInstruments.gameObject.transform.GetChild(0).gameObject.SetActive(true);
                        chosenInstruments.gameObject.transform.GetChild(1).gameObject.SetActive(false);
                        if (chosenInstrumentList.Contains(chosenSprites))
                        {
                            chosenInstrumentList.Remove(chosenSprites);
                        }


                        SetScore(70, true);

                        break;
                    }
                    else
                    {
                        chosenInstruments.gameObject.transform.GetChild(1).gameObject.SetActive(true);
                        if (!chosenInstrumentList.Contains(chosenSprites))
                        {
                            chosenInstrumentList.Add(chosenSprites);

                        }
                    }
                }
            }

            // Penalties are applied after all of this stage's gains, so those gains can absorb
            // them before SetScore's zero floor applies.
            foreach (var wrongSprite in chosenInstrumentList)
            {
                SetScore(40, false);
            }
            chosenInstrumentList.Clear();

            DisplayScore();

            // Swapping confirm for next-level means a stage can be scored only once.
            nextLevelButton.gameObject.SetActive(true);
            confirmButton.gameObject.SetActive(false);
        }

        void IncreaseStage()
        {
            // Stage 10 is past the last index, so the run ends here instead of setting up an
            // eleventh stage.
            stage++;

            if (stage >= 10)
            {
                audioSource.PlayOneShot(gameOverClip);
                // highScore is raised only here, at the end of a full run; DisplayScore can show a
                // better score as the record earlier without storing it.
                if (score > highScore)
                {
                    highScore = score;
                    PlayerPrefs.SetInt("HighScoreGuesser", score);
                }
                gameOver.SetActive(true);
                game.SetActive(false);

                homeButton.gameObject.SetActive(false);
                tutorialButton.gameObject.SetActive(false);

                return;
            }


            SetupStage(stage);

            nextLevelButton.gameObject.SetActive(false);
            confirmButton.gameObject.SetActive(true);
        }

        void PauseTheGame() 
        {
            pauseMenu.SetActive(true);

            // Pauses only a clip that is actually sounding, and ResumeGame's UnPause continues it.
            // PlaySong's wait loop also stays blocked while the game is not running.
            if (audioSource.isPlaying)
            {
                audioSource.Pause();
            }

            // Listeners are cleared on each pause so that repeated pauses do not stack actions on
            // the shared accept and undo buttons.
            acceptButton.onClick.RemoveAllListeners();
            undoButton.onClick.RemoveAllListeners();

            // pauseMessages needs at least two entries: index 1 holds the tutorial prompt and
            // index 0 the home prompt.
            if (askedTutorial)
            {
                pauseText.text = pauseMessages[1].message;
                acceptButton.onClick.AddListener(GameStateManager.SetTutorialState);
            }
            else
            {
                pauseText.text = pauseMessages[0].message;
                acceptButton.onClick.AddListener(GameStateManager.SetStopState);
            }

            
            undoButton.onClick.AddListener(GameStateManager.SetRunningState);
        }

        /// <summary>
        /// Handles the stop state: hides every gameplay panel, stops the audio and zeroes stage and
        /// score, while highScore and its text stay as they are.
        /// </summary>
        void OpenMainMenu() 
        {
            pauseMenu.SetActive(false);
            gameOver.SetActive(false);
            game.SetActive(false);

            mainMenu.SetActive(true);

            homeButton.gameObject.SetActive(false);
            tutorialButton.gameObject.SetActive(false);

            audioSource.Stop();

            stage = 0;
            score = 0;
            scoreText.text = "PUNTEGGIO: " + score;
        }

        void ResumeGame() 
        {
            audioSource.UnPause();

            pauseMenu.SetActive(false);
        }

        /// <summary>
        /// Stops any song and resets progress, then hides the menus so that
        /// GuesserTutorialManager's panel can take over.
        /// </summary>
        void StartTutorial() 
        {
            audioSource.Stop();
                
            stage = 0;
            score = 0;
            scoreText.text = "PUNTEGGIO: " + score;

            pauseMenu.SetActive(false);
            mainMenu.SetActive(false);

            homeButton.gameObject.SetActive(false);
            tutorialButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called through OnActivatePlayerInput with a tutorial stage number, and only stages 2 and
        /// 4 act here. Stage 2 shows the game with the first song's name and clip; stage 4 spawns a
        /// single icon, the first entry of InstrumentList, for the player to drag.
        /// </summary>
        void TutorialActions(int _stage) 
        {
            switch (_stage)
            {
                case 2:
                    game.SetActive(true);

                    songNameText.text = songsContainer.SongValues[0].SongName;

                    InstrumentsReset();

                    TutorialSongPlaying();

                    break;
                case 4:
                    var instr = Instantiate(instrumentImage, instrumentsToChooseLayout.transform);
                    instr.GetComponent<Image>().sprite = songsContainer.InstrumentList[0].InstrumentSprite;
                    instr.GetComponent<ImageDrag>().InstrumentName = songsContainer.InstrumentList[0].InstrumentName;
                    instr.SetActive(true);

                    break;
            }


        }

        /// <summary>
        /// It plays a fixed song for the tutorial and disables the play button until the clip is finished.
        /// </summary>
        async void TutorialSongPlaying()
        {
            // Unlike PlaySong, this neither stops an earlier clip nor waits for the running state,
            // and it leaves the listen button disabled; when the clip ends, it advances the
            // tutorial itself.
            if (audioSource.pitch != 1)
            {
                audioSource.pitch = 1;
            }
            audioSource.PlayOneShot(songsContainer.SongValues[0].Clip);

            listenButton.interactable = false;

            while (audioSource.isPlaying)
            {
                await Task.Yield();
            }

            GameStateManager.UpdateTutorial();
        }

        /// <summary>
        /// Adds _score when _value is true; otherwise subtracts it and floors the total at 0.
        /// Example: 30 with a 40-point penalty gives 0, not -10.
        /// </summary>
        void SetScore(int _score, bool _value)
        {
            if (_value)
            {
                score += _score;
            }
            else
            {
                score -= _score;
                if(score <= 0) 
                {
                    score = 0;
                }
            }
        }

        void DisplayScore() 
        {
            scoreText.text = "PUNTEGGIO: " + score;
            // Compares against the stored record, which IncreaseStage raises only at the end of a
            // run, so the record text can show the current score mid-run.
            if( score > highScore) 
            {
                highScoreText.text = "RECORD: " + score;
            }
        }

        void DisplayHighScore() 
        {
            // GetInt returns 0 when the key has never been saved, so the record starts at 0.
            highScore = PlayerPrefs.GetInt("HighScoreGuesser");

            highScoreText.text = "RECORD: " + highScore;
        }
    }
}
