/*
 * Tests a retrying request library and two UI components inside a test engine host. A nested
 * SmartRequest subclass records each UnityWebRequest it sends and turns the response into a
 * result. Send subscribes to the static RequestHandler.OnRequestResult event, starts the request,
 * and pumps the engine until the task completes or a caller-supplied condition holds. The retry
 * tests check the per-attempt results that listener collects. Each test calls TestWorld.Start
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Zenroro.RequestRerouting.Runtime.Components;
using Zenroro.RequestRerouting.Runtime.Core;

public class RequestLibraryTests
{
    /// <summary>A caller's request: one GET per attempt, 2xx Success, 4xx Warning, else Failure.</summary>
    private sealed class GetRequest : SmartRequest
    {
        public readonly List<UnityWebRequest> Attempts = new List<UnityWebRequest>();
        public GetRequest(string url, int maxAttempts) : base(url, maxAttempts) { }

        protected override async Task<RequestResultInfo> OnSendAsync(AsyncToken token = default)
        {
            // The first test counts distinct objects in this list to check that every attempt gets
            // a fresh request.
            Attempts.Add(Request);
            await Request.SendWebRequest();
            // A 404 is not Success but falls in 400–499, so it maps to Warning; a 500 or 503 maps
            // to Failure.
            RequestResult result = Request.result == UnityWebRequest.Result.Success ? RequestResult.Success
                : Request.responseCode >= 400 && Request.responseCode < 500 ? RequestResult.Warning : RequestResult.Failure;
            // On success, error is null, so the message falls back to "OK".
            return new RequestResultInfo(Id, result, Request.url, "GET", Request.error ?? "OK");
        }
    }

    private sealed class Waiter : MonoBehaviour
    {
        public bool Done;
        public IEnumerator Wait(SmartRequest request) { yield return request; Done = true; }
    }

    /// <summary>
    /// The until condition lets a test stop pumping before the task finishes, and then info is
    /// null. The started action runs after SendAsync has begun, so anything waiting on the request
    /// waits on one already in flight.
    /// </summary>
    private static (List<RequestResult> seen, RequestResultInfo info) Send(GetRequest request, System.Func<bool> until = null, System.Action started = null)
    {
        var seen = new List<RequestResult>();
        RequestResultEventHandler listener = (r, _) => seen.Add(r.Result);
        RequestHandler.OnRequestResult += listener;
        try
        {
            Task<RequestResultInfo> task = request.SendAsync();
            started?.Invoke();
            // RunUntil must report true, otherwise the test fails.
            Assert.True(EngineHost.RunUntil(() => task.IsCompleted || until != null && until()));
            return (seen, task.IsCompleted ? task.Result : null);
        }
        finally
        {
            // The listener is removed in finally so the static event does not carry it into later
            // tests.
            RequestHandler.OnRequestResult -= listener;
        }
    }

    [Fact]
    public void FailingRequestIsTriedMaxAttemptsTimesWithARebuiltRequest()
    {
        TestWorld.Start(loadLinks: false);
        var request = new GetRequest(TestWorld.Server.BaseUrl + "status/500", 3);
        var waiter = TestWorld.Add<Waiter>("Waiter");
        var (seen, info) = Send(request, () => waiter.Done, () => waiter.StartCoroutine(waiter.Wait(request)));

        // A limit of 3 gives exactly three Failure events. Each comes from a separate request
        // object with the same URL and method.
        Assert.Equal(new[] { RequestResult.Failure, RequestResult.Failure, RequestResult.Failure }, seen);
        Assert.Equal(RequestResult.Failure, info.Result);
        Assert.False(request.DidSucceed());
        Assert.Equal(3, new HashSet<UnityWebRequest>(request.Attempts).Count);
        Assert.All(request.Attempts, a => Assert.Equal((TestWorld.Server.BaseUrl + "status/500", "GET"), (a.url, a.method)));
        // The coroutine resumes only on a later frame after its yield, so it is not done yet when
        // the task completes.
        Assert.False(waiter.Done);
        EngineHost.RunFrames(1);
        Assert.True(waiter.Done);
    }

    [Fact]
    public void SuccessAndWarningStopAtTheFirstAttempt()
    {
        TestWorld.Start(loadLinks: false);
        var ok = new GetRequest(TestWorld.Server.BaseUrl + "urls", 3);
        Assert.Equal(new[] { RequestResult.Success }, Send(ok).seen);
        Assert.True(ok.DidSucceed());

        var missing = new GetRequest(TestWorld.Server.BaseUrl + "status/404", 3);
        Assert.Equal(new[] { RequestResult.Warning }, Send(missing).seen);
        Assert.False(missing.DidSucceed());
    }

    [Fact]
    public void NoAttemptLimitKeepsTryingUntilANonFailure()
    {
        TestWorld.Start(loadLinks: false);
        // A limit of 0 retries without end, so the until condition stops the loop after five
        // attempts.
        var request = new GetRequest(TestWorld.Server.BaseUrl + "status/503", 0);
        var (seen, _) = Send(request, () => request.Attempts.Count >= 5);
        Assert.Equal(5, request.Attempts.Count);
        Assert.All(seen, r => Assert.Equal(RequestResult.Failure, r));
    }

    [Fact]
    public void HeaderDragMovesTheWindowKeepingTheGrabOffset()
    {
        TestWorld.Start(loadLinks: false);
        RectTransform window = null;
        HeaderDrag header = null;
        EngineHost.Build(() =>
        {
            window = new GameObject("Window", typeof(RectTransform)).GetComponent<RectTransform>();
            header = TestWorld.Add<HeaderDrag>("Header", window);
            // The private serialized field is set directly, as the inspector would.
            EngineHost.SetField(header, "m_targetWindow", window);
        });
        window.position = new Vector3(150, 120, 0);
        header.OnPointerDown(new PointerEventData(null) { position = new Vector2(100, 100) });
        header.OnDrag(new PointerEventData(null) { position = new Vector2(300, 200) });
        // The grab offset is (150,120) minus (100,100), which is (50,20). Dragging to (300,200)
        // places the window at (350,220).
        Assert.Equal(new Vector3(350, 220, 0), window.position);
    }

    [Fact]
    public void SceneSurvivorOutlivesASingleSceneLoad()
    {
        TestWorld.Start(loadLinks: false);
        var survivor = TestWorld.Add<SceneSurvivor>("Window");
        var other = new GameObject("Scene Object");
        SceneManager.LoadScene("Next");
        // Two frames let the load complete. Unity's == null treats destroyed objects as null.
        EngineHost.RunFrames(2);
        Assert.True(other == null);
        Assert.False(survivor == null);
    }
}
