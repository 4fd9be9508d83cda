/*
 * Checks three small runtime pieces, each test starting from a reset EngineHost: the loading
 * canvas singleton and its request counting, the trigger relay's filtering of colliders by name,
 * and the inspector button attribute on the sample behaviour. The assembly attribute turns off
 * parallel runs for every test class, because all of them drive the same engine host and static
 * game state.
 */
using System.Linq;
using System.Reflection;
using Izinspector.Runtime;
using Izinspector.Runtime.PropertyAttributes.Filters;
using UnityEngine;
using Xunit;
using Zenroro.UI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BuildTests
{
    public BuildTests() => EngineHost.Reset();

    [Fact]
    public void LoadingOverlayIsASingletonAndCountsItsRequests()
    {
        LoadingCanvasUI first = null;
        GameObject overlay = null;
        EngineHost.Build(() =>
        {
            overlay = new GameObject("Base");
            first = new GameObject("Canvas").AddComponent<LoadingCanvasUI>();
            EngineHost.SetField(first, "m_baseLoading", overlay);
        });
        // A second canvas added after the first is destroyed once a frame runs, so the first one
        // stays the Instance.
        var second = new GameObject("Canvas 2").AddComponent<LoadingCanvasUI>();
        EngineHost.RunFrames(1);
        Assert.Same(first, LoadingCanvasUI.Instance);
        Assert.True(second == null);

        // Two requests followed by one release keep the overlay up; only the second release,
        // bringing the count back to zero, hides it.
        overlay.SetActive(false);
        first.UseBaseLoading(true);
        first.UseBaseLoading(true);
        first.UseBaseLoading(false);
        Assert.True(overlay.activeSelf);
        first.UseBaseLoading(false);
        Assert.False(overlay.activeSelf);
    }

    [Fact]
    public void TriggerRelayPassesOnlyThePlayer()
    {
        var zone = new GameObject("Zone");
        zone.AddComponent<BoxCollider>().isTrigger = true;
        var relay = zone.AddComponent<TriggerDispatcher>();
        // Matching by name lets only the object named FPS_Parent through, so nothing is ever
        // logged for the Ball.
        relay.compareMethod = CompareMethod.Name;
        var seen = new System.Collections.Generic.List<string>();
        relay.onTriggerEnterEvent.AddListener(c => seen.Add("enter " + c.name));
        relay.onTriggerStayEvent.AddListener(c => { if (!seen.Contains("stay " + c.name)) seen.Add("stay " + c.name); });
        relay.onTriggerExitEvent.AddListener(c => seen.Add("exit " + c.name));

        var player = new GameObject("FPS_Parent");
        player.AddComponent<CapsuleCollider>();
        var other = new GameObject("Ball");
        other.AddComponent<SphereCollider>();
        player.transform.position = other.transform.position = new Vector3(10, 0, 0);
        EngineHost.RunFrames(2);
        // Both colliders move into the zone at the origin for three frames; the stay handler logs
        // only once, and then both leave again.
        player.transform.position = other.transform.position = Vector3.zero;
        EngineHost.RunFrames(3);
        player.transform.position = other.transform.position = new Vector3(10, 0, 0);
        EngineHost.RunFrames(2);

        Assert.Equal(new[] { "enter FPS_Parent", "stay FPS_Parent", "exit FPS_Parent" }, seen);
    }

    [Fact]
    public void InspectorSampleButtonRunsItsMethod()
    {
        var sample = new GameObject("Sample").AddComponent<ExampleBehaviour>();
        MethodInfo button = typeof(ExampleBehaviour).GetMethods().Single(m => m.GetCustomAttribute<ButtonAttribute>() != null);
        button.Invoke(sample, null);
        Assert.Contains("Button Method Invoked\n", EngineHost.Logs);
    }
}
