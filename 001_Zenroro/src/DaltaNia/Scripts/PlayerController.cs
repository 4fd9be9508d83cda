/*
 * Moves a player character from InputManager axes. Forward input sets the Animator's Speed and
 * walking flag, and turn input rotates the transform. OnAnimatorMove moves the CharacterController
 * by the Animator's root-motion delta, while GetFixedMovement applies only gravity. Both paths
 * wait until the avatar is loaded or a placeholder is in use, unless IsZenroroManTest is set.
 * Footsteps come from animation events that CreateEvent adds to the controller's clips; these call
 * PlaySound or PlayRun, which alternate two clips. Counting the AudioTrigger volumes the player is
 * inside picks grass or floor clips and switches the ambient sources.
 */
#region

using Zenroro.ReadyPlayerMe;
using Zenroro.SchoolMetaverse.StrutturaBase;
using ValroMex.Scripts.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#endregion

namespace DaltaNia.Scripts
{
    public partial class PlayerController : MonoBehaviour
    {
        private CharacterController controller;
        /// <summary>
        /// Only y ever changes: it is 0 while grounded and otherwise falls faster each frame; x and
        /// z stay 0.
        /// </summary>
        private Vector3 playerVelocity;

        /// <summary>
        /// Added to playerVelocity.y each airborne frame, times Time.deltaTime, e.g. about -0.16
        /// per frame at 60 fps.
        /// </summary>
        private float gravityValue = -9.81f;
        private InputManager inputManager;
        private Animator anim;
        /// <summary>
        /// Forward input times PlayerSpeed, doubled while sprinting, and sent to the Animator's
        /// Speed parameter.
        /// </summary>
        private float inputMagnitude;
        /// <summary>
        /// Keeps SetUpMobile from spawning a second joystick.
        /// </summary>
        private bool isSpawnedJoystick;

        private bool isFpsMode;
        private Button swapCameraBtn;

        [SerializeField] private GameObject Joystick;
        [SerializeField] private GameObject TpsCam;
        [SerializeField] private GameObject FpsCam;

        /// <summary>
        /// When set, skips the avatar-loaded checks and the mobile joystick.
        /// </summary>
        [SerializeField] private bool IsZenroroManTest;

        /// <summary>
        /// Scales forward input: input 1 at 0.6 gives Speed 0.6, or 1.2 while sprinting.
        /// </summary>
        [Range(0, 1.2f)] public float PlayerSpeed;
        public bool IsMobile;
        /// <summary>
        /// Number of AudioTrigger volumes the player is inside; above 0 selects floor footsteps,
        /// and 0 selects grass.
        /// </summary>
        private int colliderCount;

        private AudioClip step01;
        private AudioClip step02;
        /// <summary>
        /// The clip played most recently, compared with step01 to alternate the two; it starts
        /// null.
        /// </summary>
        private AudioClip lastStep;
        /// <summary>
        /// Found by the object name RunningAudio on first use in GetFixedMovement, then cached.
        /// </summary>
        private AudioSource audiorun;

        private void Start()
        {
            inputManager = InputManager.Instance;
            controller = GetComponent<CharacterController>();
            anim = GetComponent<Animator>();

            // Only Android and iOS players get the on-screen joystick.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) SetUpMobile();

            // Without an AudioManager the footstep clips stay null and no animation events are
            // added.
            if (!AudioManager.Instance) return;

            step01 = AudioManager.Instance.FootstepGrass01;
            step02 = AudioManager.Instance.FootstepGrass02;
            CreateEvent();
        }

        private void Update()
        {
            // Movement waits for a loaded avatar or a placeholder; any exception from the check,
            // such as a missing loader, also skips the frame.
            if (!IsZenroroManTest)
                try
                {
                    if (!AvatarLoader.Instance.isAvatarLoaded && !AvatarLoader.Instance.IsPlaceholder) return;
                }
                catch (System.Exception) { return; }
            GetFixedMovement();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only AudioTrigger-tagged colliders affect footstep clips and ambient audio; the
            // GymTrigger volume also toggles reverb on the steps source.
            if (!other.CompareTag("AudioTrigger")) return;
            if (other.name == "GymTrigger")
                AudioManager.Instance.StepsSource.gameObject.GetComponent<AudioReverbFilter>().enabled = true;

            // The count changes before UpdateColliderCount reads it, so the first volume entered
            // already selects floor clips.
            colliderCount++;
            UpdateColliderCount(other, true);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("AudioTrigger")) return;
            if (other.name == "GymTrigger")
                AudioManager.Instance.StepsSource.gameObject.GetComponent<AudioReverbFilter>().enabled = false;

            // Leaving the last volume brings the count to 0, which restores grass clips and the
            // outdoor sources.
            colliderCount--;
            UpdateColliderCount(other, false);
        }

