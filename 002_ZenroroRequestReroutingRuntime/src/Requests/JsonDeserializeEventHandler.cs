/*
 * Callback type that receives a single value as an untyped object.
 */
namespace Zenroro.RequestRerouting.Runtime.Requests
{
    public delegate void JsonDeserializeEventHandler(object value);
}
