/*
 * Checks two paths into the URL table. In the first, starting the game loads the table, and the
 * loaded event fires exactly once. In the second, the starter UI's indicator spins a connecting
 * icon while the request hangs, then shows the failed icon. It then waits at least one second
 * before retrying, and switches to the succeeded icon once the table loads.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UrlSystem.Runtime.Utility;

public class StartTests
{
    [Fact]
    public void GameStartLoadsTheUrlTable()
    {
        // The table is left unloaded so that the game's own startup is what loads it; a preloaded
        // table would leave the count below untested.
        TestWorld.Start(loadLinks: false);
        int loaded = 0;
        System.Action count = () => loaded++;
        // The counter is unsubscribed in the finally block because the event is static and would
        // otherwise keep counting in later tests.
        Links.OnUrlsLoaded += count;
        try
        {
            EngineHost.StartGame("Startup");
            Assert.True(EngineHost.RunUntil(() => Links.IsLoaded));
            // Extra frames after the first load give any second load time to fire, so the count of
            // exactly 1 catches duplicates.
            EngineHost.RunFrames(5);
        }
        finally
        {
            Links.OnUrlsLoaded -= count;
        }
        Assert.Equal(1, loaded);
        Assert.Equal(TestWorld.Server.BaseUrl + "login", Links.GetUrl("login"));
    }

    [Fact]
    public void IndicatorShowsFailureRetriesEverySecondAndEndsOnSuccess()
    {
        TestWorld.Start(loadLinks: false);
        // Port 0 lets the system pick a free port; the listener accepts connections but never
        // answers, so the table request stays pending.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        silent.Start();
        Links.TableUrl = $"http://127.0.0.1:{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}/urls";
        Sprite connecting = TestWorld.Sprite("connecting"), ok = TestWorld.Sprite("ok"), failed = TestWorld.Sprite("failed");
        Image image = null;
        Links.Initialize();
        EngineHost.Build(() =>
        {
            image = TestWorld.Add<Image>("Indicator");
            var starter = TestWorld.Add<UrlSystemStarterUI>("Starter");
            EngineHost.SetField(starter, "m_indicatorImage", image);
            EngineHost.SetField(starter, "m_connectingIcon", connecting);
            EngineHost.SetField(starter, "m_connectionSucceededIcon", ok);
            EngineHost.SetField(starter, "m_connectionFailedIcon", failed);
        });
        EngineHost.RunFrames(5);
        Assert.Same(connecting, image.sprite);
        // A rotation away from identity is how the test sees the connecting icon spinning.
        Assert.NotEqual(Quaternion.identity, image.transform.localRotation);
        // Stopping the listener makes the pending request fail.
        silent.Stop();

        Assert.True(EngineHost.RunUntil(() => image.sprite == failed));
        // The moment of failure is kept to check the retry interval later.
        float failedAt = Time.time;
        Assert.Equal(Quaternion.identity, image.transform.localRotation);

        Links.TableUrl = TestWorld.Server.BaseUrl + "urls";
        // After 0.9 seconds the working table is not fetched yet, which shows no retry starts
        // before a full second.
        EngineHost.RunFor(0.9f);
        Assert.Same(failed, image.sprite);
        Assert.True(EngineHost.RunUntil(() => image.sprite == ok));
        Assert.True(Time.time - failedAt >= 1f);
        Assert.Equal(Quaternion.identity, image.transform.localRotation);
        Assert.True(Links.IsLoaded);
    }
}
