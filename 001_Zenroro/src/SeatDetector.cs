/*
 * Records in SeatsManager.SeatInTrigger the seat whose trigger this object is inside, only on the
 * copy with input authority or with no NetworkObject.
 */
using UnityEngine;

using Fusion;

public class SeatDetector : MonoBehaviour
{

    private void Start()
    {
        if (!TryGetComponent(out NetworkObject no)) { return; }
        if (no.HasInputAuthority){ return; }
        Destroy(this);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out Seat seat)) { return; }
        SeatsManager.SeatInTrigger = seat.transform;
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.TryGetComponent(out Seat seat)) { return; }
        // Clears only when leaving the recorded seat, so exiting an older seat after entering a
        // newer one keeps the newer.
        if (SeatsManager.SeatInTrigger == seat.transform)
        {
            SeatsManager.SeatInTrigger = null;
        }
    }
}
