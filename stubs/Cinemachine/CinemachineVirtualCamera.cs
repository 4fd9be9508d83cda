// Stand-in for Cinemachine's CinemachineVirtualCamera (not the real package): a camera shot that
// holds its priority; nothing moves the main camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        [SerializeField] private int m_Priority = 10;
    }
}
