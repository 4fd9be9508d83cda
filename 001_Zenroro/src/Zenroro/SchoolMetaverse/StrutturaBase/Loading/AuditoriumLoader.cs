/*
 * Module loader that swaps the Map01 and Auditorium additive scenes in both directions, makes the
 * newly loaded scene active and then unloads old resources. Each direction first checks whether
 * Auditorium is loaded, so a repeated call does nothing.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenroro.Orientamento;
using UnityEngine.SceneManagement;
using Utility;

namespace Zenroro.SchoolMetaverse.StrutturaBase.Loading
{
    public class AuditoriumLoader : ModuleLoader
    {
        protected override string _moduleKey => "get-event";

        protected override async Task LoadModule()
        {
            if (SceneManager.GetSceneByName("Auditorium").isLoaded) return;

            await SceneHelper.UnloadAdditiveScene("Map01");
            await SceneHelper.LoadAdditiveScene("Auditorium");
            // Making Auditorium the active scene puts objects created later into it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Auditorium"));

            await UnloadOldResources();
        }

        protected override async Task UnloadModule()
        {
            if (!SceneManager.GetSceneByName("Auditorium").isLoaded) return;

            await SceneHelper.UnloadAdditiveScene("Auditorium");
            await SceneHelper.LoadAdditiveScene("Map01");
            // Map01 becomes active again, so objects created later go back into it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Map01"));

            await UnloadOldResources();
        }

        protected override void ShowPreview()
        {
            // The preview shows only when the loaded school has events enabled and orientation
            // disabled.
            if (SchoolListData.LoadedSchool.Eventi && !SchoolListData.LoadedSchool.Orientamento)
                GuidancePreview.Instance.ShowPreview(_moduleKey);
        }
    }
}
