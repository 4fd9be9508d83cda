using TMPro;
using UnityEngine;

/// <summary>
/// Sits on the FAQ answer panel prefab and points at the text that shows the answer.
/// </summary>
public class AnswerHandler : MonoBehaviour
{
    public TMP_Text AnswerText;
}
