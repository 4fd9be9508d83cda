using JetBrains.Annotations;

namespace Zenroro.RequestRerouting.Runtime.Core
{
    /// <summary>
    /// The type for the request.
    /// </summary>
    [PublicAPI]
    public enum RequestType
    {
        Json,
        Image
    }
}
