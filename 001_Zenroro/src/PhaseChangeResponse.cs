/*
 * Turns a ConnectionPhase value into one of four UnityEvents assigned in the inspector, so scene
 * objects can react to connection changes without code.
 */
using UnityEngine;
using UnityEngine.Events;

public class PhaseChangeResponse : MonoBehaviour
{
    [SerializeField] private UnityEvent OnConnectedEvent;
    [SerializeField] private UnityEvent OnConnectingEvent;
    [SerializeField] private UnityEvent OnDisconnectedEvent;
    [SerializeField] private UnityEvent OnDisconnectingEvent;

    public void OnChangePhase(ConnectionPhase phase)
    {
        switch (phase)
        {
            case ConnectionPhase.Connected:
                OnConnectedEvent?.Invoke();
                break;
            case ConnectionPhase.Disconnected:
                OnDisconnectedEvent?.Invoke();
                break;
            case ConnectionPhase.Connecting:
                OnConnectingEvent?.Invoke();
                break;
            case ConnectionPhase.Disconnecting:
                OnDisconnectingEvent?.Invoke();
                break;
            // Any other phase returns without invoking an event.
            default:
                return;
        } 
    }
}
