// The request-retry library (002) in use: a caller's SmartRequest that sends one GET per attempt,
// against a working URL and against a failing one with 3 attempts, printing what RequestHandler
// reports.   dotnet run --project example -- requests
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Zenroro.RequestRerouting.Runtime.Core;

public static class RequestsExample
{
    private sealed class GetRequest : SmartRequest
    {
        public GetRequest(string url, int maxAttempts) : base(url, maxAttempts) { }

        protected override async Task<RequestResultInfo> OnSendAsync(AsyncToken token = default)
        {
            await Request.SendWebRequest();
            RequestResult result = Request.result == UnityWebRequest.Result.Success ? RequestResult.Success
                : Request.responseCode >= 400 && Request.responseCode < 500 ? RequestResult.Warning
                : RequestResult.Failure;
            return new RequestResultInfo(Id, result, Request.url, "GET", Request.error ?? "OK");
        }
    }

    public static int Run(string serverUrl)
    {
        RequestHandler.OnRequestResult += (info, _) => Console.WriteLine("   attempt: " + info);
        foreach (string path in new[] { "urls", "status/500" })
        {
            Console.WriteLine("== GET " + serverUrl + path + " (3 attempts at most)");
            var request = new GetRequest(serverUrl + path, 3);
            Task<RequestResultInfo> send = request.SendAsync();
            EngineHost.RunUntil(() => send.IsCompleted, 15f);
            Console.WriteLine("== result: " + (send.IsCompleted ? send.Result.Result.ToString() : "no answer") + ", succeeded: " + request.DidSucceed());
        }
        return 0;
    }
}
