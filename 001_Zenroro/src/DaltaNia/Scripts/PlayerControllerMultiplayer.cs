/*
 * Controls one networked player in a Fusion session: only the instance with input authority reads
 * input, moves and plays audio, while the networked name, avatar URI and placeholder flag carry
 * setup to every peer. Spawned sends those values to the state authority through RPCs, and the
 * OnChanged handlers then load the avatar or placeholder and set the name label on each copy. Each
 * frame Update turns InputManager values into animator parameters, turning and gravity, while
 * OnAnimatorMove applies the clips' root motion through the CharacterController. SetupPlayer picks
 * footstep clips and adds animation events that call PlaySound or PlayRun; audio triggers switch
 * those clips and the ambient sources.
 */
using Fusion;
using System.Net.Http;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenroro.ReadyPlayerMe;
using System.Linq;
using DaltaNia.Scripts;
using ValroMex.Scripts.Runtime;
using System;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace DaltaNia.Scripts
{
    public partial class PlayerControllerMultiplayer : NetworkBehaviour, IPlayerLeft
    {
        CharacterController controller;
        Vector3 playerVelocity;
        InputManager inputManager;
        Animator anim;
        /// <summary>
        /// Parameter IDs are hashed once so the per-frame SetFloat and SetBool calls skip string
        /// lookups.
        /// </summary>
        private readonly static int AnimProp_Speed = Animator.StringToHash("Speed");
        private readonly static int AnimProp_IsWalking = Animator.StringToHash("IsWalking");
        private readonly static int AnimProp_RotSpeed = Animator.StringToHash("RotSpeed");
        private readonly static int AnimProp_IsSitting = Animator.StringToHash("IsSitting");
        private readonly static int AnimProp_IsRotating = Animator.StringToHash("IsRotating");


        //VARIABILI DI MOVIMENTO

        [Range(0, 1.2f)]
        public float PlayerSpeed;
        /// <summary>
        /// Added to playerVelocity.y each frame while the controller is airborne.
        /// </summary>
        private float gravityValue = -9.81f;
        public bool IsMobile;
        /// <summary>
        /// Movement input times PlayerSpeed, doubled while sprint is held: with input 1 and
        /// PlayerSpeed 1.2 it is 1.2, or 2.4 when sprinting. It also slows turning and drives the
        /// Speed parameter that PlayRun checks.
        /// </summary>
        float inputMagnitude;

        private Button swapCameraBtn;
        private bool isSpawnedJoystick;
        private bool isFpsMode;


        //OBJETTO SPAWNATO ASSOCIATO A PlayerControllerMultiplayer COMPOSTO DA: Joystick, TpsCam, FpsCam, PlayerUtils
        [SerializeField] GameObject Joystick;
        [SerializeField] GameObject TpsCam;
        [SerializeField] GameObject FpsCam;
        [SerializeField] GameObject PlayerUtils;


        [SerializeField] TMP_Text UsernameText;


        /// <summary>
        /// Holds up to 512 characters; OnNameChange runs on each copy when it changes.
        /// </summary>
        [Networked(OnChanged = nameof(OnNameChange)), Capacity(512), UnityEngine.SerializeField] ref NetworkString<_512> Username => ref MakeRef<NetworkString<_512>>();
        /// <summary>
        /// Set through RPC_SetBool when no stored avatar URI exists; its handler loads the
        /// placeholder avatar.
        /// </summary>
        [Networked(OnChanged = nameof(IsPlaceholder)), UnityEngine.SerializeField] ref NetworkBool isPlaceholder => ref MakeRef<NetworkBool>();

        AvatarLoader runtimeAvatarLoader;

        // Random Footstep
        private bool hasFootsteps = false;
        private AudioSource audiorun;

        // Zone reverb
        private int colliderCount = 0;
        private AudioClip step01;
        private AudioClip step02;
        /// <summary>
        /// The clip played last; PlaySound and PlayRun compare against it to alternate step01 and
        /// step02.
        /// </summary>
        private AudioClip lastStep;

        [Networked(OnChanged = nameof(OnUriChanged)), Capacity(512), UnityEngine.SerializeField] ref NetworkString<_512> UriAvatar => ref MakeRef<NetworkString<_512>>();

        /// <summary>
        /// Assigned in Spawned to the copy with input authority.
        /// </summary>
        public static PlayerControllerMultiplayer Local { get; set; }



        // Start is called before the first frame update
        void Start()
        {
        }

        void OnEnable()
        {
            // anim is still null on the first enable, so this only starts animator sync on later
            // enables of the local player.
            if (anim && Object.HasInputAuthority)
            {
                gameObject.GetComponent<NetworkAnimatorSync>().Initialize(anim);
            }
        }



        /// <summary>
        /// Applies the animator's root motion through the CharacterController, so forward movement
        /// comes from the clips and still collides with the world; only the local player moves, and
        /// only once an avatar or placeholder is loaded.
        /// </summary>
        void OnAnimatorMove()
        {
            if (!Object.HasInputAuthority) return;
            if (!controller.enabled) return;
            if (!AvatarLoader.Instance.isAvatarLoaded && !AvatarLoader.Instance.IsPlaceholder) return;
            if (!anim) anim = GetComponent<Animator>();
            Vector3 playerDeltaMovement = anim.deltaPosition;
            controller.Move(playerDeltaMovement);
        }
        void OnDestroy()
        {
            Debug.Log("mi sono distrutto");
            // The local player's last position is stored in StaticheFusion.LastValidPosition when
            // its object is destroyed.
            if (Local == this) StaticheFusion.LastValidPosition = transform.position;
        }


        public override void Spawned()
        {
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, UnityEngine.SceneManagement.SceneManager.GetSceneByName("Startup"));
            if (Object.HasInputAuthority)
            {

                name = "FPS_Parent";
                runtimeAvatarLoader = GameObject.Find("AvatarLoader").GetComponent<AvatarLoader>();

                // A stored URI is written locally and sent to the state authority; with none, the
                // placeholder flag is raised instead.
                if (StaticheFusion.uriLocalAvatar != null && StaticheFusion.uriLocalAvatar != "")
                {
                    UriAvatar = StaticheFusion.uriLocalAvatar; RPC_SetUri(UriAvatar.ToString());
                }
                else
                {
                    RPC_SetBool(true);
                }

                // PlayerPrefs.GetString returns an empty string when the key is missing, so the
                // name can be empty.
                RPC_SetName(PlayerPrefs.GetString("username"));
 
                Instantiate(PlayerUtils, gameObject.transform.position, Quaternion.identity, gameObject.transform);

                // Unity names an instantiated copy with a "(Clone)" suffix, which this lookup
                // relies on when no TpsCam was assigned.
                if (!TpsCam)
                    TpsCam = transform.Find("PlayerUtils(Clone)").Find("TpsCamera").gameObject;


                Local = this;
                inputManager = gameObject.GetComponentInChildren<InputManager>();
                controller = GetComponent<CharacterController>();



            }


        }

        void Update()
        {
            if (!Object.HasInputAuthority)
                return;
            // Same gate as OnAnimatorMove: no input is read until an avatar or placeholder is
            // ready.
            if (!AvatarLoader.Instance.isAvatarLoaded && !AvatarLoader.Instance.IsPlaceholder) return;

            GetFixedMovement();
        }



        private void OnTriggerEnter(Collider other)
        {
            if (!Object.HasInputAuthority)
                return;

            if (!other.CompareTag("AudioTrigger")) return;


            // Only the trigger named GymTrigger toggles the reverb filter on the steps source;
            // exit turns it off again.
            if (other.name == "GymTrigger")
            {
                AudioManager.Instance.StepsSource.gameObject.GetComponent<AudioReverbFilter>().enabled = true;
            }
            // Counting before UpdateColliderCount lets it choose floor or grass clips from the new
            // total.
            colliderCount++;
            UpdateColliderCount(other, true);


        }
        private void OnTriggerExit(Collider other)
        {
            if (!Object.HasInputAuthority)
                return;

            if (!other.CompareTag("AudioTrigger")) return;


            if (other.name == "GymTrigger")
            {
                AudioManager.Instance.StepsSource.gameObject.GetComponent<AudioReverbFilter>().enabled = false;
            }

            colliderCount--;
            UpdateColliderCount(other, false);
        }



        private void OnDisable()
        {
            // Resets the count so a re-enabled player starts with no overlapped triggers.
            colliderCount = 0;
        }

        public void SetupPlayer(Animator avatarAnimator)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                SetUpMobile();
            }

            if (!AudioManager.Instance)
            {
                return;
            }

            step01 = AudioManager.Instance.FootstepGrass01;
            step02 = AudioManager.Instance.FootstepGrass02;

            if (!hasFootsteps)
            {
                CreateEvent(avatarAnimator);
            }
        }

        private void UpdateColliderCount(Collider _collider, bool _entered)
        {
            // Example: entering an "Interior" trigger takes the count from 0 to 1, selects floor
            // steps and swaps outdoor sounds for interior ambience; leaving it drops to 0 and
            // restores grass steps and outdoor sounds.
            if (colliderCount > 0)
            {
                step01 = AudioManager.Instance.FootstepFloor01;
                step02 = AudioManager.Instance.FootstepFloor02;

                if (_collider.name.Contains("Interior") & _entered)
                {
                    if (AudioManager.Instance.InteriorsSource.isPlaying)
                    {
                        return;
                    }
                    AudioManager.Instance.SFXSource.Pause();
                    AudioManager.Instance.WindSource.Pause();
                    AudioManager.Instance.InteriorsSource.Play();
                }
                else if (_collider.name.Contains("Floor") & _entered)
                {
                    if (AudioManager.Instance.SFXSource.isPlaying)
                    {
                        return;
                    }
                    AudioManager.Instance.SFXSource.Play();
                    AudioManager.Instance.WindSource.Play();
                    AudioManager.Instance.InteriorsSource.Pause();
                }
            }
            else
            {

                step01 = AudioManager.Instance.FootstepGrass01;
                step02 = AudioManager.Instance.FootstepGrass02;

                // If the outdoor source is already playing, the ambience is left unchanged.
                if (AudioManager.Instance.SFXSource.isPlaying)
                {
                    return;
                }
                AudioManager.Instance.SFXSource.Play();
                AudioManager.Instance.WindSource.Play();
                AudioManager.Instance.InteriorsSource.Pause();
            }

        }

        private void GetFixedMovement()
        {



            // While any UI object is selected in the EventSystem, input is ignored and the
            // animator parameters are brought to zero.
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
            {
                StopMovement();
                return;
            }

            // anim is only set by CreateEvent or OnAnimatorMove, so nothing runs until one of them
            // has done so.
            if (!anim) return;

            if (audiorun == null)
            {
                audiorun = GameObject.Find("RunningAudio").GetComponent<AudioSource>();
            }

            float movement = inputManager.GetFixedMovement();
            float rotationInput = inputManager.GetFixedRotation();

            // The running sound plays only while ChatActivator.isCheating is set and the move
            // input is forward (above zero); otherwise it is paused.
            if (ChatActivator.isCheating && Object.HasInputAuthority)
            {
                if (movement > 0f)
                {
                    if (!audiorun.isPlaying)
                    {
                        audiorun.Play();
                    }
                }
                else
                {
                    audiorun.Pause();
                }
            }
            else
            {
                audiorun.Pause();
            }

            inputMagnitude = movement * PlayerSpeed;
            if (inputManager.GetSprint() > 0f)
                inputMagnitude *= 2f;




            //Hashing su animator
            anim.SetFloat(AnimProp_Speed, inputMagnitude, 0.05f, Time.deltaTime);
            // The 0.05 damp time eases each float toward its target instead of jumping.
            anim.SetFloat(AnimProp_RotSpeed, rotationInput, 0.05f, Time.deltaTime);
            anim.SetBool(AnimProp_IsWalking, movement != 0.0f);
            // The turn that follows is rotationInput × 90 × (1.5 − 0.5 × inputMagnitude) degrees
            // per second: 135 standing still, 90 at magnitude 1, 27 at magnitude 2.4.
            anim.SetBool(AnimProp_IsRotating, rotationInput != 0.0f);
            //Hashing su animator
            transform.Rotate(Vector3.down, rotationInput * 90 * Time.deltaTime * (1.5f - inputMagnitude * 0.5f));

            // Only playerVelocity.y is ever changed, so this Move applies gravity alone;
            // horizontal movement comes from OnAnimatorMove.
            controller.Move(playerVelocity * Time.deltaTime);

            if (controller.isGrounded)
            {
                // Resetting while grounded stops fall speed from building up between steps.
                playerVelocity.y = 0;
            }
            else
            {
                playerVelocity.y += gravityValue * Time.deltaTime;  // used to stop the player floating when moving down slopes
            }
        }


        /// <summary>
        /// Drives the same animator parameters to rest; the zero Rotate and Move leave the
        /// transform in place.
        /// </summary>
        public void StopMovement()
        {
            anim.SetFloat(AnimProp_Speed, 0f, 0.05f, Time.deltaTime);
            anim.SetFloat(AnimProp_RotSpeed, 0f, 0.05f, Time.deltaTime);
            anim.SetBool(AnimProp_IsWalking, false);
            anim.SetBool(AnimProp_IsRotating, false);
            transform.Rotate(Vector3.zero);
            controller.Move(Vector3.zero);
        }

        /// <summary>
        /// Spawns the joystick once into this player's scene; with no prefab set it only warns, and
        /// a later call can try again.
        /// </summary>
        private void SetUpMobile()
        {
            if (isSpawnedJoystick)
            {
                return;
            }

            if (!Joystick)
            {
                Debug.LogWarning("The Joystick prefab was not set in Inspector!\n");
            }

            else
            {
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(Instantiate(Joystick, Vector3.zero, Quaternion.identity), gameObject.scene);
                isSpawnedJoystick = true;
            }
        }

        /// <summary>
        /// Switches between the third-person and first-person camera objects, with isFpsMode
        /// recording which one is active.
        /// </summary>
        private void ChangeCameraMode()
        {
            if (isFpsMode)
            {
                TpsCam.SetActive(true);
                FpsCam.SetActive(false);
                isFpsMode = false;
                return;
            }

            TpsCam.SetActive(false);
            FpsCam.SetActive(true);
            isFpsMode = true;
        }

        public void CreateEvent(Animator animator)
        {
            anim = GetComponent<Animator>();
            // The clips are shared: another player or a reloaded scene finds the events already there.
            if (Array.Exists(anim.runtimeAnimatorController.animationClips, c => Array.Exists(c.events, e => e.functionName == "PlaySound" || e.functionName == "PlayRun"))) return;
            // Event times are seconds from the clip start; each matching clip gets two events on
            // the same function, one per footstep.
            AnimationEvent animEvent01 = new AnimationEvent();
            AnimationEvent animEvent02 = new AnimationEvent();


            foreach (var clip in anim.runtimeAnimatorController.animationClips)
            {
                if (clip.name == "Walk")
                {
                    animEvent01.time = 0.25f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.75f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "Walk Back")
                {
                    animEvent01.time = 0.25f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.67f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "Running")
                {
                    animEvent01.time = 0.37f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlayRun";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.7f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlayRun";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "Right Turn")
                {
                    animEvent01.time = 0.42f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.92f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "Left Turn")
                {
                    animEvent01.time = 0.42f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.92f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "BoyRun")
                {
                    animEvent01.time = 0.33f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.83f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }

                if (clip.name == "BoyRightTurn" || clip.name == "BoyLeftTurn")
                {
                    animEvent01.time = 0.5f;
                    animEvent01.objectReferenceParameter = gameObject;
                    animEvent01.functionName = "PlaySound";
                    clip.AddEvent(animEvent01);

                    animEvent02.time = 0.9f;
                    animEvent02.objectReferenceParameter = gameObject;
                    animEvent02.functionName = "PlaySound";
                    clip.AddEvent(animEvent02);
                }
            }

            // Marks events as added so SetupPlayer will not call this again for this instance.
            hasFootsteps = true;
        }

        public void PlaySound()
        {
            // Picks the clip other than lastStep and stores it: with lastStep null the first call
            // plays step01, then step02, then step01.
            AudioClip nextClip = lastStep = lastStep == step01 ? step02 : step01;

            if (!nextClip)
            {
                return;
            }

            AudioManager.Instance.StepsSource.PlayOneShot(nextClip);
        }
        public void PlayRun()
        {
            if (!anim)
                return;
            // Stays silent below Speed 1: with PlayerSpeed 0.6 walking gives 0.6 and no sound,
            // sprinting gives 1.2 and plays.
            if (anim.GetFloat(AnimProp_Speed) < 1f)
                return;

            AudioClip nextClip = lastStep = lastStep == step01 ? step02 : step01;

            AudioManager.Instance.StepsSource.PlayOneShot(nextClip);
        }




        public void PlayerLeft(PlayerRef player)
        {
            // Despawns this player object when the player who owned its input leaves.
            if (player == Object.InputAuthority)
                Runner.Despawn(Object);
        }



        protected static void OnUriChanged(Changed<PlayerControllerMultiplayer> changed)
        {
            // Fusion calls this static handler with the changed behaviour, which forwards to the
            // instance method.
            changed.Behaviour.OnUriChanged();
        }

        void OnUriChanged()
        {
            // An empty URI or the literal text "null" loads nothing.
            if (UriAvatar == "null" || string.IsNullOrEmpty(UriAvatar.ToString()))
            {
                return;
            }
            // If the last child's name contains "Avatar" and this is not a placeholder, the URI is
            // stored in StaticheFusion.uriLocalAvatar and that child is destroyed before the new
            // load.
            if ((transform.childCount > 0 && transform.GetChild(transform.childCount - 1).gameObject.name.Contains("Avatar")) && !isPlaceholder)
            {
                StaticheFusion.uriLocalAvatar = UriAvatar.ToString();
                Destroy(transform.GetChild(transform.childCount - 1).gameObject);
            }
            // Remote copies always load the URI; the local copy loads it only when it is not a
            // placeholder.
            if (!Object.HasInputAuthority)
            {
                if (!string.IsNullOrEmpty(UriAvatar.ToString()) && UriAvatar != "null")
                {
                    AvatarLoader.Instance.LoadAvatarMultiplayerAsync(UriAvatar.ToString(), gameObject);
                }
            }
            else
            {
                if (!isPlaceholder)
                {
                    AvatarLoader.Instance.LoadAvatarMultiplayerAsync(UriAvatar.ToString(), gameObject);
                }
            }
        }
        /// <summary>
        /// Runs on the state authority, whose write to UriAvatar replicates and fires OnUriChanged
        /// on each copy.
        /// </summary>
        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_SetUri(string _uri, RpcInfo info = default)
        {
            UriAvatar = _uri;
        }


        protected static void IsPlaceholder(Changed<PlayerControllerMultiplayer> changed)
        {
            changed.Behaviour.IsPlaceholder();
        }

        void IsPlaceholder()
        {
            // Only a true flag loads the placeholder; clearing it does nothing here.
            if (isPlaceholder)
            {
                AvatarLoader.Instance.LoadPlaceholderPlayerMultiplayer(gameObject);
            }

        }

        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_SetBool(bool placeholder, RpcInfo info = default)
        {
            isPlaceholder = placeholder;
        }


        protected static void OnNameChange(Changed<PlayerControllerMultiplayer> changed)
        {
            changed.Behaviour.OnNameChange();
        }

        void OnNameChange()
        {
            // An empty label shows its parent the first time a name arrives.
            if (UsernameText.text.IsNullOrEmpty())
            {
                UsernameText.transform.parent.gameObject.SetActive(true);
            }

            // The local player's own label parent is always hidden.
            if (Object.HasInputAuthority)
            {
                UsernameText.transform.parent.gameObject.SetActive(false);
            }
            UsernameText.text = Username.ToString();
        }

        /// <summary>
        /// Like the other RPCs, only the input authority may call it and the state authority
        /// applies it.
        /// </summary>
        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_SetName(string name, RpcInfo info = default)
        {
            Username = name;
        }



    }



}
