using UnityEngine;

/// <summary>
/// Holds the ID for one info point; InfoPointTrigger reads it from a child object during Awake.
/// </summary>
public class InfoPointManager : MonoBehaviour
{
    //we need a serialized string in order to show an ID in the scene editor
    [SerializeField] private string infoPointID;
   
    public string InfoPointID { get => infoPointID; }

}
