// Stand-in for URP's UniversalAdditionalCameraData (not the real package): the camera's URP
// settings, found with GetComponent on the camera's object as InfoImageManager does.
using UnityEngine;

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private bool m_RenderPostProcessing;

        public bool renderPostProcessing { get => m_RenderPostProcessing; set => m_RenderPostProcessing = value; }
    }
}
