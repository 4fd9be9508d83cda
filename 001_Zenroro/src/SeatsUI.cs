/*
 * Drives the sit and stand-up buttons. Both start hidden, and SeatsManager shows the sit button
 * while a seat is in range. The response callbacks swap which button is visible once sitting or
 * standing is accepted. Refused requests leave both buttons as they are.
 */
using Fusion;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SeatsUI : UIBehaviour
{
    [Header("Instances")] 
    [SerializeField] private SeatsManager seatsManager;
    
    
    [Header("Settings")] 
    [SerializeField] private Button seatButton;
    [SerializeField] private Button standUpButton;

    protected override void Awake()
    {
        // These callbacks are static events, so OnDestroy removes them again to keep a destroyed
        // UI from being called.
        SeatsManager.OnSeatRequestResponseCallback += OnSeatRequestResponse;
        SeatsManager.OnSeatLeaveResponseCallback += OnSeatLeaveResponse;
        seatButton.onClick.AddListener(Sit);
        standUpButton.onClick.AddListener(StandUp);
        
        seatButton.gameObject.SetActive(false);
        standUpButton.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        SeatsManager.OnSeatRequestResponseCallback -= OnSeatRequestResponse;
        SeatsManager.OnSeatLeaveResponseCallback -= OnSeatLeaveResponse;
    }

    public void ShowButton()
    {
        seatButton.gameObject.SetActive(true);
    }

    public void HideButton()
    {
        seatButton.gameObject.SetActive(false);
    }

    private void Sit()
    {
        seatsManager.RequestSeat();

    }
    
    private void StandUp()
    {
        // Uses the local player of the first entry in NetworkRunner.Instances.
        seatsManager.LeaveSeat(NetworkRunner.Instances[0].LocalPlayer);
    }

    private void OnSeatRequestResponse(bool accepted, int? seatIndex)
    {
        if (!accepted)
        {
            return;
        }

        seatButton.gameObject.SetActive(false);
        standUpButton.gameObject.SetActive(true);
    }

    private void OnSeatLeaveResponse(bool accepted)
    {
        if (!accepted)
        {
            return;
        }

        seatButton.gameObject.SetActive(true);
        standUpButton.gameObject.SetActive(false);
    }
}