        private void OnDisable()
        {
            colliderCount = 0;
        }

        private void UpdateColliderCount(Collider _collider, bool _entered)
        {
            // Inside any volume the floor clips are used, and the ambient switch depends on the
            // volume just entered. A name containing Interior plays only the interior source, and
            // a name containing Floor plays SFX and wind. Exits that leave the count above 0
            // change nothing else.
            if (colliderCount > 0)
            {
                step01 = AudioManager.Instance.FootstepFloor01;
                step02 = AudioManager.Instance.FootstepFloor02;
                // Contains is a case-sensitive substring test, so a name such as Interior_Hall
                // also matches.
                if (_collider.name.Contains("Interior") & _entered)
                {
                    // In both branches, a source that is already playing makes the method return
                    // without touching the others.
                    if (AudioManager.Instance.InteriorsSource.isPlaying) return;

                    AudioManager.Instance.SFXSource.Pause();
                    AudioManager.Instance.WindSource.Pause();
                    AudioManager.Instance.InteriorsSource.Play();
                }
                else if (_collider.name.Contains("Floor") & _entered)
                {
                    if (AudioManager.Instance.SFXSource.isPlaying) return;

                    AudioManager.Instance.SFXSource.Play();
                    AudioManager.Instance.WindSource.Play();
                    AudioManager.Instance.InteriorsSource.Pause();
                }
            }
            else
            {
                // Outside every volume: grass clips are used, SFX and wind resume, and the
                // interior source pauses.
                step01 = AudioManager.Instance.FootstepGrass01;
                step02 = AudioManager.Instance.FootstepGrass02;
                if (AudioManager.Instance.SFXSource.isPlaying) return;

                AudioManager.Instance.SFXSource.Play();
                AudioManager.Instance.WindSource.Play();
                AudioManager.Instance.InteriorsSource.Pause();
            }
        }

        private void GetFixedMovement()
        {
            // While a UI element such as a text field holds selection, the player stops so that
            // typed keys don't move it.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                StopMovement();
                return;
            }

            // The second axis turns the player rather than strafing it.
            var farForwardMovement = inputManager.GetFixedMovement();
            var howMuchRotateWidth = inputManager.GetFixedRotation();

            // RunningAudio

            if (ChatActivator.isCheating)
            {
                // The running sound is handled only while ChatActivator's speed mode is held;
                // otherwise it is paused.
                if (!audiorun)
                    audiorun = GameObject.Find("RunningAudio").GetComponent<AudioSource>();

                // The running sound plays only while there is forward input, not while standing
                // still.
                if (farForwardMovement > 0)
                {
                    if (!audiorun.isPlaying)
                    {
                        audiorun?.Play();
                    }
                }
                else audiorun?.Pause();
            }
            else audiorun?.Pause();

            // x is forward input and z is turn input; only x feeds Speed, and z only sets
            // IsRotating.
            var movement = new Vector3(farForwardMovement, 0, howMuchRotateWidth);

            inputMagnitude = movement.x * PlayerSpeed;

            if (inputManager.GetSprint() > 0) inputMagnitude *= 2;

            // A damp time of 0.05 eases the parameter toward the target over several frames
            // instead of jumping.
            anim.SetFloat("Speed", inputMagnitude, 0.05f, Time.deltaTime);

            // Turns 90 degrees per second per unit of turn input, e.g. 0.5 gives 45 degrees per
            // second. Rotating about Vector3.down makes positive input turn the opposite way to a
            // positive turn about Vector3.up.
            transform.Rotate(Vector3.down, howMuchRotateWidth * 90 * Time.deltaTime);
            anim.SetFloat("RotSpeed", howMuchRotateWidth, 0.05f, Time.deltaTime);

            if (movement.x != 0)
                anim.SetBool("IsWalking", true);
            else anim.SetBool("IsWalking", false);

            if (movement.z != 0)
                anim.SetBool("IsRotating", true);
            else anim.SetBool("IsRotating", false);

            // playerVelocity has only a y part, so this applies gravity alone; horizontal motion
            // comes from root motion in OnAnimatorMove.
            controller.Move(playerVelocity * Time.deltaTime);

