// Stand-in for Cinemachine's CinemachineVirtualCamera (not the real package): a camera shot;
// nothing moves the main camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }
}
