using System.Collections.Generic;

using Zenroro.Streaming.Runtime.Components;

using UnityEngine;

namespace Zenroro.Streaming.Runtime.UI
{
    /// <summary>
    /// Keeps one display per user in the channel and lays them out in a grid inside the
    /// container, or one of them over the whole container when it is focused.
    /// </summary>
    public static class AgoraUIHandler
    {
        static readonly Dictionary<uint, AgoraStreamerDisplayUI> _displays = new Dictionary<uint, AgoraStreamerDisplayUI>();
        static AgoraStreamerDisplayUI _prefab;
        static Transform _container;

        public static AgoraStreamerDisplayUI FocusedDisplay { get; private set; }

        // Called by the controller with the scene's prefab and container; forgets the old displays.
        public static void Setup(AgoraStreamerDisplayUI prefab, Transform container)
        {
            _prefab = prefab;
            _container = container;
            _displays.Clear();
            FocusedDisplay = null;
        }

        public static void AddDisplay(uint userId, string channelId)
        {
            if (_displays.ContainsKey(userId)) return;
            AgoraStreamerDisplayUI display = Object.Instantiate(_prefab, _container);
            display.SetUser(userId, channelId);
            _displays[userId] = display;
            // While a display is focused the new one waits hidden for the next FrameAll.
            if (FocusedDisplay != null) { display.gameObject.SetActive(false); }
            else { FrameAll(AgoraController.IsStreamer); }
        }

        public static void RemoveDisplay(uint userId)
        {
            if (!_displays.TryGetValue(userId, out AgoraStreamerDisplayUI display)) return;
            _displays.Remove(userId);
            Object.Destroy(display.gameObject);
            if (FocusedDisplay == display) { FocusedDisplay = null; }
            if (FocusedDisplay == null) { FrameAll(AgoraController.IsStreamer); }
        }

        public static void RemoveAll()
        {
            foreach (AgoraStreamerDisplayUI display in _displays.Values) Object.Destroy(display.gameObject);
            _displays.Clear();
            FocusedDisplay = null;
        }

        // Shows every display in a grid. The flag is the role the displays pass in
        // (AgoraController.IsStreamer); streamers and viewers get the same grid.
        public static void FrameAll(bool isStreamer)
        {
            FocusedDisplay = null;
            int count = _displays.Count, i = 0;
            int cols = Mathf.CeilToInt(Mathf.Sqrt(count));
            int rows = cols == 0 ? 0 : (count + cols - 1) / cols;
            foreach (AgoraStreamerDisplayUI display in _displays.Values)
            {
                display.gameObject.SetActive(true);
                int col = i % cols, row = i++ / cols;
                Place(display, new Vector2((float)col / cols, 1f - (float)(row + 1) / rows), new Vector2((float)(col + 1) / cols, 1f - (float)row / rows));
            }
        }

        public static void FrameDisplay(AgoraStreamerDisplayUI display)
        {
            FocusedDisplay = display;
            foreach (AgoraStreamerDisplayUI other in _displays.Values) other.gameObject.SetActive(other == display);
            Place(display, Vector2.zero, Vector2.one);
        }

        // Stretches the display over the given part of the container.
        static void Place(AgoraStreamerDisplayUI display, Vector2 anchorMin, Vector2 anchorMax)
        {
            if (!(display.transform is RectTransform rect)) return;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
        }
    }
}
