/*
 * Plays the arrival cutscene timeline once per load: when single-player the school load event
 * starts it, and in multiplayer the avatar load event does. If the school already counts as
 * loaded, the object disables itself and plays nothing.
 */
using UnityEngine;
using UnityEngine.Playables;
using Zenroro.UI;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    public class CutsceneManager : MonoBehaviour
    {
        [SerializeField] private PlayableDirector timeline;

        private void Awake()
        {
            if (SchoolEvents.IsSchoolLoaded)
            {
                gameObject.SetActive(false);
                return;
            }

            // PlayCutscene removes this same subscription, so each subscription plays the timeline
            // once.
            if (!StaticheFusion.isMultiplayerActive)
                SchoolEvents.OnSchoolLoaded += PlayCutscene;
            else
                SchoolEvents.OnAvatarLoaded += PlayCutscene;
        }

        private void PlayCutscene()
        {
            LoadingCanvasUI.Instance.UseBaseLoading(false);
            timeline.Play();

            if (!StaticheFusion.isMultiplayerActive)
                SchoolEvents.OnSchoolLoaded -= PlayCutscene;
            else
                SchoolEvents.OnAvatarLoaded -= PlayCutscene;
        }

        /// <summary>
        /// Removes both handlers, since removing one that was never added has no effect.
        /// </summary>
        private void OnDestroy()
        {
            SchoolEvents.OnSchoolLoaded -= PlayCutscene;
            SchoolEvents.OnAvatarLoaded -= PlayCutscene;
        }

        public void ActivateAvatar()
        {
            SchoolEvents.BusArrived();
        }

        /// <summary>
        /// CutsceneEnded also sets IsSchoolLoaded, which makes a later Awake of this component
        /// disable its object.
        /// </summary>
        public void SendMessageToPlayer()
        {
            SchoolEvents.CutsceneEnded();
        }
    }
}
