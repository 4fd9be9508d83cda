/*
 * Shows one 3D model at a time inside a container. On wake it asks ModelsManager for the model
 * list, then downloads the first entry and imports it from glTF binary bytes. ModelsDropdownUI
 * calls DownloadModelAsync to switch models. The container stays hidden and a loading indicator
 * shows while a download runs.
 */
using ReadyPlayerMe.Core;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ModelsViewer
{
    public class ModelViewer : MonoBehaviour
    {
        [SerializeField] private Transform m_container;
        [SerializeField] private GameObject m_loadingIndicator;

        private void Awake()
        {
            // Init creates the shared manager only on its first call, so every viewer uses the
            // same list.
            ModelsManager.Init();
        }

        public async void Load()
        {
            await WakeUpAsync();
        }

        public async Task WakeUpAsync()
        {
            // If the list request failed, no model is loaded.
            if (!await ModelsManager.Singleton.RetrieveModelsList()) return;

            DownloadFirstModel();
        }

        public async Task DownloadModelAsync(string modelId)
        {
            //delete the previously instantiated model
            if (m_container.childCount > 0)
                Destroy(m_container.GetChild(0).gameObject);

            m_container.gameObject.SetActive(false);
            m_loadingIndicator.SetActive(true);

            var bytes = await ModelsManager.Singleton.DownloadGlbAsync(modelId);

            // On a failed download the old model is already gone and the container stays inactive,
            // so nothing is shown.
            if (bytes == null)
            {
                m_loadingIndicator.SetActive(false);
                return;
            }

            var gltf = new GltfImporter(CancellationToken.None);
            var go = await gltf.Import(bytes);

            go.SetActive(true);
            // Passing false keeps the imported object's local transform, so it sits relative to
            // the container.
            go.transform.SetParent(m_container, false);
            m_container.gameObject.SetActive(true);
            m_loadingIndicator.SetActive(false);
        }

        private async void DownloadFirstModel()
        {
            // Takes the first entry in dictionary enumeration order; First() throws if the list is
            // empty.
            var pair = ModelsManager.Singleton.ModelsDatabase.First();
            await DownloadModelAsync(pair.Key);
        }
    }
}
