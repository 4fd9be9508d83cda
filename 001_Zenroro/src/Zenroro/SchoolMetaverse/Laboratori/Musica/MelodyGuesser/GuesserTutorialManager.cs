/*
 * Drives the melody game's tutorial dialogue, showing one message at a time from either the main
 * tutorial list or an interrupted list. GameStateManager's tutorial-start and tutorial-increase
 * events call in here, and the continue button calls GameStateManager.UpdateTutorial. The refuse
 * button cancels the message in progress and switches lists. Each list keeps its own stage
 * counter, so switching back resumes where that list left off. Special messages pass their index
 * to GameStateManager.ActivateInput, and stepping past the end of a list starts the game.
 */
using Zenroro.SchoolMetaverse.Laboratori.Timescale;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MelodyGuesser
{
    public class GuesserTutorialManager : MonoBehaviour
    {
        [Header("Messages")]
        [SerializeField] private List<Message> tutorialMessages = new List<Message>();
        [SerializeField] private List<Message> interruptedTutorialMessages = new List<Message>();

        [Header("Assets")]
        [SerializeField] private GameObject pinoPinguino;
        [SerializeField] private GuesserStages guesserGame;

        [SerializeField] private AudioSource audioSource;

        [SerializeField] private CharMap charMap;

        [Header("UI")]
        [SerializeField] private GameObject tutorialPanel;
        [SerializeField] private GameObject backgroundPanel;

        [SerializeField] private Button continueButton;
        [SerializeField] private Button refuseButton;

        [SerializeField] private TMP_Text tutorialText;

        int tutorialStage;
        int refusedStage;

        bool isTutorialOn;

        /// <summary>
        /// Token source for the message currently being displayed; each DisplayMessage call
        /// replaces it, and UndoAction cancels only that one.
        /// </summary>
        private CancellationTokenSource source;

        void Start()
        {
            GetMapInfo();

            continueButton.onClick.AddListener(GameStateManager.UpdateTutorial);
            refuseButton.onClick.AddListener(UndoAction);

            GameStateManager.OnTutorialStart += StartingTutorial;
            GameStateManager.OnTutorialIncrease += IncreaseTutorialStage;
        }

        void OnDestroy()
        {
            ClearMapInfo();

            GameStateManager.OnTutorialStart -= StartingTutorial;
            GameStateManager.OnTutorialIncrease -= IncreaseTutorialStage;
        }

        /// <summary>
        /// It gets all the information of the chars in the corresponding map.
        /// </summary>
        void GetMapInfo()
        {
            // Adds one letter-to-clip entry to charMap.mappedInfo per DialogueChars item;
            // DialogueManager.DisplayText receives the map through charMap.
            for (int i = 0; i < charMap.DialogueChars.Count; i++)
            {
                charMap.mappedInfo.Add(charMap.DialogueChars[i].Letter, charMap.DialogueChars[i].CharClip);
            }
        }

        /// <summary>
        /// It clears the list of the char map after leaving the laboratory.
        /// </summary>
        void ClearMapInfo()
        {
            // Removes the entries GetMapInfo added, so a later Start refills the map instead of
            // adding the same letters a second time.
            charMap.mappedInfo.Clear();
        }

        void StartingTutorial()
        {
            isTutorialOn = true;
            tutorialPanel.SetActive(true);

            tutorialStage = 0;
            refusedStage = 0;

            DisplayMessage(tutorialMessages, tutorialStage, true);
        }

        void IncreaseTutorialStage() 
        {
            if (isTutorialOn)
            {
                // isTutorialOn chooses which list and counter advance: true moves through
                // tutorialMessages, false through interruptedTutorialMessages.
                tutorialStage++;

                DisplayMessage(tutorialMessages, tutorialStage, true);
            }
            else 
            {
                refusedStage++;

                DisplayMessage(interruptedTutorialMessages, refusedStage, false);
            }
        }

        /// <summary>
        /// It displays each message of the corresponding list in the current tutorial stage and avoids any overlap with previous messages if the player requests to skip it, adding a delay between messages.
        /// </summary>
        /// <param name="_messageList">The list of the messages, which can be the tutorial one or the interrupted one.</param>
        /// <param name="_stageType">The stage of the corresponding list.</param>
        /// <param name="_tutorialActive">A value that determines if the tutorial is still active or the player has requested to skip it.</param>
        async void DisplayMessage(List<Message> _messageList, int _stageType, bool _tutorialActive) 
        {
            // A fresh source per call means that cancelling an old message cannot cancel the new
            // one.
            CancellationTokenSource tempSource = new CancellationTokenSource();
            source = tempSource;

            var token = tempSource.Token;

            if (continueButton)
            {
                continueButton.gameObject.SetActive(false);

                // The refuse button is hidden on the last message of a list.
                if (_messageList.Count - 1 == _stageType)
                {
                    refuseButton.gameObject.SetActive(false);
                }
                else 
                {
                    refuseButton.gameObject.SetActive(true);
                }

                if (!backgroundPanel.activeSelf) 
                {
                    backgroundPanel.SetActive(true);
                }

                // Set before the text plays, so an UndoAction during playback knows which list is
                // showing.
                isTutorialOn = _tutorialActive;
                
                await DialogueManager.DisplayText(_messageList, _stageType, tutorialText, audioSource, charMap, source, token);

                // Cancelled by UndoAction: restores normal pitch and skips showing the buttons,
                // since UndoAction has already started the other list.
                if (token.IsCancellationRequested)
                {
                    audioSource.pitch = 1f;
                    return;
                }

                continueButton.gameObject.SetActive(true);

                // A stage index past the end of the list finishes the tutorial. Example: with 6
                // messages, stage 6 gives 5 < 6, so the panel closes and the game starts.
                if (_messageList.Count - 1 < _stageType)
                {
                    refuseButton.gameObject.SetActive(true);

                    tutorialPanel.SetActive(false);

                    isTutorialOn = false;
                    GameStateManager.StartGame();
                }
                else
                {
                    // A Special message hides both buttons and waits half a second before passing
                    // its index to ActivateInput. The background panel is hidden at every such
                    // stage except 2.
                    if (_messageList[_stageType].messageType == Message.MessageType.Special)
                    {
                        continueButton.gameObject.SetActive(false);
                        refuseButton.gameObject.SetActive(false);

                        if (_stageType != 2)
                        {
                            backgroundPanel.SetActive(false);
                        }


                        await new WaitForSeconds(0.5f);

                        GameStateManager.ActivateInput(_stageType);
                    }
                }
            }
        }

        /// <summary>
        /// It skips the dialogue.
        /// </summary>
        void UndoAction() 
        {
            // Cancels the current message first, then shows the other list from its own counter.
            source.Cancel();

            if (isTutorialOn)
            {
                DisplayMessage(interruptedTutorialMessages, refusedStage, false);
            }
            else 
            {
                DisplayMessage(tutorialMessages, tutorialStage, true);
            }
        }
    }
}
