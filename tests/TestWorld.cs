using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UrlSystem.Runtime.Utility;

/// <summary>
/// Shared test setup: a fresh engine, the stand-in school server (one for the whole run) and
/// small builders for the objects a scene holds.
/// </summary>
public static class TestWorld
{
    private static SchoolServer.Server s_server;

    public static SchoolServer.Server Server
    {
        get
        {
            if (s_server == null)
            {
                s_server = new SchoolServer.Server();
                s_server.Start();
            }
            return s_server;
        }
    }

    /// <summary>Fresh engine pointed at the stand-in server; the URL table loaded when asked.</summary>
    public static void Start(bool loadLinks = true)
    {
        EngineHost.Reset();
        EngineHost.WebHost = Server.BaseUrl;
        Links.TableUrl = Server.BaseUrl + "urls";
        if (!loadLinks) return;
        Links.Initialize();
        Assert(EngineHost.RunUntil(() => Links.IsLoaded), "URL table loaded");
    }

    /// <summary>The game's static school events back to a first start: no subscribers, no flags set.</summary>
    public static void ClearSchoolEvents()
    {
        foreach (System.Reflection.FieldInfo f in typeof(SchoolEvents).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        SchoolEvents.IsLoggedIn = SchoolEvents.IsSchoolLoaded = SchoolEvents.IsAvatarConfirmed = SchoolEvents.AvatarLoadingCompleted = false;
    }

    public static void Assert(bool condition, string what)
    {
        if (!condition) throw new Xunit.Sdk.XunitException("Expected: " + what);
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static Sprite Sprite(string name) => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    public static void Click(Selectable control) =>
        ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
}
