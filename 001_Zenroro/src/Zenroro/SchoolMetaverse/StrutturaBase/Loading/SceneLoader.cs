/*
 * Performs the scene changes that follow bundle loading, login, avatar confirmation and logout,
 * all driven by static SchoolEvents events. Bundle loading adds the main menu once. A login
 * registers one of two loaders for the next avatar confirmation. Each loader unsubscribes itself,
 * unloads the menu, adds BaseScene and its content scenes, frees unused assets and raises
 * SchoolLoaded. Logout replaces everything with the Startup scene, and the base loading overlay
 * stays up for the length of each transition.
 */
using System.Threading.Tasks;
using Zenroro.Orientamento;
using Zenroro.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    public class SceneLoader : MonoBehaviour
    {
        private void Start()
        {
            SchoolEvents.OnBundleLoaded += LoadMainMenu;
            SchoolEvents.OnLogin += PrepareSceneToLoad;
            SchoolEvents.OnLogout += Logout;
        }

        /// <summary>
        /// The events are static and outlive this object, so the handlers are removed here to stop
        /// calls into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            SchoolEvents.OnBundleLoaded -= LoadMainMenu;
            SchoolEvents.OnLogin -= PrepareSceneToLoad;
            SchoolEvents.ClearAvatarConfirmedEvent();
            SchoolEvents.OnLogout -= Logout;
        }

        private void PrepareSceneToLoad(bool isLoggedIn)
        {
            if (isLoggedIn)
            {
                StaticheFusion.isMultiplayerActive = StaticSchoolData.modulo_comunicazione_multipla;
            }
            
            // Logged-in users, or guests of a school with Segreteria set, get LoadSchool; all
            // other guests get LoadExternalGuidance.
            SchoolEvents.OnAvatarConfirmed += isLoggedIn || (!isLoggedIn && SchoolListData.LoadedSchool.Segreteria)
                                                  ? LoadSchool
                                                  : LoadExternalGuidance;
        }

        private async void LoadMainMenu()
        {
            // Unsubscribing first means the main menu loads only on the first bundle-loaded event.
            SchoolEvents.OnBundleLoaded -= LoadMainMenu;
            await SceneHelper.LoadAdditiveScene("MainMenu");

            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        private async void LoadSchool()
        {
            SchoolEvents.OnAvatarConfirmed -= LoadSchool;

            LoadingCanvasUI.Instance.UseBaseLoading(true);

            await SceneHelper.UnloadAdditiveScene("MainMenu");

            await SceneHelper.LoadAdditiveScene("BaseScene");
            // Making BaseScene the active scene means new objects and lighting settings come from
            // it rather than from the scenes added after it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("BaseScene"));
            
            await SceneHelper.LoadAdditiveScene("Map01");

            if (!SchoolEvents.IsLoggedIn || StaticSchoolData.modulo_segreteria)
            {
                await SceneHelper.LoadAdditiveScene("Orientamento");
            }

            await UnloadOldResources();
            SchoolEvents.SchoolLoaded();

            // isMultiplayerActive is updated only on a login with isLoggedIn true, from the
            // school's modulo_comunicazione_multipla flag.
            if (StaticheFusion.isMultiplayerActive && SchoolEvents.IsLoggedIn)
            {
                CustomNetController._instance.RunSharedClient();
            }
            
            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        private async void LoadExternalGuidance()
        {
            SchoolEvents.OnAvatarConfirmed -= LoadExternalGuidance;

            LoadingCanvasUI.Instance.UseBaseLoading(true);

            await SceneHelper.UnloadAdditiveScene("MainMenu");

            await SceneHelper.LoadAdditiveScene("BaseScene");
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("BaseScene"));

            await SceneHelper.LoadAdditiveScene("Guidance");

            await UnloadOldResources();

            SchoolEvents.SchoolLoaded();

            // The cutscene needs the avatar. It runs now if avatar loading is already done,
            // otherwise when OnAvatarLoaded fires, and CutsceneEvent unsubscribes itself so it
            // runs only once.
            if (!SchoolEvents.AvatarLoadingCompleted)
            {
                SchoolEvents.OnAvatarLoaded += CutsceneEvent;
            }
            else
            {
                CutsceneEvent();
            }
            
            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        private async void Logout()
        {
            LoadingCanvasUI.Instance.UseBaseLoading(true);

            await SceneHelper.LoadSingleScene("Startup");

            await UnloadOldResources();

            LoadingCanvasUI.Instance.UseBaseLoading(false);
        }

        private async Task UnloadOldResources()
        {
            await new WaitForSeconds(2f);
            await Resources.UnloadUnusedAssets();
        }

        private void CutsceneEvent()
        {
            SchoolEvents.OnAvatarLoaded -= CutsceneEvent;
            SchoolEvents.BusArrived();
            SchoolEvents.CutsceneEnded();
        }
    }
}