            // Changes the height position of the player..
            if (controller.isGrounded)
                playerVelocity.y = 0f;
            else
                playerVelocity.y += gravityValue * Time.deltaTime;
        }

        public void StopMovement()
        {
            // The floats are damped, so they ease to 0 over repeated calls, one per frame while UI
            // keeps focus.
            anim.SetFloat("Speed", 0, 0.05f, Time.deltaTime);
            anim.SetFloat("RotSpeed", 0, 0.05f, Time.deltaTime);
            anim.SetBool("IsWalking", false);
            anim.SetBool("IsRotating", false);
            transform.Rotate(Vector3.zero);
            controller.Move(Vector3.zero);
        }

        private void OnAnimatorMove()
        {
            // ReSharper disable once Unity.InefficientPropertyAccess
            if (!IsZenroroManTest)
                try
                {
                    if (!AvatarLoader.Instance.isAvatarLoaded && !AvatarLoader.Instance.IsPlaceholder) return;
                }
                catch (System.Exception) { return; }

            if (!anim)
                anim = GetComponent<Animator>();

            // Moves by the Animator's root-motion delta, so walking distance comes from the clips
            // at the current Speed. Defining OnAnimatorMove at all stops the Animator from
            // applying root motion itself.
            var velocity = anim.deltaPosition;
            controller.Move(velocity);
        }

        void SetUpMobile()
        {
            if (IsZenroroManTest) return;
            if (isSpawnedJoystick) return;

            if (!Joystick)
            {
                Debug.LogWarning("The Joystick prefab was not set in Inspector!\n");
                return;
            }

            GameObject _joystick = Instantiate(Joystick);
            // Moved into the player's scene so the joystick unloads with that scene.
            SceneManager.MoveGameObjectToScene(_joystick, gameObject.scene);
            isSpawnedJoystick = true;
        }

        void ChangeCameraMode()
        {
            // Switches which camera is active and flips isFpsMode to match.
            if (!isFpsMode)
            {
                TpsCam.SetActive(false);
                FpsCam.SetActive(true);
                isFpsMode = true;
            }
            else
            {
                TpsCam.SetActive(true);
                FpsCam.SetActive(false);
                isFpsMode = false;
            }
        }

        /// <summary>
        /// Adds footstep events to the clips at runtime; the clips are shared, so a run that finds
        /// them already there (another player, a reloaded scene) adds nothing.
        /// </summary>
        public void CreateEvent()
        {
            anim = GetComponent<Animator>();
            // Skips everything if any clip already holds a PlaySound or PlayRun event, so the
            // check is all-or-nothing across the controller.
            if (System.Array.Exists(anim.runtimeAnimatorController.animationClips, c => System.Array.Exists(c.events, e => e.functionName == "PlaySound" || e.functionName == "PlayRun"))) return;
            var animEvent01 = new AnimationEvent();
            var animEvent02 = new AnimationEvent();
            foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips)
                switch (clip.name)
                {
                    // Clips are matched by exact name and get two events each. Times are seconds
                    // into the clip, e.g. Walk steps fall at 0.25 and 0.75.
                    case "Walk":
                        animEvent01.time = 0.25f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.75f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);


                        break;
                    case "Walk Back":
                        animEvent01.time = 0.25f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.67f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);


                        break;
                    // Only Running calls PlayRun; every other listed clip, BoyRun included, calls
                    // PlaySound.
                    case "Running":
                        animEvent01.time = 0.37f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlayRun";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.70f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlayRun";
                        clip.AddEvent(animEvent02);


                        break;
                    case "Right Turn":
                        animEvent01.time = 0.42f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.92f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);


                        break;
                    case "Left Turn":
                        animEvent01.time = 0.42f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.92f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);


                        break;
                    case "BoyRun":
                        animEvent01.time = 0.33f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.83f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);


                        break;
                    case "BoyRightTurn":
                        animEvent01.time = 0.50f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.90f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);

                        break;
                    case "BoyLeftTurn":
                        animEvent01.time = 0.50f;
                        animEvent01.objectReferenceParameter = gameObject;
                        animEvent01.functionName = "PlaySound";
                        clip.AddEvent(animEvent01);

                        animEvent02.time = 0.90f;
                        animEvent02.objectReferenceParameter = gameObject;
                        animEvent02.functionName = "PlaySound";
                        clip.AddEvent(animEvent02);
                        break;
                }
        }

        /// <summary>
        /// With lastStep null, the first call plays step01, then step02, step01 and so on. After a
        /// clip switch lastStep matches neither clip, so the new step01 plays first.
        /// </summary>
        public void PlaySound()
        {
            // Alternates between the two clips by comparing them against the last step played,
            // since PlayOneShot does not change the source's own clip.
            var stepToPlay = lastStep = lastStep == step01 ? step02 : step01;
            AudioManager.Instance.StepsSource.PlayOneShot(stepToPlay);
        }

        public void PlayRun()
        {
            // Silent until the damped Speed reaches 1; with forward input 1, that needs sprint and
            // a PlayerSpeed of at least 0.5.
            if (anim.GetFloat("Speed") < 1f) return;

            var stepToPlay = lastStep = lastStep == step01 ? step02 : step01;
            AudioManager.Instance.StepsSource.PlayOneShot(stepToPlay);
        }
    }
}
