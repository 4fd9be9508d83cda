using UnityEngine;

/// <summary>
/// Marks the scene's info video player; TotemController looks it up.
/// </summary>
public class InfoVideoManager : MonoBehaviour
{
}
