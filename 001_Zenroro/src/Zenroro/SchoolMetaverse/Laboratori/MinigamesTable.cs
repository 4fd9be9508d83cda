/*
 * Shows a prompt menu when a collider tagged Player enters this trigger, swaps it for a game
 * selection menu when its button is pressed, and loads one of two minigame scenes chosen from that
 * menu. Leaving the trigger hides both menus, and closing the selection menu brings the prompt
 * back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.Laboratori
{
    public class MinigamesTable : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private GameObject triggerMenu;
        [SerializeField] private Button openGameMenuButton;
        
        [SerializeField, Space(10f)] private GameObject gameSelectionMenu;
        [SerializeField] private Button memoryTilesButton;
        [SerializeField] private Button melodyGuesserButton;
        [SerializeField] private Button closePanelButton;

        private void Start()
        {
            openGameMenuButton.onClick.AddListener(OpenMenu);
            memoryTilesButton.onClick.AddListener(OpenMemoryTiles);
            melodyGuesserButton.onClick.AddListener(OpenMelodyGuesser);
            closePanelButton.onClick.AddListener(CloseMenu);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
               
            triggerMenu.SetActive(true);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            
            triggerMenu.SetActive(false);
            // The selection menu is hidden too so it does not stay open after the player walks
            // away.
            gameSelectionMenu.SetActive(false);
        }

        private void OpenMenu()
        {
            gameSelectionMenu.SetActive(true);
            triggerMenu.SetActive(false);
        }
        
        private void CloseMenu()
        {
            gameSelectionMenu.SetActive(false);
            triggerMenu.SetActive(true);
        }
        
        private void OpenMemoryTiles()
        {
            // Loads in the default single mode, so the current scene is replaced once loading
            // finishes.
            SceneManager.LoadSceneAsync("MemoryTiles");
        }
        
        private void OpenMelodyGuesser()
        {
            SceneManager.LoadSceneAsync("MelodyGuesser");
        }
    }
}
