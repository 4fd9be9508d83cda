/*
 * Sends formatted messages to Unity's console at info, warning or error level. The extension
 * overloads on MonoBehaviour pass the caller as the log context, and the static overloads log
 * without one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenroro.Streaming.Runtime.Utility
{
    public static class CLog
    {
        private static readonly Dictionary<ColorId, string> k_colors = new Dictionary<ColorId, string>{
            { ColorId.White, "#c6c6c6" },
            { ColorId.Grey, "#8a8a8a" },
            { ColorId.Black, "#2b2b2b" },
            { ColorId.Purple, "#951e4a" },
            { ColorId.Bluette, "#3b7eb8" },
            { ColorId.Yellowish, "#ffd107" },
            { ColorId.Orange, "#ffd007" }
        };

        /// <summary>
        /// The message is a composite format string that args fill through Debug.LogFormat. For
        /// example, Info("Joined {0}", ColorId.White, "room") logs "Joined room". Literal braces
        /// must be written as {{ or }}.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info(this MonoBehaviour caller, string message, ColorId color, params object[] args)
            => Debug.LogFormat(caller, message, args);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Warn(this MonoBehaviour caller, string message, ColorId color, params object[] args)
            => Debug.LogWarningFormat(caller, message, args);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Err(this MonoBehaviour caller, string message, ColorId color, params object[] args)
            => Debug.LogErrorFormat(caller, message, args);

        /// <summary>
        /// Logs with no context object, for code that has no MonoBehaviour at hand.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info(string message, ColorId color, params object[] args) => Debug.LogFormat(message, args);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Warn(string message, ColorId color, params object[] args) => Debug.LogWarningFormat(message, args);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Err(string message, ColorId color, params object[] args) => Debug.LogErrorFormat(message, args);
    }
}
