/*
 * Takes the user from an avatar selection menu to an in-world player avatar. Start wires the menu
 * buttons and login events, and LoadMenuAvatar shows a preview model and portrait, or the
 * placeholder when there is no URL. PreparePlayer saves the username, picks a spawn point, and
 * either builds a local player or hands the URL to the networked player object. The LOD loaders
 * download one avatar per AvatarConfig in turn, keep the first as the root, graft the later meshes
 * onto its skeleton and build a LODGroup. Failures go through OnLoadFailed to the placeholder
 * builders, and the shared fields playerAvatar, animator, meshRenderer and meshRenderersList are
 * overwritten by each load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenroro.Orientamento;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UI;
using Zenroro.UrlSystem.Runtime.Utility;
using DaltaNia.Scripts;
using Fusion;
using ReadyPlayerMe;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Zenroro.ReadyPlayerMe
{
    public class AvatarLoader : MonoBehaviour
    {
        [Header("Player")]
        [SerializeField] private GameObject avatarPlaceholder;
        /// <summary>
        /// Default spawn point; PreparePlayer swaps in one of the two guidance points below only
        /// for guests with a loaded school.
        /// </summary>
        [SerializeField] private Transform playerSpawnPoint;
        [SerializeField] private Transform playerGuidanceSpawnPoint;
        [SerializeField] private Transform playerGuidanceInternalSpawnPoint;
        [SerializeField] private PlayerController playerController;
        /// <summary>
        /// Assigned when the Animator's avatar asset name contains "Feminine"; every other name
        /// gets maleAnimatorController.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController femaleAnimatorController;
        [SerializeField] private RuntimeAnimatorController maleAnimatorController;
        /// <summary>
        /// Visual root of the local player, set by the first completed LOD download or by a
        /// placeholder builder; its parent is the player object, which ActivatePlayer and
        /// ActivateControls reach through transform.parent.
        /// </summary>
        [HideInInspector] public GameObject playerAvatar;
        /// <summary>
        /// Set to true by every completion handler, including the one for remote players, and never
        /// reset here.
        /// </summary>
        [HideInInspector] public bool isAvatarLoaded;
        /// <summary>
        /// Set to true by all three placeholder builders, including the remote one, and never
        /// cleared in this class.
        /// </summary>
        [HideInInspector] public bool IsPlaceholder;

        [Header("Avatar Selection Menu")]
        [SerializeField] private RawImage avatarProfileImage;
        [SerializeField] private TMP_InputField usernameField;
        [SerializeField] private GameObject menuCamera;
        [SerializeField] private GameObject avatarSelectionPanel;
        [SerializeField] private GameObject renderTexture;
        [SerializeField] private Button customizeAvatarButton;
        [SerializeField] private Button confirmAvatarButton;
        [SerializeField] private Button menuAvatarButton;
        [SerializeField] private Transform menuAvatarSpawnPoint;
        /// <summary>
        /// Current preview model under menuAvatarSpawnPoint; OnMenuAvatarLoad, PreparePlayer and
        /// the local loaders destroy it before it is replaced.
        /// </summary>
        private GameObject menuAvatar;

        [Header("Avatar Customization")]
        [SerializeField] private GameObject avatarCustomizationPanel;
        [SerializeField] private AvatarCreatorStateMachine avatarCreatorStateMachine;

        [Header("RPM Settings")]
        [SerializeField] private CoreSettings coreSettings;
        /// <summary>
        /// One entry per LOD level, loaded in array order; the array length sets the LOD count and
        /// transition heights, and entry 0 also serves the menu preview and remote players, so at
        /// least one entry is required.
        /// </summary>
        [SerializeField] private AvatarConfig[] avatarConfigs;
        /// <summary>
        /// Skinned mesh of the first LOD download; each later LOD mesh copies its rootBone and
        /// bones so one skeleton drives them all.
        /// </summary>
        private SkinnedMeshRenderer meshRenderer;
        /// <summary>
        /// Overwritten by every handler and placeholder builder, so it always refers to the most
        /// recently configured Animator.
        /// </summary>
        private Animator animator;
        /// <summary>
        /// Appended with the LOD number to mesh object names, e.g. a LOD 1 mesh gets "_LOD1" added.
        /// </summary>
        private const string LOD_MESH_SUFFIX = "_LOD";
        /// <summary>
        /// Key passed to Links.GetUrl to find the endpoint used by SaveAvatarOnServer.
        /// </summary>
        private const string k_avatarKey = "avatar-save-root";
        /// <summary>
        /// Added to every LOD transition height; it is the whole height of the last LOD, below
        /// which the avatar is culled.
        /// </summary>
        private const float CULL_TRANSITION = .05f;

        public static AvatarLoader Instance;
        /// <summary>
        /// Wait flag for LoadAvatarAsync; the loop polls it each frame and the local handlers clear
        /// it when a download ends.
        /// </summary>
        private bool loading;
        /// <summary>
        /// When true, Start opens the menu at once instead of waiting for login, the menu camera
        /// stays on after loading, and placeholders are not deactivated.
        /// </summary>
        public bool Testing;

        private void Awake()
        {
            // A second instance destroys its own GameObject; only the kept instance subscribes to
            // logout, which destroys it in turn.
            if (Instance != null && Instance != this)
                Destroy(gameObject);
            else
            {
                Instance = this;
                SchoolEvents.OnLogout += DestroyThis;
            }
        }

        /// <summary>
        /// Read once in Start from the main camera; LoadMenuAvatar restores it after Setup has
        /// narrowed the mask to the UI layer.
        /// </summary>
        int fullCullingMask;
        int uiCullingMask;

        private void Start()
        {
            fullCullingMask = Camera.main.cullingMask;
            // A single-bit mask of the layer index; with UI on layer 5 the mask is 1 << 5 = 32.
            uiCullingMask = 1 << LayerMask.NameToLayer("UI"); // Only render UI (for full black background.)
            
            // A username stored earlier by SaveUsername takes priority over the one in
            // StaticUserData.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("username")))
            {
                usernameField.text = PlayerPrefs.GetString("username");
            }
            else
            {
                usernameField.text = StaticUserData.username;
            }

            // Run once so the confirm button matches the prefilled name before any edit fires
            // onValueChanged.
            CheckUserName();
            
            customizeAvatarButton.onClick.AddListener(Setup);
            confirmAvatarButton.onClick.AddListener(PreparePlayer); 
            // isLogged stays false here, so LoadMenuAvatar gets null and the menu shows the
            // placeholder preview.
            menuAvatarButton.onClick.AddListener(() => PrepareAvatarMenu()); 
            usernameField.onValueChanged.AddListener((a => CheckUserName()));
            
            if (Testing)
            {
                PrepareAvatarMenu();
            }
            else
            {
                // Outside testing, the menu opens only when login is raised; AvatarSaved then
                // reloads the preview with the string the creator raises.
                SchoolEvents.OnLogin += PrepareAvatarMenu;
                avatarCreatorStateMachine.AvatarSaved += LoadMenuAvatar;
            }    
        }
        /// <summary>
        /// Unsubscribing handlers that were never added leaves C# events unchanged, so every
        /// subscription from Awake, Start and PrepareAvatarMenu can be removed here
        /// unconditionally.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            SchoolEvents.OnLogout -= DestroyThis;
            SchoolEvents.OnLogin -= PrepareAvatarMenu;
            avatarCreatorStateMachine.AvatarSaved -= LoadMenuAvatar;
            SchoolEvents.OnBusArrival -= ActivatePlayer;
        }

        /// <summary>
        /// Opens the selection menu with the HUD hidden and subscribes ActivatePlayer, which
        /// removes itself after its first run; isLogged true previews StaticUserData.avatar, false
        /// previews the placeholder.
        /// </summary>
        public void PrepareAvatarMenu(bool isLogged = false)
        {
            SchoolEvents.OnBusArrival += ActivatePlayer;
            SetVisibleHUD(false);
            avatarSelectionPanel.SetActive(true);
            renderTexture.SetActive(true);
            LoadMenuAvatar(isLogged ? StaticUserData.avatar : null);
        }

        /// <summary>
        /// Switches from the selection menu to the avatar creator: the main camera clears to a
        /// solid colour and draws only the UI layer, and the menu camera, panel and preview texture
        /// are hidden; LoadMenuAvatar later restores the full mask.
        /// </summary>
        public void Setup()
        {
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            Camera.main.cullingMask = uiCullingMask; // Only render UI
            avatarCustomizationPanel.SetActive(true);
            avatarCreatorStateMachine.RefreshCreator();
            menuCamera.SetActive(false);
            avatarSelectionPanel.SetActive(false);
            renderTexture.SetActive(false);
        }

        /// <summary>
        /// Returns to the selection menu and the skybox; the culling mask stays as Setup left it
        /// until LoadMenuAvatar restores it.
        /// </summary>
        public void CloseRPMCustomization(){
            menuCamera.SetActive(true);
            renderTexture.SetActive(true);
            avatarSelectionPanel.SetActive(true);
            avatarCustomizationPanel.SetActive(false);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
        }

        public void DestroyThis()
        {
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Toggles the parent object of the menu avatar button, so everything grouped under it
        /// shows or hides together.
        /// </summary>
        public void SetVisibleHUD(bool _value)
        {
            menuAvatarButton.transform.parent.gameObject.SetActive(_value);
        }

        /// <summary>
        /// Turns a model URL into a portrait URL and shows the downloaded image. Example:
        /// ".../abc.glb" gives id "abc.glb", then ".../v1/avatars/abc.glb", and the "glb" swap
        /// yields ".../abc.png"; an id without ".glb" such as "abc" gets ".png" appended instead.
        /// </summary>
        private async Task DownloadAvatarPreview(string _url)
        {
            string avatarId = _url.Replace("https://models.readyplayer.me/", "");
            string url = "https://api.readyplayer.me/v1/avatars/" + avatarId;
            
            if (url.Contains(".glb"))
            {
                url = url.Replace("glb", "png");
            }
            else
            {
                url = url + ".png";
            }
            var request = UnityWebRequestTexture.GetTexture(url);
            

            await request.SendWebRequest();

            // On failure the previous portrait stays on screen and only an error is logged;
            // nothing is thrown to the caller.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Texture2D avatarPreviewTexture = DownloadHandlerTexture.GetContent(request);
                avatarProfileImage.texture = avatarPreviewTexture;
            }
            else
            {
                Debug.LogError("Failed to download texture: " + request.error);
            }

            request.Dispose();
            request = null;
        }

        /// <summary>
        /// Names shorter than two characters disable the confirm button, e.g. "A" disables it and
        /// "Al" enables it; an empty field counts as length 0.
        /// </summary>
        private void CheckUserName()
        {
            if(usernameField.text.Length < 2 ){
                confirmAvatarButton.interactable = false;
            } else {
                confirmAvatarButton.interactable = true;
            }
        }


        /// <summary>
        /// Stored under "username", which Start reads back and the multiplayer loader sends with
        /// RPC_SetName.
        /// </summary>
        private void SaveUsername(){
            PlayerPrefs.SetString("username", usernameField.text);
        }

        /// <summary>
        /// Restores the menu view, including the full culling mask. An empty or null URL shows the
        /// placeholder and leaves StaticUserData.avatar unchanged; otherwise the URL is stored and
        /// the model is loaded with the first config, and OnMenuAvatarLoad or OnMenuAvatarLoadFail
        /// takes over.
        /// </summary>
        public async void LoadMenuAvatar(string _url)
        {
            menuCamera.SetActive(true);
            renderTexture.SetActive(true);
            avatarSelectionPanel.SetActive(true);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            Camera.main.cullingMask = fullCullingMask;
            if (string.IsNullOrEmpty(_url))
            {
                LoadingCanvasUI.Instance.UseBaseLoading(true);
                // Load the placeholder if the url is empty
                await DownloadAvatarPreview("https://models.readyplayer.me/63ebfb21291fee996b5f317b.glb");
                // The local variable shadows the field, so this. is needed to reach the prefab.
                var avatarPlaceholder = Object.Instantiate(this.avatarPlaceholder);
                LoadingCanvasUI.Instance.UseBaseLoading(false);
                ApplyToMenuAvatar(avatarPlaceholder);
                return;
            } 
            
            // Stored before loading so that OnMenuAvatarLoad, the failure retry and PreparePlayer
            // all read this URL.
            StaticUserData.avatar = _url;

            LoadingCanvasUI.Instance.UseBaseLoading(true);
           
            // Blocked until OnMenuAvatarLoad re-enables it.
            customizeAvatarButton.interactable = false;
            
            var avatarLoader = new AvatarObjectLoader(useDefaultAnimatorController: true)
            {
                Timeout = 60,
            };
            avatarCustomizationPanel.SetActive(false);
            
            // The preview always uses the first config, whatever the LOD list holds.
            avatarLoader.AvatarConfig = avatarConfigs[0];
            avatarLoader.OnCompleted += OnMenuAvatarLoad;
            avatarLoader.OnFailed += OnMenuAvatarLoadFail;
            
            

            StaticheFusion.uriLocalAvatar = _url;
            // Only the menu load passes the URL through GetAvatarPublicUrl; LoadAvatarAsync and
            // the multiplayer loaders pass it as given.
            avatarLoader.LoadAvatar(AvatarEndpoints.GetAvatarPublicUrl(_url));
            
        }

        /// <summary>
        /// Places a preview model at the menu spawn point. Only its direct children move to the
        /// "AvatarSelection" layer; the root and deeper descendants keep their layers. The
        /// controller is then chosen by the same Feminine rule as the player avatars.
        /// </summary>
        private void ApplyToMenuAvatar(GameObject _avatar)
        {
            _avatar.transform.SetParent(menuAvatarSpawnPoint);
            for (int i = 0; i < _avatar.transform.childCount; i++)
            {
                _avatar.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer("AvatarSelection");
            }

            _avatar.transform.position = menuAvatarSpawnPoint.position;
            _avatar.transform.rotation = menuAvatarSpawnPoint.rotation;

            menuAvatar = _avatar;

            animator = _avatar.GetComponent<Animator>();
            if (animator.avatar.name.Contains("Feminine"))
            { 
                animator.runtimeAnimatorController = femaleAnimatorController;
            }
            else
            {
                animator.runtimeAnimatorController = maleAnimatorController;
            }
        }
        
        /// <summary>
        /// Removes the old preview, resets the retry count and waits for the portrait before hiding
        /// the loading screen and placing the model, so image and model appear together.
        /// </summary>
        private async void OnMenuAvatarLoad(object sender, CompletionEventArgs args)
        {
            if (menuAvatar)
                Destroy(menuAvatar);
            counter = 0;
            await DownloadAvatarPreview(StaticUserData.avatar);
            LoadingCanvasUI.Instance.UseBaseLoading(false);
            customizeAvatarButton.interactable = true;
            ApplyToMenuAvatar(args.Avatar);
            
            
        }

        /// <summary>
        /// Failed preview loads since the last success; OnMenuAvatarLoad resets it to 0.
        /// </summary>
        int counter;
        /// <summary>
        /// The first failure retries the same URL (counter 1 &lt; 2). A second failure makes
        /// counter 2, so the URL is cleared and the placeholder path runs; since only a success
        /// resets the counter, any later failure goes straight to the placeholder.
        /// </summary>
        private void OnMenuAvatarLoadFail(object sender, FailureEventArgs args)
        {
            Debug.LogWarning("Failed to download avatar.");
            LoadingCanvasUI.Instance.UseBaseLoading(false);
            counter++;
            if (counter < 2)
            {
                LoadMenuAvatar(StaticUserData.avatar);
                return;
            }
            StaticUserData.avatar = "";
            LoadMenuAvatar(StaticUserData.avatar);
        }

        /// <summary>
        /// Confirms the menu choice: saves the username, sends the avatar when logged in, hides the
        /// menu behind the loading screen and removes the preview, then builds a local player or
        /// updates the networked one.
        /// </summary>
        public async void PreparePlayer()
        {
            SaveUsername();
            if(SchoolEvents.IsLoggedIn)
            {
                // Started without await, so the request runs while the player is prepared.
                SaveAvatarOnServer();
            }
            avatarSelectionPanel.SetActive(false);
            renderTexture.SetActive(false);
            LoadingCanvasUI.Instance.UseBaseLoading(true);

            if (menuAvatar)
                Destroy(menuAvatar);


            Transform spawnPoint = playerSpawnPoint;

            // Logged-in users always use playerSpawnPoint. Guests use the guidance or internal
            // point depending on Orientamento. A guest with no loaded school keeps playerSpawnPoint.
            if(SchoolEvents.IsLoggedIn)
            {
                spawnPoint = playerSpawnPoint;
            }
            else if(!SchoolEvents.IsLoggedIn && SchoolListData.LoadedSchool != null && SchoolListData.LoadedSchool.Orientamento)
            {
                spawnPoint = playerGuidanceSpawnPoint;
            }
            else if(!SchoolEvents.IsLoggedIn && SchoolListData.LoadedSchool != null && !SchoolListData.LoadedSchool.Orientamento)
            {
                spawnPoint = playerGuidanceInternalSpawnPoint;
            }
            

            // Without multiplayer the player object is created here from the PlayerController
            // prefab.
            if (!StaticheFusion.isMultiplayerActive)
            {
                GameObject fpsParent = null;
                //Instantiate player
                if (!GameObject.Find("FPS_Parent"))
                {
                    fpsParent = Instantiate(playerController.gameObject, spawnPoint.position,spawnPoint.rotation);
                    fpsParent.name = "FPS_Parent";
                }
                else
                {
                    fpsParent = GameObject.Find("FPS_Parent");
                }

                // Kept inactive until the avatar loader shows it with the school loaded, or
                // ActivatePlayer does on bus arrival.
                fpsParent.SetActive(false);
                // Raised before the avatar download starts.
                SchoolEvents.AvatarConfirmed();

                // Load the selected avatar
                if (!string.IsNullOrEmpty(StaticUserData.avatar))
                {
                    // Load the selected avatar to the SpawnPoint
                    LoadAvatarAsync(StaticUserData.avatar, fpsParent);
                }
                else if (string.IsNullOrEmpty(StaticUserData.avatar))
                {
                    // Load the placeholder if the url is not given.
                    LoadPlaceholderPlayer(fpsParent);
                }

            }
            else
            {
                // With no school loaded only AvatarConfirmed is raised; the loading screen set
                // above stays up and the networked player is not touched.
                if (!SchoolEvents.IsSchoolLoaded)
                {
                    SchoolEvents.AvatarConfirmed();
                    return;
                }
                // The networked local player is expected under the name "FPS_Parent" with a
                // PlayerControllerMultiplayer component.
                PlayerControllerMultiplayer playerLocal = GameObject.Find("FPS_Parent").GetComponent<PlayerControllerMultiplayer>();
                // The URI is cleared first; when no avatar is chosen it stays empty and only the
                // HUD returns.
                playerLocal.RPC_SetUri("");

                if (string.IsNullOrEmpty(StaticUserData.avatar))
                {
                    LoadingCanvasUI.Instance.UseBaseLoading(false);
                    SetVisibleHUD(true);
                    return;
                }

                playerLocal.RPC_SetBool(false);
                // A half-second pause separates the calls above from sending the new URI.
                await new WaitForSeconds(.5f);
                playerLocal.RPC_SetUri(StaticUserData.avatar);
                Debug.Log("Uri set!");
                LoadingCanvasUI.Instance.UseBaseLoading(false);
                SetVisibleHUD(true);
            }
            
        }

        /// <summary>
        /// Downloads the avatar once per config, in array order, waiting for each to end before the
        /// next. The first completion becomes playerAvatar; later ones only give their skinned
        /// mesh, rebound to the first skeleton. The renderers then form a LODGroup and the player
        /// is shown if the school is loaded.
        /// </summary>
        public async void LoadAvatarAsync(string _url, GameObject _player)
        {
            if (menuAvatar)
                Destroy(menuAvatar);
            
            // The avatar or placeholder of an earlier load is removed, so the new avatar can
            // take the playerAvatar slot.
            if (playerAvatar)
                Destroy(playerAvatar);
            
            // Cleared so that index i holds the mesh of avatarConfigs[i], the pairing
            // PrepareLODGroup relies on.
            meshRenderersList.Clear();
            bool failed = false;

            foreach (var avatar in avatarConfigs)
            {
                // The LOD enum value, used for the mesh name suffix and the sibling index.
                int localLod = (int) avatar.Lod;
                
                var avatarLoader = new AvatarObjectLoader(useDefaultAnimatorController: true)
                {
                    AvatarConfig = avatar
                };
                
                // The handlers are attached after LoadAvatar is called. The loop below then spins
                // until HandleCompleted or HandleFailed clears the flag, so only one download is
                // ever in flight.
                avatarLoader.LoadAvatar(_url);
                avatarLoader.OnCompleted += HandleCompleted;
                avatarLoader.OnFailed += HandleFailed;
                
                loading = true;

                while (loading)
                {
                    await Task.Yield();
                }

                // After a failure the placeholder has taken over. With the school already loaded no
                // arrival cutscene shows the player, so it is shown here.
                if (failed)
                {
                    if (SchoolEvents.IsSchoolLoaded)
                    {
                        _player.SetActive(true);
                        SetVisibleHUD(true);
                    }
                    return;
                }

                void HandleCompleted(object sender, CompletionEventArgs args)
                {
                    // playerAvatar was destroyed above and is null when this load starts, so the
                    // first completion becomes the root and later ones take the else branch.
                    if (!playerAvatar)
                    {
                        if(!Testing)
                            menuCamera.SetActive(false);
                        
                        var playerAvatarRef = args.Avatar;
                        playerAvatar = playerAvatarRef;
                        animator = playerAvatarRef.GetComponent<Animator>();
                        if (animator.avatar.name.Contains("Feminine"))
                        { 
                            animator.runtimeAnimatorController = femaleAnimatorController;
                        }
                        else
                        {
                            animator.runtimeAnimatorController = maleAnimatorController;
                        }
                        // The avatar's own Animator is disabled; an Animator on the player object
                        // gets the same controller and avatar, with root motion on, and does the
                        // animating.
                        animator.applyRootMotion = true;
                        animator.enabled = false;
                        playerAvatarRef.transform.SetParent(_player.transform);
                        playerAvatarRef.transform.localPosition = Vector3.zero;
                        playerAvatarRef.transform.rotation = _player.transform.rotation;
                        Animator animatorRef;
                        if (!_player.GetComponent<Animator>())
                        {
                            animatorRef = _player.AddComponent<Animator>();
                        }
                        else
                        {
                            animatorRef = _player.GetComponent<Animator>();
                        }
                        animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
                        animatorRef.applyRootMotion = true;
                        animatorRef.avatar = animator.avatar;
                        isAvatarLoaded = true;

                        // Kept inactive until the loop ends and playerAvatar is activated after
                        // PrepareLODGroup.
                        playerAvatarRef.SetActive(false);

                        meshRenderer = playerAvatarRef.GetComponentInChildren<SkinnedMeshRenderer>(true);
                        // With config LOD 0 this appends "_LOD0" to the mesh object's name; the
                        // double assignment writes the same value twice.
                        meshRenderer.transform.name = meshRenderer.transform.name = meshRenderer.transform.name +
                                                      String.Format("{0}{1}", LOD_MESH_SUFFIX, localLod);
                        meshRenderer.enabled = false;
                        meshRenderersList.Add(meshRenderer);
                    }
                    else
                    {
                        // Later LODs borrow the first mesh's root bone and bones, so every LOD
                        // deforms with the single skeleton under playerAvatar.
                        var meshRendererTemp = args.Avatar.GetComponentInChildren<SkinnedMeshRenderer>();
                        meshRendererTemp.rootBone = meshRenderer.rootBone;
                        meshRendererTemp.bones = meshRenderer.bones;
                        meshRendererTemp.transform.name += string.Format("{0}{1}", LOD_MESH_SUFFIX, localLod);
                        
                        meshRendererTemp.transform.SetParent(playerAvatar.transform);
                        meshRendererTemp.gameObject.transform.position = playerAvatar.transform.position;
                        meshRendererTemp.gameObject.transform.eulerAngles = playerAvatar.transform.eulerAngles;
                        // The LOD value becomes the child index, e.g. the LOD 2 mesh is placed as
                        // child 2.
                        meshRendererTemp.transform.SetSiblingIndex(localLod);
                        meshRendererTemp.enabled = false;
                        meshRenderersList.Add(meshRendererTemp);
                        
                        // The mesh was reparented first, so destroying the rest of this download
                        // keeps it alive under playerAvatar.
                        Destroy(args.Avatar);
                    }
                    loading = false;

                }
            }

            // Needs one renderer per config in meshRenderersList, which the loop provides when
            // every download completes.
            PrepareLODGroup(playerAvatar, meshRenderersList);

            playerAvatar.SetActive(true);

            // Raised even when the school is not loaded; the player object then stays inactive
            // until ActivatePlayer runs on bus arrival.
            SchoolEvents.AvatarLoaded();
             
            if (SchoolEvents.IsSchoolLoaded)
            {
                LoadingCanvasUI.Instance.UseBaseLoading(false);

                _player.SetActive(true);
                SetVisibleHUD(true);
            }

            void HandleFailed(object sender, FailureEventArgs args)
            {
                failed = true;
                loading = false;
                // A partly loaded avatar is dropped, so the placeholder takes its place.
                Destroy(playerAvatar);
                playerAvatar = null;
                OnLoadFailed(_player, args);
            }
        }

        /// <summary>
        /// Loads an avatar for a networked player. The local player gets the full LOD sequence, as
        /// in LoadAvatarAsync, then SetupPlayer, its name and the HUD; any other player is handed
        /// to LoadRemoteAvatarMultiplayerAsync, which loads one model without LODs.
        /// </summary>
        public async void LoadAvatarMultiplayerAsync(string _url, GameObject _player)
        {

            bool loadingAvatar = false;
            bool failed = false;

            // This local list is never filled; the LOD meshes go into meshRenderersList, from which
            // the LODGroup is built.
            List<SkinnedMeshRenderer> meshRenderers = new List<SkinnedMeshRenderer>();
            
            if (_player.GetComponent<PlayerControllerMultiplayer>() == PlayerControllerMultiplayer.Local)
            {
                // Cleared without destroying, so the first completion below becomes the new root.
                playerAvatar = null;
                if (menuAvatar)
                    Destroy(menuAvatar);

                // Hidden behind the loading screen until the avatar is ready and the school is
                // loaded.
                _player.SetActive(false);
                LoadingCanvasUI.Instance.UseBaseLoading(true);
                
                meshRenderersList.Clear();
            }
            else
            {
                LoadRemoteAvatarMultiplayerAsync(_url, _player);
                return;
            }

            foreach (var avatar in avatarConfigs)
            {
                var localLod = (int) avatar.Lod;
                
                var avatarLoader = new AvatarObjectLoader(useDefaultAnimatorController: true)
                {
                    AvatarConfig = avatar
                };

                avatarLoader.LoadAvatar(_url);
                avatarLoader.OnCompleted += HandleCompleted;
                avatarLoader.OnFailed += HandleFailed;

                loadingAvatar = true;

                while (loadingAvatar)
                {
                    await Task.Yield();
                }

                // After a failure the placeholder has taken over; the player is shown as below.
                if (failed)
                {
                    if (SchoolEvents.IsSchoolLoaded)
                    {
                        _player.SetActive(true);
                        SetVisibleHUD(true);
                    }
                    return;
                }

                void HandleCompleted(object sender, CompletionEventArgs args)
                {
                    if (!playerAvatar)
                    {
                        if(!Testing)
                            menuCamera.SetActive(false);
                        var playerAvatarRef = args.Avatar;
                        playerAvatar = playerAvatarRef;
                        animator = playerAvatarRef.GetComponent<Animator>();
                        if (animator.avatar.name.Contains("Feminine"))
                        { 
                            animator.runtimeAnimatorController = femaleAnimatorController;
                        }
                        else
                        {
                            animator.runtimeAnimatorController = maleAnimatorController;
                        }
                        animator.applyRootMotion = true;
                        animator.enabled = false;
                        playerAvatarRef.transform.SetParent(_player.transform);
                        playerAvatarRef.transform.localPosition = Vector3.zero;
                        playerAvatarRef.transform.rotation = _player.transform.rotation;
                        Animator animatorRef;
                        if (!_player.GetComponent<Animator>())
                        {
                            animatorRef = _player.AddComponent<Animator>();
                        }
                        else
                        {
                            animatorRef = _player.GetComponent<Animator>();
                        }
                        animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
                        animatorRef.applyRootMotion = true;
                        animatorRef.avatar = animator.avatar;
                        isAvatarLoaded = true;

                        playerAvatarRef.SetActive(false);

                        //* Setting first avatar mesh
                        meshRenderer = playerAvatarRef.GetComponentInChildren<SkinnedMeshRenderer>(true);
                        meshRenderer.transform.name = meshRenderer.transform.name = meshRenderer.transform.name + String.Format("{0}{1}", LOD_MESH_SUFFIX, localLod);
                        meshRenderer.enabled = false;
                        meshRenderersList.Add(meshRenderer);
                    }
                    else
                    {
                        var meshRendererTemp = args.Avatar.GetComponentInChildren<SkinnedMeshRenderer>();
                        meshRendererTemp.rootBone = meshRenderer.rootBone;
                        meshRendererTemp.bones = meshRenderer.bones;
                        meshRendererTemp.transform.name = meshRendererTemp.transform.name + String.Format("{0}{1}", LOD_MESH_SUFFIX, localLod);
                        
                        meshRendererTemp.transform.SetParent(playerAvatar.transform);
                        meshRendererTemp.transform.SetSiblingIndex(localLod);
                        meshRendererTemp.enabled = false;
                        meshRenderersList.Add(meshRendererTemp);
                        
                        Destroy(args.Avatar);
                    }
                    loadingAvatar = false;
                }
            }

            // The "Avatar-" prefix marks the finished local avatar; remote avatars get the same
            // prefix.
            playerAvatar.name = "Avatar-" + playerAvatar.name;
            PrepareLODGroup(playerAvatar, meshRenderersList);
            playerAvatar.SetActive(true);

            if (_player.GetComponent<PlayerControllerMultiplayer>() == PlayerControllerMultiplayer.Local)
            {
                // SetupPlayer gets the player's Animator that HandleCompleted filled with the
                // avatar's controller and avatar.
                _player.GetComponent<PlayerControllerMultiplayer>().SetupPlayer(_player.GetComponent<Animator>());
            }

            if (SchoolEvents.IsSchoolLoaded)
            {
                _player.SetActive(true);
                // Sends the username stored by SaveUsername, or an empty string if none was
                // stored.
                _player.GetComponent<PlayerControllerMultiplayer>().RPC_SetName(PlayerPrefs.GetString("username"));
                SetVisibleHUD(true);
            }

            // Unlike LoadAvatarAsync, the loading screen is lowered here whether or not the school
            // is loaded.
            SchoolEvents.AvatarLoaded();
            LoadingCanvasUI.Instance.UseBaseLoading(false);

            void HandleFailed(object sender, FailureEventArgs args)
            {
                failed = true;
                loadingAvatar = false;
                // A partly loaded avatar is dropped, so the placeholder takes its place.
                Destroy(playerAvatar);
                playerAvatar = null;
                OnLoadFailed(_player, args);
            }
        }

        /// <summary>
        /// Loads the first config's model for another player, parents it under that player with the
        /// shared Animator setup, then shows both. It leaves playerAvatar and meshRenderersList
        /// untouched but overwrites the shared animator field.
        /// </summary>
        public async void LoadRemoteAvatarMultiplayerAsync(string _url, GameObject _remotePlayer)
        {

            bool loadingAvatar = false;
            GameObject _remotePlayerAvatar = null;
            
            var avatarLoader = new AvatarObjectLoader(useDefaultAnimatorController: true)
            {
                AvatarConfig = avatarConfigs[0]
            };

            avatarLoader.LoadAvatar(_url);
            avatarLoader.OnCompleted += HandleCompleted;
            avatarLoader.OnFailed += HandleFailed;

            loadingAvatar = true;

            while (loadingAvatar)
            {
                await Task.Yield();
            }

            // After a failure OnLoadFailed has given the remote player a placeholder.
            if (!_remotePlayerAvatar)
                return;

            void HandleCompleted(object sender, CompletionEventArgs args)
            {
                // Each call uses a fresh local, so this branch runs once per load.
                if (!_remotePlayerAvatar)
                {
                    var playerAvatarRef = args.Avatar;
                    _remotePlayerAvatar = playerAvatarRef;
                    animator = playerAvatarRef.GetComponent<Animator>();
                    if (animator.avatar.name.Contains("Feminine"))
                    { 
                        animator.runtimeAnimatorController = femaleAnimatorController;
                    }
                    else
                    {
                        animator.runtimeAnimatorController = maleAnimatorController;
                    }
                    animator.applyRootMotion = true;
                    animator.enabled = false;
                    playerAvatarRef.transform.SetParent(_remotePlayer.transform);
                    playerAvatarRef.transform.localPosition = Vector3.zero;
                    playerAvatarRef.transform.rotation = _remotePlayer.transform.rotation;
                    Animator animatorRef;
                    if (!_remotePlayer.GetComponent<Animator>())
                    {
                        animatorRef = _remotePlayer.AddComponent<Animator>();
                    }
                    else
                    {
                        animatorRef = _remotePlayer.GetComponent<Animator>();
                    }
                    animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
                    animatorRef.applyRootMotion = true;
                    animatorRef.avatar = animator.avatar;
                    // This sets the shared isAvatarLoaded flag, also read for the local player.
                    isAvatarLoaded = true;

                    playerAvatarRef.SetActive(false);

                }
                loadingAvatar = false;
            }
            
            // Reached only after a successful load; the player and avatar are shown together.
            _remotePlayerAvatar.name = "Avatar-" + _remotePlayerAvatar.name;
            _remotePlayer.SetActive(true);
            _remotePlayerAvatar.SetActive(true);
            
            //* Correct animation on start
            _remotePlayer.GetComponent<Animator>().Rebind();
            // Rebind picks up the newly parented bones and Update(0) evaluates the first pose
            // without advancing time.
            _remotePlayer.GetComponent<Animator>().Update(0);
            
            void HandleFailed(object sender, FailureEventArgs args)
            {
                loadingAvatar = false;
                OnLoadFailed(_remotePlayer, args);
            }
        }
        
        /// <summary>
        /// Filled by the local loaders in config order and read by PrepareLODGroup; shared by every
        /// local load and cleared at the start of each.
        /// </summary>
        private readonly List<SkinnedMeshRenderer> meshRenderersList = new List<SkinnedMeshRenderer>();

        /// <summary>
        /// Adds a LODGroup with one LOD per config, each holding the matching renderer, and
        /// re-enables the renderers the handlers disabled. Bounds are recalculated after the LODs
        /// are set, so they cover the meshes just added.
        /// </summary>
        private void PrepareLODGroup(GameObject _playerAvatar, List<SkinnedMeshRenderer> meshRenderers)
        {
            

            var lodGroup = _playerAvatar.AddComponent<LODGroup>();
            
            LOD[] lods = new LOD[avatarConfigs.Length];
            
            for (int i = 0; i < avatarConfigs.Length; i++)
            {
                meshRenderers[i].enabled = true;
                lods[i] = new LOD(CalculateTransitionHeight(i), new[] {meshRenderers[i]});
            }
            
            lodGroup.SetLODs(lods);
            lodGroup.RecalculateBounds();
        }
        
        /// <summary>
        /// Gives 1 - (i + 1) / n + 0.05 for n configs. With n = 3: LOD 0 about 0.717, LOD 1 about
        /// 0.383, LOD 2 0.05, so heights fall with the index as LODGroup requires; with n = 1 the
        /// single LOD gets 0.05.
        /// </summary>
        private float CalculateTransitionHeight(int lodConfig)
        {
            var transitionHeight = (lodConfig + 1f) / avatarConfigs.Length;
            return 1 - transitionHeight + CULL_TRANSITION;
        }

        /// <summary>
        /// Any failed load falls back to the placeholder, whether or not an avatar was loaded
        /// before.
        /// </summary>
        private void OnLoadFailed(GameObject _player, FailureEventArgs _args)
        {
            // Without a placeholder prefab nothing else happens, so the loading screen and the
            // hidden player stay as they were.
            if (!avatarPlaceholder)
            {
                Debug.Log("The avatar placeholder was not set!");
                return;
            }

            if (!StaticheFusion.isMultiplayerActive)
            {
                LoadPlaceholderPlayer(_player);
            }
            else
            {
                LoadPlaceholderPlayerMultiplayer(_player);
            }
        }

        /// <summary>
        /// If playerAvatar already exists it is shown with its player and the menu texture hidden.
        /// Otherwise a placeholder is built and wired like a downloaded avatar; the player object
        /// itself stays as it was.
        /// </summary>
        public void LoadPlaceholderPlayer(GameObject _player)
        {
            if (playerAvatar)
            { 
                playerAvatar.SetActive(true);
                playerAvatar.transform.parent.gameObject.SetActive(true);
                renderTexture.SetActive(false);
                SetVisibleHUD(true);
                LoadingCanvasUI.Instance.UseBaseLoading(false);
                return;
            }
            
            IsPlaceholder = true;
            
            var avatarRef = Instantiate(avatarPlaceholder);
            avatarRef.name = "Avatar Placeholder";
            playerAvatar = avatarRef;
            animator = avatarRef.GetComponent<Animator>();
            if (animator.avatar.name.Contains("Feminine"))
            { 
                animator.runtimeAnimatorController = femaleAnimatorController;
            }
            else
            {
                animator.runtimeAnimatorController = maleAnimatorController;
            }
            animator.applyRootMotion = true;
            animator.enabled = false;
            avatarRef.transform.SetParent(_player.transform);
            avatarRef.transform.localPosition = Vector3.zero;
            avatarRef.transform.rotation = _player.transform.rotation;
            Animator animatorRef;
            if (!_player.GetComponent<Animator>())
            {
                animatorRef = _player.AddComponent<Animator>();
            }
            else
            {
                animatorRef = _player.GetComponent<Animator>();
            }
            animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
            animatorRef.applyRootMotion = true;
            animatorRef.avatar = animator.avatar;
            // The placeholder's InfoImageManager is removed from the player copy.
            if (avatarRef.GetComponent<InfoImageManager>())
            {
                Destroy(avatarRef.GetComponent<InfoImageManager>());
            }

            if (!Testing)
            {
                avatarRef.SetActive(false);
            }

            
            playerAvatar.SetActive(true);

            // Raised even though the player object is not activated here; ActivatePlayer or
            // ActivateControls shows it.
            SchoolEvents.AvatarLoaded();

            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        /// <summary>
        /// Runs once on bus arrival: shows the player object, with PlayerController disabled
        /// outside multiplayer, and waits for the cutscene to end before ActivateControls enables
        /// it.
        /// </summary>
        void ActivatePlayer()
        {
            playerAvatar.transform.parent.gameObject.SetActive(true);

            if(!StaticheFusion.isMultiplayerActive)
            {
                playerAvatar.transform.parent.gameObject.GetComponent<PlayerController>().enabled = false;
            }

            renderTexture.SetActive(false);
            SchoolEvents.OnBusArrival -= ActivatePlayer;
            SchoolEvents.OnCutsceneEnded += ActivateControls;
        }

        /// <summary>
        /// For the local player with an avatar already loaded, it only shows it; for another player
        /// it hands off to LoadRemotePlaceholderPlayerMultiplayer. Otherwise it builds the local
        /// placeholder, calls SetupPlayer and raises AvatarLoaded.
        /// </summary>
        public void LoadPlaceholderPlayerMultiplayer(GameObject _player)
        {
            if (playerAvatar && _player.GetComponent<PlayerControllerMultiplayer>() == PlayerControllerMultiplayer.Local)
            {
                playerAvatar.SetActive(true);
                playerAvatar.transform.parent.gameObject.SetActive(true);
                renderTexture.SetActive(false);
                SetVisibleHUD(true);
                LoadingCanvasUI.Instance.UseBaseLoading(false);
                return;
            }

            IsPlaceholder = true;

            // The local player is hidden behind the loading screen while the placeholder is built
            // and is not shown again here.
            if (_player.GetComponent<PlayerControllerMultiplayer>() == PlayerControllerMultiplayer.Local)
            {
                _player.SetActive(false);
                LoadingCanvasUI.Instance.UseBaseLoading(true);
            }
            else
            {
                LoadRemotePlaceholderPlayerMultiplayer(_player);
                return;
            }

            var avatarRef = Instantiate(avatarPlaceholder);
            avatarRef.name = "Avatar Placeholder";
            playerAvatar = avatarRef;
            animator = avatarRef.GetComponent<Animator>();
            if (animator.avatar.name.Contains("Feminine"))
            {
                animator.runtimeAnimatorController = femaleAnimatorController;
            }
            else
            {
                animator.runtimeAnimatorController = maleAnimatorController;
            }
            animator.applyRootMotion = true;
            animator.enabled = false;
            avatarRef.transform.SetParent(_player.transform);
            avatarRef.transform.localPosition = Vector3.zero;
            avatarRef.transform.rotation = _player.transform.rotation;
            Animator animatorRef;
            if (!_player.GetComponent<Animator>())
            {
                animatorRef = _player.AddComponent<Animator>();
            }
            else
            {
                animatorRef = _player.GetComponent<Animator>();
            }
            animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
            animatorRef.applyRootMotion = true;
            animatorRef.avatar = animator.avatar;
            if (avatarRef.GetComponent<InfoImageManager>())
            {
                Destroy(avatarRef.GetComponent<InfoImageManager>());
            }

            if (!Testing)
            {
                avatarRef.SetActive(false);
            }

            
            playerAvatar.SetActive(true);

            if (_player.GetComponent<PlayerControllerMultiplayer>() == PlayerControllerMultiplayer.Local)
            {
                _player.GetComponent<PlayerControllerMultiplayer>().SetupPlayer(_player.GetComponent<Animator>());
            }

            SchoolEvents.AvatarLoaded();

            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        /// <summary>
        /// Gives another player a placeholder parented under it and shows both. playerAvatar is
        /// untouched, but IsPlaceholder and animator are shared and overwritten.
        /// </summary>
        public void LoadRemotePlaceholderPlayerMultiplayer(GameObject _remotePlayer)
        {
            IsPlaceholder = true;

            var avatarRef = Instantiate(avatarPlaceholder);
            avatarRef.name = "Avatar Placeholder";
            var _remotePlayerAvatar = avatarRef;
            animator = avatarRef.GetComponent<Animator>();
            if (animator.avatar.name.Contains("Feminine"))
            {
                animator.runtimeAnimatorController = femaleAnimatorController;
            }
            else
            {
                animator.runtimeAnimatorController = maleAnimatorController;
            }
            animator.applyRootMotion = true;
            animator.enabled = false;
            avatarRef.transform.SetParent(_remotePlayer.transform);
            avatarRef.transform.localPosition = Vector3.zero;
            avatarRef.transform.rotation = _remotePlayer.transform.rotation;
            Animator animatorRef;
            if (!_remotePlayer.GetComponent<Animator>())
            {
                animatorRef = _remotePlayer.AddComponent<Animator>();
            }
            else
            {
                animatorRef = _remotePlayer.GetComponent<Animator>();
            }
            animatorRef.runtimeAnimatorController = animator.runtimeAnimatorController;
            animatorRef.applyRootMotion = true;
            animatorRef.avatar = animator.avatar;
            if (avatarRef.GetComponent<InfoImageManager>())
            {
                Destroy(avatarRef.GetComponent<InfoImageManager>());
            }

            if (!Testing)
            {
                avatarRef.SetActive(false);
            }

            
            _remotePlayerAvatar.SetActive(true);
            _remotePlayer.SetActive(true);
        }

        /// <summary>
        /// Runs once when the cutscene ends: shows the player and enables its PlayerController
        /// outside multiplayer, or for a guest at a guidance school, then hides the menu texture,
        /// shows the HUD and unsubscribes.
        /// </summary>
        void ActivateControls()
        {
            if(!StaticheFusion.isMultiplayerActive)
            {
                playerAvatar.transform.parent.gameObject.SetActive(true);
                playerAvatar.transform.parent.gameObject.GetComponent<PlayerController>().enabled = true;
            }

            if(!SchoolEvents.IsLoggedIn && SchoolListData.LoadedSchool.Orientamento)
            {
                playerAvatar.transform.parent.gameObject.SetActive(true);
                playerAvatar.transform.parent.gameObject.GetComponent<PlayerController>().enabled = true;
            }
            renderTexture.SetActive(false);
            SetVisibleHUD(true);
            SchoolEvents.OnCutsceneEnded -= ActivateControls;
        }
        /// <summary>
        /// Username and avatar URL are sent as parameters, which CreateRequest escapes.
        /// </summary>
        private async void SaveAvatarOnServer()
        {
            Dictionary<string, string> formFields = new Dictionary<string, string>();

            formFields.Add("username", StaticUserData.username);
            formFields.Add("avatar", StaticUserData.avatar);

            await CreateRequest.Request(Links.GetUrl(k_avatarKey), formFields);
        }
    }
}
