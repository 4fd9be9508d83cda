/*
 * Drives a slide-out emote panel and its emote buttons. The panel's own Button switches between
 * Open and Close by swapping its click listener. Each switch animates the RectTransform's
 * sizeDelta between closePosition and openPosition in a coroutine, then reports the new state
 * through OnValueChange. Clicking an emote locks all emote buttons, raises the static
 * OnEmoteSelected with an Animator trigger hash for EmotesSelector.PlayEmote, and may play a clip
 * on the AudioManager UI source. EmotesSelector.OnEmoteEnded later unlocks the buttons and stops
 * that audio.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zenroro.Emotes
{
    public class EmoteScale : UIBehaviour
    {
        /// <summary>
        /// Raised with true after Open and false after Close, and only when the state actually
        /// changes.
        /// </summary>
        public event Action<bool> OnValueChange;
        /// <summary>
        /// Static so EmotesSelector can subscribe without a reference to this panel; carries the
        /// trigger hash of the chosen emote.
        /// </summary>
        public static event Action<int> OnEmoteSelected;

        private Button button;
        /// <summary>
        /// Both vectors are applied as sizeDelta, so they act as the panel's open and closed sizes.
        /// </summary>
        [SerializeField] private Vector2 openPosition;
        [SerializeField] private Vector2 closePosition;
        [SerializeField] private RectTransform rectTransform;

        private bool isOpen = false;

        [SerializeField] private float animationTime = 0.5f;
        private Coroutine animationCoroutine;

        [Header("Emote Buttons")]
        [SerializeField] private Button waveButton;
        [SerializeField] private Button dance1Button;
        [SerializeField] private Button dance2Button;
        [SerializeField] private Button jumpButton;
        [SerializeField] private Button clapButton;

        [Header("SFXs")]
        [SerializeField] private AudioClip clappingClip;
        [SerializeField] private AudioClip dance1Clip;
        [SerializeField] private AudioClip dance2Clip;
        [SerializeField] private AudioClip jumpClip;

        /// <summary>
        /// Hashed once so clicks pass ints, which Animator.SetTrigger(int) accepts directly.
        /// </summary>
        private static readonly int wave = Animator.StringToHash("Wave");
        private static readonly int dance1 = Animator.StringToHash("Dance1");
        private static readonly int dance2 = Animator.StringToHash("Dance2");
        private static readonly int jump = Animator.StringToHash("Jump");
        private static readonly int clap = Animator.StringToHash("Clap");

        protected override void Awake()
        {
            button = GetComponent<Button>();
        }

        protected override void Start()
        {
            // Unsubscribed in OnDestroy because the static event outlives this object.
            EmotesSelector.OnEmoteEnded += InteractableButton;

            // The panel starts closed, so the first click opens it.
            button.onClick.AddListener(Open);

            // Wave has no clip, so it plays silently.
            waveButton.onClick.AddListener(() => OnButtonClick(wave, null));
            dance1Button.onClick.AddListener(() => OnButtonClick(dance1, dance1Clip));
            dance2Button.onClick.AddListener(() => OnButtonClick(dance2, dance2Clip));
            jumpButton.onClick.AddListener(() => OnButtonClick(jump, jumpClip));
            clapButton.onClick.AddListener(() => OnButtonClick(clap, clappingClip));
        }

        protected override void OnEnable()
        {
            // Snaps to the resting size for the current state, since a slide cut short by
            // disabling would otherwise leave the panel at an in-between size.
            rectTransform.sizeDelta = isOpen ? openPosition : closePosition;
        }

        protected override void OnDisable()
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }
            // Coroutines halt when the object is disabled, so the size jumps straight to the
            // target instead of staying partway.
            rectTransform.sizeDelta = isOpen ? openPosition : closePosition;
        }

        protected override void OnDestroy()
        {
            EmotesSelector.OnEmoteEnded -= InteractableButton;
        }

        private void OnButtonClick(int _anim, AudioClip _clip)
        {
            // The buttons stay locked until EmotesSelector raises OnEmoteEnded(true), so a second
            // emote can't start while one is playing.
            InteractableButton(false);
            OnEmoteSelected?.Invoke(_anim);
            if (_clip)
            {
                AudioManager.Instance.UISource.PlayOneShot(_clip);
            }
        }

        private void InteractableButton(bool _value)
        {
            waveButton.interactable = _value;
            dance1Button.interactable = _value;
            dance2Button.interactable = _value;
            jumpButton.interactable = _value;
            clapButton.interactable = _value;

            // With false this runs before PlayOneShot, so it clears earlier audio rather than the
            // new clip; with true it cuts the emote's clip when the emote ends.
            AudioManager.Instance.UISource.Stop();
        }

        public void Open()
        {
            // The guard makes repeated calls no-ops, so OnValueChange never fires twice for the
            // same state.
            if (isOpen) return;

            isOpen = true;
            Animate();

            // RemoveAllListeners clears only listeners added from script, so the button calls
            // Close on its next click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Close);
            OnValueChange?.Invoke(true);
        }

        public void Close()
        {
            if (!isOpen) return;

            isOpen = false;
            Animate();

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Open);
            OnValueChange?.Invoke(false);
        }

        private void Animate()
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
            }

            // A coroutine can't be started on an inactive object, so the size is set directly
            // instead.
            if (!isActiveAndEnabled)
            {
                rectTransform.sizeDelta = isOpen ? openPosition : closePosition;
                return;
            }

            animationCoroutine = StartCoroutine(AnimateSlideCO());
        }

        private IEnumerator AnimateSlideCO()
        {
            var t = 0f;
            // Starting from the current size lets a reversal mid-slide continue from where it is
            // instead of jumping.
            var startPos = rectTransform.sizeDelta;
            var targetPos = isOpen ? openPosition : closePosition;

            // Progress is t / animationTime. For example, 0.5 s at 0.02 s per frame gives 25
            // steps. The last step can push the ratio past 1, which Vector2.Lerp clamps, so the
            // size ends exactly on targetPos.
            while (t < animationTime)
            {
                t += Time.deltaTime;
                rectTransform.sizeDelta = Vector2.Lerp(startPos, targetPos, t / animationTime);
                yield return null;
            }
        }
    }
}
