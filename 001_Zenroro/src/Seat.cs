/*
 * Marks a seat whose capsule collider is forced to be a trigger on editor validation.
 */
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
public class Seat : MonoBehaviour
{
    private void OnValidate()
    {
        GetComponent<CapsuleCollider>().isTrigger = true;
    }
}
