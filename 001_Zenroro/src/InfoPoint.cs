/*
 * Holds what InfoImageManager shows for one point: its title, description, post-processing flag
 * and camera.
 */
using Cinemachine;
using UnityEngine;

public class InfoPoint : MonoBehaviour
{
    public string labelText;
    [TextArea(3, 20)]
    public string labelDescription;

    public bool RemovePP;
    
    public void SetupInfo(string title, string body)
    {
        labelText = title;
        labelDescription = body;
    }

    public CinemachineVirtualCamera VideoCam;
}
