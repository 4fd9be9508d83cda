/*
 * Base behaviour for trigger zones that load a module when the collider of the object named
 * FPS_Parent overlaps the zone by more than 80. It unloads the module once that overlap falls to
 * zero after the player leaves. For a logged-in player, LoadModule or UnloadModule runs with the
 * base loading overlay shown. A guest instead gets a preview shown or hidden. Subclasses supply
 * the behaviour by overriding the three empty virtual methods.
 */
using System;
using System.Threading.Tasks;
using Zenroro.Orientamento;
using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UI;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    public abstract class ModuleLoader : MonoBehaviour
    {
        protected virtual string _moduleKey { get; }
        /// <summary>
        /// Set when a load starts and cleared on exit, so staying in the zone starts the load only
        /// once.
        /// </summary>
        private bool _triggered;
        private float _triggerPercentage;

        private async void OnTriggerStay(Collider other)
        {
            if (other.gameObject.name == "FPS_Parent")
            {
                if (_triggered)
                    return;

                _triggerPercentage = ColliderIntersector.CalculatePercentage(other, GetComponent<Collider>());

                if (_triggerPercentage > 80)
                {
                    _triggered = true;
                    PrepareLoadModule();
                }

                await new WaitForFixedUpdate();
            }
        }

        private async void OnTriggerExit(Collider other)
        {
            if (other.gameObject.name == "FPS_Parent")
            {
                // After exit, keeps polling the overlap each physics step until it is 0 or less.
                // If no load was triggered, the loop is skipped and unload is still requested.
                while (_triggered)
                {
                    _triggerPercentage = ColliderIntersector.CalculatePercentage(other, GetComponent<Collider>());

                    if (_triggerPercentage <= 0)
                        break;

                    await new WaitForFixedUpdate();
                }
                
                _triggered = false;
                
                PrepareUnloadModule();
            }
        }

        private async void PrepareLoadModule()
        {
            if (SchoolEvents.IsLoggedIn)
            {
                LoadingCanvasUI.Instance.UseBaseLoading(true);
                await LoadModule();
                LoadingCanvasUI.Instance.UseBaseLoading(false);
            }
            else
            {
                ShowPreview();
            }
        }

        private async void PrepareUnloadModule()
        {
            if (SchoolEvents.IsLoggedIn)
            {
                LoadingCanvasUI.Instance.UseBaseLoading(true);
                await UnloadModule();
                LoadingCanvasUI.Instance.UseBaseLoading(false);
            }
            else
            {
                GuidancePreview.Instance.HidePreview();
            }
        }

        public async Task UnloadOldResources()
        {
            // Waits two seconds, then asks Unity to free assets that nothing references any more.
            await new WaitForSeconds(2f);
            await Resources.UnloadUnusedAssets();
        }

        protected virtual async Task LoadModule()
        {
        }

        protected virtual async Task UnloadModule()
        {
        }

        protected virtual void ShowPreview()
        {
        }
    }
}
