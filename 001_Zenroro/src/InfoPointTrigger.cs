using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;



public class InfoPointTrigger : MonoBehaviour
{
    // Declaration of variables that will be useful
    private string infoPointID;
    public GameObject infoPanel;
    public DataFetcher dataFetcher; //this is the class that deal with http request
    public UIUpdaterInfo uiUpdaterInfo; //this class will interact with the UI elements
    public Transform emptyObjectForAvatarTransform; //this coordinates are needed if we are using a RPM API
    private GameObject currentAvatar;
    bool _faqButtonsSpawned;


    public void SetInfoPointID(string id)
    {
        infoPointID = id;
    }

    /// <summary>
    /// Awake is async, so the avatar lookup below finishes after other Awake and Start calls have
    /// already run.
    /// </summary>
    async void Awake()
    {
        // The ID comes from the parent, so the trigger must sit under an InfoPointManager or it
        // matches no FAQ area.
        InfoPointManager parentManager = GetComponentInParent<InfoPointManager>();
        if (parentManager != null)
        {
            //We use the GetComponentInParent method to obtain the InfoPointManager and then the SetInfoPointID to add the ID
            SetInfoPointID(parentManager.InfoPointID);
        }
        else
        {
            Debug.LogError("No se encontr� InfoPointManager.");
        }

        //this JSON string is the actual JSON from the API
        string json = await dataFetcher.FetchData();
        // The server replies with this exact array when the module is off; any other text is
        // parsed as a RootObject.
        if (json == "[\"No parameters!\"]")
        {
            //if there is no JSON to fetch it means that the Info_Point module of this school is disabled and the button should be disabled as well
            transform.parent.gameObject.SetActive(false);  
            return;
        }
        else
        {

            // we have to deserialize the JSON in order to extract data, the classes AreaFAQ and RootObject are use to help in the fatciton process
            RootObject root = JsonConvert.DeserializeObject<RootObject>(json);

            //with the .foreach method we can check if the ID of the active InfoPointID is the same in the Json
            foreach (AreaFAQ areaFAQ in root.faqs)
            {
                // Only the first area with a matching ID gets an avatar, because of the break
                // below.
                if (areaFAQ.area_id == infoPointID)
                {
                    //if the ID is right we have identified our AreaFAQ class and we sohuld extract the URL from the avatar
                    string avatarUrl = areaFAQ.url_avatar;

                    if (currentAvatar)
                    {
                        Destroy(currentAvatar);
                    }

                    //generate the avatar
                    dataFetcher.LoadAvatarFromURL(avatarUrl, emptyObjectForAvatarTransform);
                    break;
                }
            }

        }
       
    }

    //whenever the other colliding player is the local one the Info_Panel gets actived
    //also we need to spawn the buttons, this is done by the UIUpdaterInfo class

    async void OnTriggerEnter(Collider other)
    {
        // Only the object named FPS_Parent opens the panel; other colliders are ignored.
        if (other.gameObject.name == "FPS_Parent")
        {
            infoPanel.SetActive(true);
            // The flag makes buttons spawn only on the first entry, so re-entering does not add a
            // second set. It is set before the await, so a quick re-entry during the fetch does
            // not fetch twice.
            if (!_faqButtonsSpawned)
            {
                _faqButtonsSpawned = true;
                string json = await dataFetcher.FetchData();
                uiUpdaterInfo.UpdateUI(json, infoPointID);
            }
        }
    }
    //whenever the other colliding player exits the colliding area the InfoPanel gets deactived
    private void OnTriggerExit(Collider other)
    {
        // Hides the panel but keeps the buttons, so the next entry shows the same ones.
        if (other.gameObject.name == "FPS_Parent")
        {
            infoPanel.SetActive(false);
        }
    }
}
