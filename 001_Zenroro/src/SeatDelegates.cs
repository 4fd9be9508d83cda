/// <summary>
/// Callback signatures for seat availability changes and for seat request or leave responses.
/// </summary>
public delegate void OnSeatAvailabilityChangedDelegate(int seatIndex, bool available);

public delegate void OnSeatLeaveResponseDelegate(bool accepted);

public delegate void OnSeatRequestResponseDelegate(bool accepted, int? seatIndex = null);
