namespace Zenroro.RequestRerouting.Runtime.Core
{
    /// <summary>
    /// Handed to each attempt of a request.
    /// </summary>
    public struct AsyncToken
    {
    }
}
