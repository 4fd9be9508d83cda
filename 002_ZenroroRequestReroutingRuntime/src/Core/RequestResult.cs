namespace Zenroro.RequestRerouting.Runtime.Core
{
    /// <summary>
    /// If the result was success, warning, or failure.
    /// </summary>
    public enum RequestResult
    {
        Success,
        Warning,
        /// <summary>
        /// Only Failure makes SendAsync retry; Success and Warning both end it.
        /// </summary>
        Failure
    }
}
