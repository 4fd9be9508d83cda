/*
 * Asset holding the server endpoints: the upload URL, the folder listing URL and the public base
 * for file downloads.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/School/URLs")]
public class URLs : ScriptableObject {
    public string uploadUrl;
    public string downloadUrl;
    public string dowloandUrlPublic;
}
