using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenroro.SchoolMetaverse.Utility
{
    public static class CreateRequest
    {
        // A simple token to authenticate the request
        private const string k_token = "YOUR_REQUEST_TOKEN";

        /// <summary>
        /// The constructor logs the message itself, so every throw also lands in the Unity console.
        /// </summary>
        public class UnityWebRequestException : Exception
        {
            public UnityWebRequestException(string message) : base(message)
            {
                Debug.LogError(message);
            }
        }

        // Method to make a POST request with optional authorization and content type headers
        public static async Task<string> Request(string url, Dictionary<string, string> parameters = null, string authorization = null, string contentType = null)
        {
            // Create an empty WWWForm object
            WWWForm wwwForm = new WWWForm();

            // Create a UnityWebRequest object to make the POST request
            using var unityWebRequest = UnityWebRequest.Post(url, wwwForm);

            // Append the escaped parameters to the URL and escape the token
            unityWebRequest.url = unityWebRequest.url + "?" + string.Join('&', (parameters ?? new Dictionary<string, string>()).Select(x => (x.Key + "=" + UnityWebRequest.EscapeURL(x.Value))))
                + "&token=" + UnityWebRequest.EscapeURL(k_token);

            // Check if an authorization header came and set it
            if (string.IsNullOrEmpty(authorization) == false)
            {
                unityWebRequest.SetRequestHeader("Authorization", authorization);
            }

            // Check if a content type header came and set it
            if (string.IsNullOrEmpty(contentType) == false)
            {
                unityWebRequest.SetRequestHeader("Content-Type", contentType);
            }

            // Send the request
            AsyncOperation operation = await unityWebRequest.SendWebRequest();

            // Wait until the request is complete
            while (operation.isDone == false)
                await Task.Yield();

            // Check for errors and throw an exception if needed
            if (unityWebRequest.result != UnityWebRequest.Result.Success)
                throw new UnityWebRequestException(unityWebRequest.error);

            // Return the response text
            return unityWebRequest.downloadHandler.text;
        }

        // Method to tokenize the URL with a simple token for authentication
        public static string TokenizeUrl(string url)
        {
            // Assumes the url has no query string yet, since it always adds "?".
            return url + "?token=" + UnityWebRequest.EscapeURL(k_token);
        }
    }
}
