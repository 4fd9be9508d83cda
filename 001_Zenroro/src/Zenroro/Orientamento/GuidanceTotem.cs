/*
 * Binds one in-world totem to the guidance entry whose Id matches its Inspector _id. When
 * GuidanceTotemManager raises GuidanceDownloaded, FillTotem finds that entry, stores its type and
 * content, downloads its image onto the screen material and arms the trigger mesh. After that, an
 * object named FPS_Parent entering or leaving the trigger opens or closes the shared totem canvas
 * through the manager.
 */
using System;
using Zenroro.SchoolMetaverse.StrutturaBase;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenroro.Orientamento
{
    public class GuidanceTotem : MonoBehaviour
    {
        private enum Type
        {
            link,
            text
        }

        /// <summary>
        /// Defaults to link, the enum's first value, until an entry sets it.
        /// </summary>
        private Type m_type;
        [SerializeField] private GuidanceTotemManager m_totemDownloader;
        [SerializeField, Space(1)] private int _id;
        [SerializeField] private MeshRenderer m_screen;
        [SerializeField] private GameObject m_triggerMesh;

        private string _title;
        private string _content;
        private string _urlImage;
        private bool _initialized;

        private void Start()
        {
            // Kept inactive until a matching entry arrives.
            m_triggerMesh.SetActive(false);

            if (m_totemDownloader != null)
                m_totemDownloader.GuidanceDownloaded += FillTotem;
        }

        private void OnDestroy()
        {
            if (m_totemDownloader != null)
                m_totemDownloader.GuidanceDownloaded -= FillTotem;
        }

        private void OnTriggerEnter(Collider other)
        {
            // _initialized blocks interaction on totems whose Id was not in the downloaded data.
            if (other.name == "FPS_Parent" && _initialized)
            {
                m_totemDownloader.ActivateTotemCanvas(true, _title, m_type.ToString(), _content);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.name == "FPS_Parent" && _initialized)
            {
                m_totemDownloader.ActivateTotemCanvas(false);
            }
        }

        public void FillTotem(Totem totemList)
        {
            foreach (Guidance totem in totemList.Orientamento)
            {
                if (totem.Id == _id)
                {
                    Setup(totem);
                    m_triggerMesh.SetActive(true);
                    _initialized = true;
                    return;
                }
            }

            // With no match the totem is disarmed, and a warning names the missing Id.
            _initialized = false;
            m_triggerMesh.SetActive(false);
            Debug.LogWarning($"<color=#F3FF00>Warning || Id number: {_id} is not present in the json</color>");
        }

        private async void Setup(Guidance totem)
        {
            // An unrecognised type string keeps the previous m_type.
            m_type = totem.Type switch
            {
                "link" => Type.link,
                "text" => Type.text,
                _ => m_type
            };

            _content = totem.Content;
            _urlImage = totem.Url;

            // The token is URL-escaped and joined with '?', so _urlImage must not already carry a
            // query string.
            string token = $"?token={UnityWebRequest.EscapeURL("IMAGE_TOKEN_PLACEHOLDER")}";
            var request = UnityWebRequestTexture.GetTexture(_urlImage + token);

            // FillTotem resumes as soon as this await yields, so the totem is armed before the
            // image arrives; the screen keeps its old texture until then, or for good on failure.
            await request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture2D = ((DownloadHandlerTexture)request.downloadHandler).texture;
                // Reading .material gives this renderer its own material copy, so other renderers
                // sharing the asset keep their texture.
                m_screen.material.SetTexture("_BaseMap", texture2D);
            }
            else
            {
                Debug.LogError("Failed to download texture: " + request.error);
            }

            request.Dispose();
        }
    }
}
