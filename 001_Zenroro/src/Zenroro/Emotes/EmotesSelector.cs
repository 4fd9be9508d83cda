/*
 * Plays an emote on this object's Animator when EmoteScale raises OnEmoteSelected, freezes the
 * player controller while it plays and hands control back when it ends. The
 * StaticSchoolData.modulo_comunicazione_multipla flag chooses between two paths. One is the
 * multiplayer controller, with the trigger also sent through NetworkAnimatorSync; the other is the
 * single-player controller. Both are found lazily and cached. The ActivateController coroutine
 * watches animator layers 0 and 1 for a state tagged Emote and ends early through StopEmote when
 * movement or rotation input appears. Either way, OnEmoteEnded(true) tells EmoteScale to unlock
 * its buttons.
 */
using DaltaNia.Scripts;
using System;
using System.Collections;
using UnityEngine;

namespace Zenroro.Emotes
{
    public class EmotesSelector : MonoBehaviour
    {
        public static event Action<bool> OnEmoteEnded;

        private PlayerController singlePlayerController;
        private PlayerControllerMultiplayer multiplayerController;

        private Animator animator;
        private NetworkAnimatorSync networkAnimator;

        private void Start()
        {
            EmoteScale.OnEmoteSelected += PlayEmote;
        }

        private void OnDestroy()
        {
            EmoteScale.OnEmoteSelected -= PlayEmote;
        }

        // Play the selected animation and stop player movement until it ends
        private void PlayEmote(int _anim)
        {
            // Resolved on first use rather than in Start.
            if (!animator)
            {
                animator = GetComponent<Animator>();
            }
            animator.SetTrigger(_anim);

            if (StaticSchoolData.modulo_comunicazione_multipla)
            {
                if (!multiplayerController)
                {
                    multiplayerController = FindObjectOfType<PlayerControllerMultiplayer>();
                }
                // Disabling the controller keeps it from acting while the emote plays;
                // ActivateController or StopEmote re-enables it.
                multiplayerController.StopMovement();
                multiplayerController.enabled = false;

                if (!networkAnimator)
                {
                    networkAnimator = FindObjectOfType<NetworkAnimatorSync>();
                }
                // The same trigger hash also goes through NetworkAnimatorSync.SetTriggerRPC.
                networkAnimator.SetTriggerRPC(_anim);
            }
            else
            {
                if (!singlePlayerController)
                {
                    singlePlayerController = FindObjectOfType<PlayerController>();
                }
                singlePlayerController.StopMovement();
                singlePlayerController.enabled = false;
            }

            StartCoroutine(ActivateController());
        }

        // Invoked if the player moves
        private void StopEmote()
        {
            // Relies on PlayEmote having cached animator, networkAnimator and the controllers,
            // since nothing here looks them up.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("Emote") && !animator.GetCurrentAnimatorStateInfo(1).IsTag("Emote")) return;

            animator.SetTrigger("StopEmote");

            if (StaticSchoolData.modulo_comunicazione_multipla)
            {
                // Hashed so the RPC gets the same int form as the emote triggers.
                networkAnimator.SetTriggerRPC(Animator.StringToHash("StopEmote"));
                multiplayerController.enabled = true;
            }
            else
            {
                singlePlayerController.enabled = true;
            }

            OnEmoteEnded?.Invoke(true);
        }

        // Check every frame the state of the animator until the end of the animation
        private IEnumerator ActivateController()
        {
            // The delay gives the Animator time to enter the Emote-tagged state; checked at once,
            // the loop below could see the previous state and end immediately.
            yield return new WaitForSeconds(0.5f);
            if (!animator)
            {
                animator = GetComponent<Animator>();
            }
            while (animator.GetCurrentAnimatorStateInfo(0).IsTag("Emote")
                   || animator.GetCurrentAnimatorStateInfo(1).IsTag("Emote"))
            {
                // Input above 0.1 in absolute value on either axis counts as moving; for example,
                // a movement value of -0.3 cancels the emote.
                if (Mathf.Abs(InputManager.Instance.GetFixedMovement()) > .1f ||
                    Mathf.Abs(InputManager.Instance.GetFixedRotation()) > .1f)
                {
                    StopEmote();
                    yield break;
                }

                yield return null;
            }

            // Reached when the emote state ends on its own; the flag must still match the one
            // PlayEmote used, since only that controller was cached.
            if(StaticSchoolData.modulo_comunicazione_multipla)
            {
                multiplayerController.enabled = true;
            }
            else
            {
                singlePlayerController.enabled = true;
            }

            OnEmoteEnded?.Invoke(true);
        }
    }
}
