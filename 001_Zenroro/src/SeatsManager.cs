/*
 * Tracks the seat the local player holds and keeps seat visibility in step across clients. Setting
 * SeatInTrigger shows or hides the sit button. RequestSeat claims that seat, stores it in
 * LocalSeatIndex, notifies listeners and broadcasts the seat as taken through NetworkSeatsHelper,
 * whose event then deactivates the seat object on each client. Standing up reverses these steps.
 * The static members rely on _instance, which Awake assigns.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class SeatsManager : MonoBehaviour
{
    private static SeatsManager _instance;

    [SerializeField] private SeatsUI seatsUI;
    [SerializeField] private List<Transform> seats = new List<Transform>();
    [SerializeField] private CustomNetController netController;

    /// <summary>
    /// A value of -1 means not seated, and any value of 0 or more is the seats index that TryToSit
    /// stored.
    /// </summary>
    public static int LocalSeatIndex { get; private set; } = -1;
    public static Transform SeatInTrigger
    {
        get => _seatInTrigger;
        set
        {
            _seatInTrigger = value;
            // Reaches the SeatsUI through whichever SeatsManager last ran Awake.
            if (_seatInTrigger != null)
            {
                _instance.seatsUI.ShowButton();
            }
            else
            {
                _instance.seatsUI.HideButton();
            }
        }
    }
    private static Transform _seatInTrigger;

    public static event OnSeatRequestResponseDelegate OnSeatRequestResponseCallback;
    public static event OnSeatLeaveResponseDelegate OnSeatLeaveResponseCallback;
    public static bool IsSitting => LocalSeatIndex >= 0;

    private void Awake()
    {
        _instance = this;
        netController=FindObjectOfType<CustomNetController>();
    }

    void OnEnable()
    {
        NetworkSeatsHelper.Instance.OnSeatAvailabilityChanged += OnSeatAvailabilityChanged;
    }

    private void OnDisable()
    {
        if (NetworkSeatsHelper.Instance)
        {
            NetworkSeatsHelper.Instance.OnSeatAvailabilityChanged -= OnSeatAvailabilityChanged;
        }
    }

    public void RequestSeat()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Returns -1 when the seat in the trigger is null or not in the list, and then nothing
        // happens; nor does it for a seat hidden because another player took it.
        int localSeatIndex = seats.FindIndex(s => s == SeatInTrigger);
        if (localSeatIndex >= 0 && seats[localSeatIndex].gameObject.activeSelf)
        {
            TryToSit(localSeatIndex);
        }
    }

    /// <summary>
    /// The player's id is passed straight through as the seat index, so player id 2 would claim
    /// seats[2].
    /// </summary>
    public void RequestSeat(PlayerRef user)
    {
        TryToSit(user.PlayerId);
    }

    public void LeaveSeat(PlayerRef user)
    {
        TryToStandUp(user.PlayerId);
    }

    public static Transform GetSeat()
    {

        return _instance.seats[LocalSeatIndex];
    }
    public static Transform GetSeatAt(int index)
    {

        return _instance.seats[index];
    }

    private void TryToSit(int userId)
    {
        // A local player holds only one seat at a time, so a second request is refused with
        // (false, null) and nothing is broadcast.
        if (LocalSeatIndex >= 0)
        {
            OnSeatRequestResponseCallback?.Invoke(false,null);
            return;
        }
        
        LocalSeatIndex = userId;
        OnSeatRequestResponseCallback?.Invoke(true, LocalSeatIndex);
        NetworkSeatsHelper.Instance.RPC_SetSeatAvailable(LocalSeatIndex, false);
    }

    private void TryToStandUp(int userId)
    {
        if (LocalSeatIndex < 0)
        {
            OnSeatLeaveResponseCallback?.Invoke(false);
            return;
        }
        
        // The index is saved before the reset so that the RPC frees the seat that was actually
        // held.
        int index = LocalSeatIndex;
        LocalSeatIndex = -1;
        OnSeatLeaveResponseCallback?.Invoke(true);
        NetworkSeatsHelper.Instance.RPC_SetSeatAvailable(index, true);
    }

    private void OnSeatAvailabilityChanged(int seatIndex, bool available)
    {
        // Out-of-range or missing seats are ignored. Otherwise the seat object is deactivated
        // while taken and reactivated when freed.
        if (seatIndex < 0 || seatIndex >= seats.Count || seats[seatIndex] == null)
        {
            return;
        }

        seats[seatIndex].gameObject.SetActive(available);
    }
}
