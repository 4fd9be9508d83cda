using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Utility
{
    /// <summary>
    /// Scene loads as tasks, each done once its scene has finished loading or unloading.
    /// </summary>
    public static class SceneHelper
    {
        public static async Task LoadAdditiveScene(string sceneName)
        {
            await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }

        public static async Task UnloadAdditiveScene(string sceneName)
        {
            await SceneManager.UnloadSceneAsync(sceneName);
        }

        public static async Task LoadSingleScene(string sceneName)
        {
            await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }
    }
}
