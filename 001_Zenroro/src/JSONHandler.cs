/*
 * Turns the reply that NewsPanel fetches into a DataContainer holding news, documents and a
 * calendar string, but only after checking that the text parses as JSON. The nested serializable
 * classes give the field shapes that Newtonsoft fills. DeserializeJSON logs an error and returns
 * null when the check fails.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class JSONHandler : MonoBehaviour
{
    public DataContainer DeserializeJSON(string jsonString)
    {

        if (IsValidJson(jsonString))
        {
            return JsonConvert.DeserializeObject<DataContainer>(jsonString);
        }
        Debug.LogError("Invalid JSON provided.");
        return null;
    }

    bool IsValidJson(string strInput)
    {
        // Null, empty and whitespace-only input is rejected before any other check.
        if (String.IsNullOrWhiteSpace(strInput)) { return false; }
        strInput = strInput.Trim();
        // The trimmed text must first be wrapped in braces or brackets, so a bare value such as 42
        // returns false without being parsed.
        if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || // For object
            (strInput.StartsWith("[") && strInput.EndsWith("]"))) // For array
        {
            try
            {
                // The input is fully parsed only to confirm it is valid and the token is
                // discarded. Any exception is logged and turned into false.
                JToken.Parse(strInput);
                return true;
            }
            catch (JsonReaderException jex)
            {
                //Exception in parsing json
                Debug.LogError(jex.Message);
                return false;
            }
            catch (Exception ex) //some other exception
            {
                Debug.LogError(ex.ToString());
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    [System.Serializable]
    public class NewsItem
    {
        public string title;
        public string data;
        public string text;
        public string link;
    }

    [System.Serializable]
    public class DocumentItem {
        public string title;
        public string data;
        public string link;
    }


    [System.Serializable]
    public class DataContainer
    {
        public List<NewsItem> news;
        public List<DocumentItem> documents;
        public string calendar;
    }
}
