/*
 * Forwards trigger enter, stay and exit to UnityEvents, first filtering the other collider by name
 * or tag against compareAgainst.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerDispatcher : MonoBehaviour
{
    public CompareMethod compareMethod;
    public string compareAgainst = "FPS_Parent";

    public UnityEvent<Collider> onTriggerEnterEvent = new UnityEvent<Collider>();
    public UnityEvent<Collider> onTriggerStayEvent = new UnityEvent<Collider>();
    public UnityEvent<Collider> onTriggerExitEvent = new UnityEvent<Collider>();

    private void OnTriggerEnter(Collider other)
    {
        if (CheckReturn(other)) { return; }
        onTriggerEnterEvent?.Invoke(other);
    }

    private void OnTriggerStay(Collider other)
    {
        if (CheckReturn(other)) { return; }
        onTriggerStayEvent?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (CheckReturn(other)) { return; }
        onTriggerExitEvent?.Invoke(other);
    }

    /// <summary>
    /// Returns true to skip the event: with Name, a collider named anything other than
    /// compareAgainst is skipped; with Tag, one lacking that tag is skipped; any other method lets
    /// every collider through.
    /// </summary>
    private bool CheckReturn(Collider other)
    {
        return compareMethod switch
        {
            CompareMethod.Name => other.name != compareAgainst,
            CompareMethod.Tag => !other.CompareTag(compareAgainst),
            _ => false
        };
    }
}
