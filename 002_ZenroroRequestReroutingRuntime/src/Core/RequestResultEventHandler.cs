/*
 * Callback type that takes a request result and whether it counts as an attempt.
 */
namespace Zenroro.RequestRerouting.Runtime.Core
{
    public delegate void RequestResultEventHandler(RequestResultInfo result, bool countAsAttempt = true);
}
