namespace Zenroro.RequestRerouting.Runtime.Core
{
    /// <summary>
    /// The outcome of one attempt of a request: its id, result and URL, with a title and a reason
    /// for whoever shows it.
    /// </summary>
    public sealed class RequestResultInfo
    {
        public string Id { get; }
        public RequestResult Result { get; }
        public string Url { get; }
        public string Title { get; }
        public string Reason { get; }

        public RequestResultInfo(string id, RequestResult result, string url, string title, string reason)
        {
            Id = id;
            Result = result;
            Url = url;
            Title = title;
            Reason = reason;
        }

        public override string ToString() => $"[{Result}] {Title}: {Reason} ({Url})";
    }
}
