/*
 * Downloads a JSON totem list when the scene starts and pushes the entries into the scene. For
 * each TotemController found, it picks the entry with the same id and calls SetupTotem on it.
 * Controllers without a match keep their Inspector content.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class TotemInfoDownloader : MonoBehaviour
{
    /// <summary>
    /// JsonUtility fills these fields by name, so they must match the JSON keys. A missing key
    /// leaves the field null.
    /// </summary>
    [System.Serializable]
    public class Totem
    {
        public string id;
        public string image;
        public string title;
        public string body;
    }

    [System.Serializable]
    public class TotemList
    {
        /// <summary>
        /// The JSON root must be an object holding a "totem" array, because JsonUtility cannot
        /// parse a top-level array.
        /// </summary>
        public Totem[] totem;
    }

    void Start()
    {
        // The address is fixed, and the download starts once in Start.
        StartCoroutine(DownloadJsonAndSetupTotems("https://content.example/metaverso-scuole/test/info/TotemInfo.json"));
    }

    IEnumerator DownloadJsonAndSetupTotems(string jsonUrl)
    {
        using (UnityWebRequest jsonRequest = UnityWebRequest.Get(jsonUrl))
        {
            yield return jsonRequest.SendWebRequest();

            // Any failed request (connection, HTTP or data error) is logged and sets nothing up.
            if (jsonRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(jsonRequest.error);
            }
            else
            {
                string jsonResponse = jsonRequest.downloadHandler.text;
                Debug.Log("Downloaded JSON: " + jsonResponse);
                
                TotemList totemList = JsonUtility.FromJson<TotemList>(jsonResponse);
                // A reply without the "totem" array leaves every totem with its Inspector content.
                if (totemList == null || totemList.totem == null)
                {
                    Debug.LogWarning("No totem list in the downloaded JSON");
                    yield break;
                }
                foreach (Totem totem in totemList.totem)
                {
                    Debug.Log("Totem ID: " + totem.id);
                    Debug.Log("Totem Image: " + totem.image);
                    Debug.Log("Totem Title: " + totem.title);
                    Debug.Log("Totem Body: " + totem.body);
                }

                // By default this returns only active objects, so inactive totems are not set up.
                TotemController[] totemControllers = FindObjectsOfType<TotemController>();

                foreach (TotemController controller in totemControllers)
                {
                    Totem foundTotem = null;
                    // This is a linear scan in which the first matching entry wins. For example,
                    // three controllers and five entries take up to fifteen comparisons.
                    foreach (Totem totem in totemList.totem)
                    {
                        if (totem.id == controller.id)
                        {
                            foundTotem = totem;
                            break;
                        }
                    }

                    if (foundTotem != null)
                    {
                        controller.SetupTotem(foundTotem);
                    }
                    else
                    {
                        // This is reached when the controller's id has no entry in the list.
                        Debug.LogWarning("No totem controller with ID " + controller.id);
                    }
                }
            }
        }
    }
}
