// The start of the game on the engine stand-in: it does the engine's part for the game's scenes.
// Each scene's builder makes the objects the scene holds and sets their serialized fields; then the
// host runs frames and the game's log is printed. The stand-in school server must be running.
//
//   dotnet run --project example                      start, then stop at the login form
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UI;
using Zenroro.UrlSystem.Runtime.Utility;

public static class Program
{
    public static int Main(string[] args)
    {
        EngineHost.Reset("Boot");
        Links.TableUrl = Environment.GetEnvironmentVariable("ZENRORO_URL_TABLE") ?? Links.TableUrl;
        EngineHost.RegisterScene("Startup", BuildStartup);

        EngineHost.StartGame("Startup");
        bool loaded = EngineHost.RunUntil(() => Links.IsLoaded, 15f);
        Console.WriteLine(loaded ? "== URL table loaded: login at " + Links.GetUrl("login") : "== URL table not loaded (is the server up?)");
        EngineHost.RunFor(1f);
        return loaded ? 0 : 1;
    }

    private static void BuildStartup(Scene scene)
    {
        var canvas = new GameObject("Loading Canvas");
        var loading = canvas.AddComponent<LoadingCanvasUI>();
        EngineHost.SetField(loading, "m_baseLoading", Child("Base Loading", canvas));
        EngineHost.SetField(loading, "m_blurLoading", Child("Blur Loading", canvas, false));
        EngineHost.SetField(loading, "m_progressiveLoading", Child("Progressive Loading", canvas, false));
        EngineHost.SetField(loading, "m_reconnectionLoading", Child("Reconnection Loading", canvas, false));

        var starter = new GameObject("Url System Starter").AddComponent<UrlSystemStarterUI>();
        EngineHost.SetField(starter, "m_indicatorImage", Child("Indicator", starter.gameObject).AddComponent<Image>());
        EngineHost.SetField(starter, "m_connectingIcon", Placeholder("Connecting"));
        EngineHost.SetField(starter, "m_connectionSucceededIcon", Placeholder("Connected"));
        EngineHost.SetField(starter, "m_connectionFailedIcon", Placeholder("Failed"));
    }

    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>Missing art: a blank sprite.</summary>
    private static Sprite Placeholder(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
