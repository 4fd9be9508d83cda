/*
 * Sets up chat when a cutscene ends, and watches the keyboard for a fixed key sequence that
 * unlocks a speed mode. If multiplayer is active and no ChatManager exists, it adds one with a
 * random short user id, instantiates the desktop chat UI into this scene and joins chat. Once
 * unlocked, holding Space speeds up time and raises the static isCheating flag.
 */
using Zenroro.SchoolMetaverse.StrutturaBase;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ValroMex.Scripts.Runtime
{
    public class ChatActivator : MonoBehaviour
    {
        [SerializeField] private ChatUI chatPrefabDesktop;
        [SerializeField] private ChatUI chatPrefabMobile;

        [SerializeField] private bool _allowDebugChat = true;

        #region Cheat Code

        /// <summary>
        /// Keys must come in this order; any other key or mouse press resets progress.
        /// </summary>
        private string[] cheatCode = { "s", "k", "q", "u", "o", "l", "a", "6", "9" };
        private int cheatIndex;
        /// <summary>
        /// Never cleared once set, so after unlocking, Update only runs Cheat.
        /// </summary>
        private bool cheatOn;
        public static bool isCheating;

        #endregion

        private void Awake()
        {
            // Unsubscribed in OnDestroy so that a destroyed instance is not called back.
            SchoolEvents.OnCutsceneEnded += OnSceneLoaded;
        }

        private void Update()
        {
            if (!cheatOn)
            {
                UnlockCheat();
                return;
            }

            Cheat();
        }

        private void OnDestroy()
        {
            SchoolEvents.OnCutsceneEnded -= OnSceneLoaded;
        }

        #region Setups

        private void CreateChatUI()
        {
            var chatUI = Instantiate(chatPrefabDesktop);
            SceneManager.MoveGameObjectToScene(chatUI.gameObject, gameObject.scene);
        }

        private void CreateChatManager()
        {
            var chatManagerObject = new GameObject("# Chat Manager");
            var chatManager = chatManagerObject.AddComponent<ChatManager>();
            SceneManager.MoveGameObjectToScene(chatManagerObject, gameObject.scene);
            // The id is User# plus the first five characters of a new GUID string, e.g.
            // User#3f2a9.
            chatManager.SetUserID("User#" + System.Guid.NewGuid().ToString().Substring(0, 5));
        }

        #endregion

        #region Cheat Logic

        private void UnlockCheat()
        {
            if (Input.anyKeyDown) //a key has been pressed
            {
                //check if the next key in the code is pressed
                if (Input.GetKeyDown(cheatCode[cheatIndex]))
                {
                    //add 1 to our sequence progress
                    cheatIndex++;
                }
                else //if wrong key pressed, reset progress
                {
                    // The wrong key does not count as a new first key, so the sequence must be
                    // retyped from its start.
                    cheatIndex = 0;
                }

                //if the actual sequence is finished, execute whatever we want
                if (cheatIndex == cheatCode.Length)
                    cheatOn = true;
            }
        }

        private void Cheat()
        {
            if (Input.GetKey(KeyCode.Space))
            {
                isCheating = true;
                // Game time runs four times faster only while Space is held; releasing it restores
                // 1.
                Time.timeScale = 4;
            }
            else
            {
                isCheating = false;
                Time.timeScale = 1;
            }
        }

        #endregion

        #region When Scene loads

        private void OnSceneLoaded()
        {
            // The ChatManager.Instance check keeps repeated cutscene events from building a second
            // chat setup.
            if (!StaticheFusion.isMultiplayerActive) return;
            if (ChatManager.Instance) return;
            CreateChatManager();
            CreateChatUI();
            ChatManager.JoinChatSystem();
        }

        #endregion
    }
}
