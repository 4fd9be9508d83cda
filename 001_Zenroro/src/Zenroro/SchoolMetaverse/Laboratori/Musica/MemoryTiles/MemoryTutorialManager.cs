/*
 * Runs the dialogue tutorial for the memory-tiles piano game in response to GameStateManager
 * events. StartTutorial resets both stage counters and shows the first message, taken from the
 * challenge list or the free-mode list. Each tutorial-increase event advances the regular stage
 * while the tutorial is on, or the interrupted-message stage while it is off. DisplayMessage hides
 * the buttons and awaits DialogueManager.DisplayText with a fresh cancellation source. Once the
 * stage passes the last message, it ends the tutorial and starts the game; after a Special
 * message, it hands control to the challenger. The refuse button cancels the running text and
 * switches between the interrupted list and the regular list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zenroro.SchoolMetaverse.Laboratori.Timescale;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.Laboratori.Musica.MemoryTiles
{
    public class
        MemoryTutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Index into tutorialMessages or freeModeMessages; reset to 0 by StartTutorial and
        /// advanced only while isTutorialOn is true.
        /// </summary>
        private int tutorialStage;
        /// <summary>
        /// Index into interruptedTutorialMessages; it advances only while the tutorial is off.
        /// </summary>
        private int refusedStage;
        /// <summary>
        /// Decides which counter IncreaseTutorialStage advances; DisplayMessage overwrites it with
        /// its _tutorialActive argument, so showing an interrupted message turns it off.
        /// </summary>
        private bool isTutorialOn;

        [Header("Messages")] [SerializeField] private List<Message> tutorialMessages = new List<Message>();

        [SerializeField] private List<Message> interruptedTutorialMessages = new List<Message>();

        [SerializeField] private List<Message>
            freeModeMessages = new List<Message>();

        [Header("Assets")] [SerializeField] private GameObject pinoPinguino;

        [SerializeField] private MemoryChallenger challenger;

        [SerializeField] private AudioSource audioSource;

        [SerializeField] private CharMap charMap;

        [Header("UI")] [SerializeField] private GameObject tutorialPanel;

        [SerializeField] private GameObject backgroundPanel;

        [SerializeField] private Button continueButton;

        [SerializeField] private Button refuseButton;

        [SerializeField] private TMP_Text tutorialText;

        /// <summary>
        /// Replaced on every DisplayMessage call; UndoAction cancels the current one so the pending
        /// text display stops before another starts.
        /// </summary>
        private CancellationTokenSource source;


        private void Start()
        {
            GetMapInfo();
            // Continue goes through GameStateManager, so the stage advances only when
            // OnTutorialIncrease fires back into IncreaseTutorialStage.
            continueButton.onClick.AddListener(GameStateManager.UpdateTutorial);
            refuseButton.onClick.AddListener(UndoAction);

            // Both handlers are removed in OnDestroy, which also empties the char map that Start
            // filled.
            GameStateManager.OnTutorialStart += StartTutorial;
            GameStateManager.OnTutorialIncrease += IncreaseTutorialStage;
        }

        private void OnDestroy()
        {
            GameStateManager.OnTutorialStart -= StartTutorial;
            GameStateManager.OnTutorialIncrease -= IncreaseTutorialStage;
            ClearMapInfo();
        }

        private void GetMapInfo()
        {
            // Copies each dialogue character's letter and clip into mappedInfo, which DisplayText
            // receives through charMap.
            for (var i = 0; i < charMap.DialogueChars.Count; i++)
                charMap.mappedInfo.Add(charMap.DialogueChars[i].Letter, charMap.DialogueChars[i].CharClip);
        }

        private void ClearMapInfo()
        {
            charMap.mappedInfo.Clear();
        }


        private void StartTutorial()
        {
            // Kept disabled during dialogue; it is re-enabled only when a Special message finishes
            // displaying.
            challenger.enabled = false;
            isTutorialOn = true;
            tutorialPanel.SetActive(true);

            tutorialStage = 0;
            refusedStage = 0;
            // The same challenge/free-mode choice is repeated in IncreaseTutorialStage and
            // UndoAction, so all three read the same list.
            if (MemoryTilesUIManager.IsChallengeActive)
                DisplayMessage(tutorialMessages, tutorialStage);
            else
                DisplayMessage(freeModeMessages, tutorialStage);
        }

        private void IncreaseTutorialStage()
        {
            if (isTutorialOn)
            {
                tutorialStage++;
                if (MemoryTilesUIManager.IsChallengeActive)
                    DisplayMessage(tutorialMessages, tutorialStage);
                else
                    DisplayMessage(freeModeMessages, tutorialStage);
            }
            else
            {
                refusedStage++;
                DisplayMessage(interruptedTutorialMessages, refusedStage, false);
            }
        }

        private async void DisplayMessage(List<Message> _messageList, int _stageType, bool _tutorialActive = true)
        {
            source = new CancellationTokenSource();
            var token = source.Token;

            // Unity's object check: if the button has been destroyed, nothing is shown at all.
            if (continueButton)
            {
                continueButton.gameObject.SetActive(false);

                // Refusing is not offered on the last message; with 5 messages, stage 4 hides the
                // refuse button.
                if (_messageList.Count - 1 == _stageType)
                    refuseButton.gameObject.SetActive(false);

                if (!backgroundPanel.activeSelf)
                    backgroundPanel.SetActive(true);

                // Set before awaiting, so a refuse press during the text already sees the new
                // mode.
                isTutorialOn = _tutorialActive;
                await DialogueManager.DisplayText(_messageList, _stageType, tutorialText, audioSource, charMap, source,
                    token);

                // A cancelled display only restores the pitch; the buttons stay hidden because
                // UndoAction has already started the next display.
                if (token.IsCancellationRequested)
                    audioSource.pitch = 1f;
                else
                {
                    continueButton.gameObject.SetActive(true);

                    // finisce il tutorial, riattiva il pulsante refuse e avvia il gioco
                    if (_messageList.Count - 1 < _stageType)
                    {
                        // Reached when the stage exceeds the last index: with 5 messages, stage 5
                        // restores refuse, closes the panel and starts the game.
                        refuseButton.gameObject.SetActive(true);
                        tutorialPanel.SetActive(false);

                        isTutorialOn = false;
                        GameStateManager.StartGame();
                    }
                    else
                    {
                        // inizializza la sfida
                        if (_messageList[_stageType].messageType == Message.MessageType.Special)
                        {
                            // The player takes over: input is activated half a second after the
                            // challenger, continue button and background are put away.
                            challenger.enabled = true;
                            continueButton.gameObject.SetActive(false);
                            backgroundPanel.SetActive(false);

                            await new WaitForSeconds(.5f);
                            GameStateManager.ActivateInput(0);
                        }
                    }
                }
            }
        }

        private void UndoAction()
        {
            // Cancel first, so the awaited display returns early instead of showing buttons; then
            // it switches lists: an interrupted message if the tutorial was on, otherwise the
            // regular message at tutorialStage, which turns the tutorial back on.
            source.Cancel();
            if (isTutorialOn)
                DisplayMessage(interruptedTutorialMessages, refusedStage, false);
            else
                DisplayMessage(MemoryTilesUIManager.IsChallengeActive ? tutorialMessages : freeModeMessages, tutorialStage);
        }
    }
}
