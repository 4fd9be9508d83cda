/*
 * Turns a chat line into TextMeshPro-style rich text and maps channel names to colours; DEBUG and
 * GLOBAL get their own tint, and any other channel falls to a shared default.
 */
using UnityEngine;

public static class ChatUtility
{
    public const string CHANNEL_DEBUG = "DEBUG";
    public const string CHANNEL_GLOBAL = "GLOBAL";

    public static string FormatChatMessage(this string message, string channel, string sender, bool isWhisper)
    {
        // A whisper always takes grey, whatever the channel, so a line on GLOBAL renders blue
        // unless isWhisper is set.
        string channelColor = isWhisper ? "#AAA" :
                                channel switch
                                {
                                    CHANNEL_DEBUG => "#CC2",
                                    CHANNEL_GLOBAL => "#24D",
                                    _ => "#2D6"
                                };

        return $"<color={channelColor}><b>[{sender}]:</b> {message}</color>";
    }

    public static string FormatChatMessage(this string message, string sender)
    {
        return $"<b>[{sender}]:</b> {message}";
    }

    public static string FormatChatMessageClassic(this string message, string sender)
    {
        return $"<b><color=#DA2>[{sender}]</color>:</b> {message}";
    }

    public static Color ColorByChannel(string channel, float alpha = 1)
    {
        // Only this method has a case for PVT; a null or unknown channel takes the green default,
        // and alpha is passed through unchanged, so ColorByChannel("GLOBAL", 0.5f) gives (0.4,
        // 0.5, 0.9, 0.5).
        return channel switch
        {
            CHANNEL_DEBUG => new Color(0.9f, 0.7f, 0.4f, alpha),
            CHANNEL_GLOBAL => new Color(0.4f, 0.5f ,0.9f, alpha),
            "PVT" => new Color(0.6f, 0.6f ,0.6f, alpha),
            _ => new Color(0.4f, 0.9f, 0.6f, alpha)
        };
    }
}
