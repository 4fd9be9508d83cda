/*
 * Drives the menus, countdown, score and round feedback of a piano memory game, switching between
 * a free mode that enables PianoPlayer and a challenge mode that enables MemoryChallenger. Buttons
 * only set local flags and ask GameStateManager to change state. The state events (start, pause,
 * stop, tutorial) then call back into this class, which shows or hides panels to match. Score,
 * round and the saved record are kept here, and SetScore and DisplayRoundOutcome are public so
 * other code can call them during a challenge. The timed sequences are async and recheck
 * GameStateManager.GameTimeScale after their waits, giving up once the state is Stopped or
 * Tutorial.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles
{
    public class MemoryTilesUIManager : MonoBehaviour
    {
        [HideInInspector] public bool ShowNotesName = true;
        /// <summary>
        /// Static, so it keeps its value across scene loads and any code can read which mode is
        /// running without a reference to this component. It is set by the mode buttons and
        /// TryAgainChallenge, and cleared in EnterMainMenu.
        /// </summary>
        public static bool IsChallengeActive;
        /// <summary>
        /// Records whether home or info opened the pause, since both go through the same pause
        /// state; ActivatePause branches on it.
        /// </summary>
        private bool askedTutorial = false;
        private int score = 0;
        private int highScore = 0;
        /// <summary>
        /// Round number starting at 1. It is reset with the score on every new challenge and raised
        /// by DisplayRoundOutcome after a correct answer.
        /// </summary>
        private int round = 1;

        [Header("Main Menu")]
        [SerializeField] private GameObject selectionMenu;
        [SerializeField] private Button freeModeButton;
        [SerializeField] private Button challengeModeButton;
        [SerializeField] private Button laboratoryButton;
        [SerializeField] private TMP_Text timerText;
        [SerializeField] private TMP_Text correctOutcomeText;
        [SerializeField] private TMP_Text userScoreText;
        [SerializeField] private TMP_Text highScoreText;
        [SerializeField] private Toggle seeNotesToggle;

        [Header("Game Over")]
        [SerializeField] private GameObject gameOverMenu;
        [SerializeField] private Button tryAgainButton;
        [SerializeField] private Button mainMenuButton;

        [Header("Back To Menu")]
        [SerializeField] private Button homeButton;
        [SerializeField] private Button infoButton;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button undoButton;
        [SerializeField] private TMP_Text pauseText;
        [SerializeField] private GameObject mainSubMenu;

        [Header("Messages")]
        [SerializeField] private List<Message> pauseMessages = new List<Message>();

        [Header("Assets")]
        [SerializeField] private GameObject gameManager;
        private PianoPlayer pianoPlayer;
        private MemoryChallenger challenger;
        private AudioSource audioSource;

        [Header("VFXs")]
        [SerializeField] private GameObject vfxTexture;
        [SerializeField] private GameObject gameStartVFX;
        [SerializeField] private GameObject gameOverVFX;
        [SerializeField] private GameObject passedLevelVFX;

        [Header("SFXs")]
        [SerializeField] private AudioClip countdownClip;
        [SerializeField] private AudioClip startClip;
        [SerializeField] private AudioClip winClip;
        [SerializeField] private AudioClip gameOverClip;

        private void Start()
        {
            vfxTexture.SetActive(false);

            // The three components are fetched before anything uses them; ShowNotesHint below
            // already calls challenger, so this order matters.
            pianoPlayer = gameManager.GetComponent<PianoPlayer>();
            challenger = gameManager.GetComponent<MemoryChallenger>();
            audioSource = gameManager.GetComponent<AudioSource>();

            // Both game modes start disabled; StartPlaying enables the one matching
            // IsChallengeActive.
            pianoPlayer.enabled = false;
            challenger.enabled = false;

            DisplayHighScore();
            // Forces note hints on at startup and passes that to the challenger's decals.
            ShowNotesHint(true);
            AssignButtonListeners();

            // The events are static, so OnDestroy removes these handlers again; otherwise the
            // events would keep references to this destroyed component.
            GameStateManager.OnGameStart += StartPlaying;
            GameStateManager.OnGamePause += ActivatePause;
            GameStateManager.OnGameStop += ResetMenu;
            GameStateManager.OnTutorialStart += DeactivateMenus;
        }

        private void OnDestroy()
        {
            GameStateManager.OnGameStart -= StartPlaying;
            GameStateManager.OnGamePause -= ActivatePause;
            GameStateManager.OnGameStop -= ResetMenu;
            GameStateManager.OnTutorialStart -= DeactivateMenus;
        }

        private void AssignButtonListeners()
        {
            // Mode buttons don't start play themselves: they store the mode and enter the tutorial
            // state. Play begins when OnGameStart reaches StartPlaying.
            freeModeButton.onClick.AddListener(() =>
            {
                IsChallengeActive = false;
                GameStateManager.SetTutorialState();
            });
            challengeModeButton.onClick.AddListener(() =>
            {
                IsChallengeActive = true;
                GameStateManager.SetTutorialState();
            });
            laboratoryButton.onClick.AddListener(EnterLaboratory);
            tryAgainButton.onClick.AddListener(TryAgainChallenge);
            mainMenuButton.onClick.AddListener(EnterMainMenu);
            homeButton.onClick.AddListener(() =>
            {
                askedTutorial = false;
                GameStateManager.SetPauseState();
            });
            infoButton.onClick.AddListener(() =>
            {
                askedTutorial = true;
                GameStateManager.SetPauseState();
            });
            seeNotesToggle.onValueChanged.AddListener(ShowNotesHint);
        }

        private void ShowNotesHint(bool _value)
        {
            ShowNotesName = _value;
            challenger.DecalsActivation(ShowNotesName);
        }

        private void DisplayHighScore()
        {
            // PlayerPrefs.GetInt returns 0 when the key has never been saved, so a first run shows
            // RECORD: 0.
            highScore = PlayerPrefs.GetInt("HighScore");
            highScoreText.text = $"RECORD: {highScore}";
        }

        private void EnterMainMenu()
        {
            gameOverMenu.SetActive(false);
            selectionMenu.SetActive(true);

            // The score and record labels are hidden through their parent objects, so the whole
            // panel around each text goes away.
            userScoreText.gameObject.transform.parent.gameObject.SetActive(false);
            highScoreText.gameObject.transform.parent.gameObject.SetActive(false);

            // SetScore adds to score, so passing the just-zeroed score adds 0 and only refreshes
            // the label.
            round = 1;
            score = 0;
            SetScore(score);

            IsChallengeActive = false;
            challenger.enabled = false;
            pianoPlayer.enabled = false;
        }



        /// <summary>
        /// Handler for OnGamePause. In challenge mode it shows a confirmation dialog whose buttons
        /// depend on askedTutorial. In free mode it acts at once, entering the tutorial or going
        /// back to the main menu without asking.
        /// </summary>
        private void ActivatePause()
        {
            if (IsChallengeActive)
            {
                mainSubMenu.SetActive(true);
                homeButton.gameObject.SetActive(false);
                infoButton.gameObject.SetActive(false);

                // The dialog buttons are reused on every pause, so old listeners are cleared
                // first; without this a second pause would run both the earlier and the new
                // callbacks.
                confirmButton.onClick.RemoveAllListeners();
                undoButton.onClick.RemoveAllListeners();

                if (askedTutorial)
                {
                    pauseText.text = pauseMessages[1].message;
                    // Confirming leaves for the tutorial and hides the countdown text, in case the
                    // pause came during the countdown.
                    confirmButton.onClick.AddListener(() =>
                    {
                        GameStateManager.SetTutorialState();
                        askedTutorial = false;
                        mainSubMenu.SetActive(false);
                        timerText.gameObject.SetActive(false);
                    });
                    // Undo resumes the running state and brings back the home and info buttons
                    // hidden above.
                    undoButton.onClick.AddListener(() =>
                    {
                        GameStateManager.SetRunningState();
                        ContinuePlaying();
                    });
                }
                else
                {
                    pauseText.text = pauseMessages[0].message;
                    // Confirming home stops the game; ResetMenu, the OnGameStop handler, then
                    // returns to the main menu.
                    confirmButton.onClick.AddListener(GameStateManager.SetStopState);
                    undoButton.onClick.AddListener(() =>
                    {
                        GameStateManager.SetRunningState();
                        ContinuePlaying();
                    });
                }
            }
            else
            {
                if (askedTutorial)
                {
                    GameStateManager.SetTutorialState();
                    askedTutorial = false;
                }
                else
                {
                    homeButton.gameObject.SetActive(false);
                    infoButton.gameObject.SetActive(false);
                    EnterMainMenu();
                }
            }
        }

        private void DeactivateMenus()
        {
            selectionMenu.SetActive(false);
            userScoreText.gameObject.transform.parent.gameObject.SetActive(false);
            highScoreText.gameObject.transform.parent.gameObject.SetActive(false);
            homeButton.gameObject.SetActive(false);
            infoButton.gameObject.SetActive(false);
            seeNotesToggle.gameObject.transform.parent.gameObject.SetActive(false);
            // A countdown or round outcome cut short by the tutorial leaves its effects on.
            vfxTexture.SetActive(false);
            gameStartVFX.SetActive(false);
            passedLevelVFX.SetActive(false);
        }

        private void EnterLaboratory()
        {
            SceneManager.LoadSceneAsync("LAB_Musica");
        }

        /// <summary>
        /// Handler for OnGameStart. Challenge mode resets round and score, shows the score panels,
        /// enables the challenger and begins the countdown, which hands control to the challenger
        /// when it ends. Free mode only enables the piano.
        /// </summary>
        private void StartPlaying()
        {
            homeButton.gameObject.SetActive(true);
            infoButton.gameObject.SetActive(true);

            selectionMenu.SetActive(false);
            seeNotesToggle.gameObject.transform.parent.gameObject.SetActive(true);

            if (IsChallengeActive)
            {
                round = 1;
                score = 0;
                SetScore(score);

                userScoreText.gameObject.transform.parent.gameObject.SetActive(true);
                highScoreText.gameObject.transform.parent.gameObject.SetActive(true);
                challenger.enabled = true;

                StartCountdown();
            }
            else
            {
                pianoPlayer.enabled = true;
            }
        }

        /// <summary>
        /// Restarts a challenge from the game-over menu without going through GameStateManager, so
        /// StartPlaying does not run and the countdown is started directly.
        /// </summary>
        private void TryAgainChallenge()
        {
            round = 1;
            score = 0;
            SetScore(score);

            IsChallengeActive = true;

            homeButton.gameObject.SetActive(true);
            infoButton.gameObject.SetActive(true);

            gameOverMenu.SetActive(false);
            StartCountdown();
        }

        private void ContinuePlaying()
        {
            homeButton.gameObject.SetActive(true);
            infoButton.gameObject.SetActive(true);
            mainSubMenu.SetActive(false);
        }

        /// <summary>
        /// Handler for OnGameStop: clears every overlay that a stopped countdown, round outcome or
        /// pause dialog may have left, then does the usual main-menu reset.
        /// </summary>
        private void ResetMenu()
        {
            mainSubMenu.SetActive(false);
            correctOutcomeText.gameObject.SetActive(false);
            timerText.gameObject.SetActive(false);
            // A countdown or round outcome cut short by the stop leaves its effects on.
            vfxTexture.SetActive(false);
            gameStartVFX.SetActive(false);
            passedLevelVFX.SetActive(false);
            EnterMainMenu();
        }

        /// <summary>
        /// async void, so callers start it and carry on without awaiting it. It shows 3, 2 and 1 at
        /// one-second steps, then VIA!, then starts the challenger. Without the Stopped and
        /// Tutorial checks, a game stopped mid-countdown would still start playing notes.
        /// </summary>
        private async void StartCountdown()
        {
            timerText.gameObject.SetActive(true);
            vfxTexture.gameObject.SetActive(true);
            gameStartVFX.SetActive(true);

            int currentCountdown = 3;
            while (currentCountdown > 0)
            {
                // Unity's bool conversion is false for a destroyed object, so the loop ends if the
                // text was destroyed while awaiting, for example after the scene was left.
                if (!timerText)
                    return;

                await GameStateManager.Pause();
                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                    return;

                audioSource.PlayOneShot(countdownClip);
                // The post-decrement shows the value before lowering it: at 3 the label reads 3
                // and the counter becomes 2. The loop thus shows 3, 2 and 1, then exits at 0.
                timerText.text = $"{currentCountdown--:0}";
                await new WaitForSeconds(1f);

                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                    return;
            }

            await GameStateManager.Pause();
            if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                return;

            audioSource.PlayOneShot(startClip);
            timerText.text = "VIA!";
            await new WaitForSeconds(1f);

            gameStartVFX.SetActive(false);
            vfxTexture.gameObject.SetActive(false);

            // The timer text is hidden before the state check, so it disappears even when the
            // sequence is abandoned here.
            await GameStateManager.Pause();
            timerText.gameObject.SetActive(false);

            if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                return;

            // GameStart is called before the first note is played.
            challenger.GameStart();
            challenger.PlayRandomNote();
        }

        /// <summary>
        /// Adds _score to the running total rather than replacing it: with score 4, SetScore(1)
        /// shows PUNTEGGIO: 5.
        /// </summary>
        public void SetScore(int _score)
        {
            score += _score;
            userScoreText.text = $"PUNTEGGIO: {score}";

            // The record is saved as soon as it is beaten, during play, and highScore follows it so
            // a later run compares against the new record.
            if (score > highScore)
            {
                highScore = score;
                PlayerPrefs.SetInt("HighScore", score);
                highScoreText.text = $"RECORD: {score}";
            }
        }

        /// <summary>
        /// Returns a Task so a caller can await the whole feedback sequence. A correct answer takes
        /// 0.5 s, then 2 s of OTTIMO!, then 2 s showing the next round. A wrong answer shows the
        /// game-over menu and its effect for 2.5 s.
        /// </summary>
        public async Task DisplayRoundOutcome(bool _correct)
        {
            await GameStateManager.Pause();
            await new WaitForSeconds(0.5f);

            await GameStateManager.Pause();

            if (_correct)
            {
                // Round is raised before the state check, so the count advances even if the
                // sequence is then abandoned. After the first correct answer, the label later
                // reads Round 2.
                round++;
                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                {
                    correctOutcomeText.gameObject.SetActive(false);
                    return;
                }

                audioSource.PlayOneShot(winClip);
                correctOutcomeText.text = "OTTIMO!";
                correctOutcomeText.gameObject.SetActive(true);
                vfxTexture.gameObject.SetActive(true);
                passedLevelVFX.SetActive(true);

                await new WaitForSeconds(2f);
                await GameStateManager.Pause();

                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                {
                    correctOutcomeText.gameObject.SetActive(false);
                    return;
                }

                correctOutcomeText.text = $"Round {round}";

                await new WaitForSeconds(2f);
                await GameStateManager.Pause();

                if (GameStateManager.GameTimeScale == GameStateManager.GameTS.Stopped || GameStateManager.GameTimeScale == GameStateManager.GameTS.Tutorial)
                {
                    correctOutcomeText.gameObject.SetActive(false);
                    return;
                }

                correctOutcomeText.gameObject.SetActive(false);
                passedLevelVFX.SetActive(false);
                vfxTexture.gameObject.SetActive(false);
            }
            else
            {
                // The game-over menu stays up after the wait; only the effect and its texture are
                // hidden. The home and info buttons stay hidden until a new run shows them again.
                vfxTexture.gameObject.SetActive(true);
                gameOverVFX.SetActive(true);
                audioSource.PlayOneShot(gameOverClip);
                gameOverMenu.gameObject.SetActive(true);
                homeButton.gameObject.SetActive(false);
                infoButton.gameObject.SetActive(false);

                await new WaitForSeconds(2.5f);

                gameOverVFX.SetActive(false);
                vfxTexture.gameObject.SetActive(false);
            }
        }
    }
}
