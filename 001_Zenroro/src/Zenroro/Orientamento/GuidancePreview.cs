/*
 * Singleton that shows a module description by key. ShowPreview spawns the GuidancePreviewUI once,
 * looks the key up in the GuidancePreviewSO asset and passes the text on; HidePreview hides that
 * same instance.
 */
using UnityEngine;

namespace Zenroro.Orientamento
{
    public class GuidancePreview : MonoBehaviour
    {
        public static GuidancePreview Instance;
        
        [SerializeField] private GuidancePreviewUI GuidancePreviewUIPrefab;
        [SerializeField] private GuidancePreviewSO ModulePreview;

        private GuidancePreviewUI _guidancePreviewUIInstance;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        public void ShowPreview(string key)
        {
            if (_guidancePreviewUIInstance == null)
            {
                _guidancePreviewUIInstance = Instantiate(GuidancePreviewUIPrefab);
            }

            string description = GetDescription(key);
            _guidancePreviewUIInstance.ShowDescription(description);
        }

        public void HidePreview()
        {
            // Expects ShowPreview to have created the UI instance first.
            _guidancePreviewUIInstance.Hide();
        }

        private string GetDescription(string key)
        {
            // Linear search: with duplicate keys the first entry wins, and an unknown key yields
            // null, which ShowDescription writes as the text.
            foreach (GuidancePreviewDict guidancePreview in ModulePreview.Modules)
            {
                if (guidancePreview.ModuleKey == key)
                    return guidancePreview.ModuleDescription;
            }

            return null;
        }
    }
}
