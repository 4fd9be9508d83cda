/*
 * Serializable record of one FAQ entry: question, answer and link strings.
 */
using UnityEngine;

[System.Serializable]
public class FAQ
{
    public string question;
    public string answer;
    public string link;
}
