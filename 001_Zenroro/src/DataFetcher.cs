using Zenroro.SchoolMetaverse.Utility;
using Zenroro.UrlSystem.Runtime.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class DataFetcher : MonoBehaviour
{
    private const string k_getFaqsKey = "get-faqs";
    // Riferimento allo script NPCInstantiator
    public NPCInstantiator npcInstantiator;  // Assegnalo nell'Inspector o via codice

    /// <summary>
    /// Requests the FAQs for the current school, using the school id from StaticSchoolData.
    /// </summary>
    public async Task<string> FetchData()
    {
        string url = Links.GetUrl(k_getFaqsKey);
        
        Dictionary<string, string> urlArgs = new()
        {
            { "school_id", StaticSchoolData.id_scuola }
        };
       
        return await CreateRequest.Request(url, urlArgs);
    }

    /// <summary>
    /// The URL is fetched once to check that it is reachable, then passed to the instantiator,
    /// which loads it again.
    /// </summary>
    public IEnumerator FetchAvatar(string avatarUrl, Transform npcParentTransform)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(avatarUrl))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Errore nel download dell'avatar: " + www.error);
                yield break;  // Ferma l'esecuzione se c'è un errore
            }
            else
            {
                // Waits until the parent has an Animator in its children; if it never gets one,
                // the coroutine never ends.
                npcInstantiator.InstantiateNPCAsync(avatarUrl, npcParentTransform);
                // Aspetta fino a quando il figlio non è stato istanziato
                yield return new WaitUntil(() => npcParentTransform.GetComponentInChildren<Animator>() != null);
            }
        }
    }

    // Metodo per caricare l'avatar
    public void LoadAvatarFromURL(string avatarUrl, Transform npcParentTransform)
    {
        // Scarica il GLB tramite NPCInstantiator e passa il transform del genitore
        npcInstantiator.InstantiateNPCAsync(avatarUrl, npcParentTransform);

        
    }



}
