using UnityEngine;

namespace Zenroro.RequestRerouting.Runtime.Core
{
    /// <summary>
    /// Every attempt of every request is reported here and handed on to the listeners.
    /// </summary>
    public static class RequestHandler
    {
        public static event RequestResultEventHandler OnRequestResult;

        public static void Notify(RequestResultInfo result)
        {
            Debug.Log($"Request {result.Id}: {result}\n");
            OnRequestResult?.Invoke(result);
        }
    }
}
