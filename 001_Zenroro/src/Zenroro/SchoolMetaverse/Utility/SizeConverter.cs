using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenroro.SchoolMetaverse.Utility
{
    public abstract class SizeConverter
    {
        // Metodo per convertire una stringa in float
        public static float ConvertToByte(string size)
        {
            // Units are decimal and the bytes are rounded after scaling, so "1.6 MB" gives
            // 1600000. Strings without KB, MB or GB give 0; the number is read with a dot
            // whatever the current culture.
            return size switch
            {
                string value when value.Contains("KB") => MathF.Round(float.Parse(size.Replace("KB", "").Trim(), CultureInfo.InvariantCulture) * 1000),
                string value when value.Contains("MB") => MathF.Round(float.Parse(size.Replace("MB", "").Trim(), CultureInfo.InvariantCulture) * 1000000),
                string value when value.Contains("GB") => MathF.Round(float.Parse(size.Replace("GB", "").Trim(), CultureInfo.InvariantCulture) * 1000000000),
                _ => 0,
            };
        }
        public static string ConvertToString(float size)
        {
            //convert given float value of length into string
            string stringValue = "0";
            // The unit is chosen from the size in powers of 1024; e.g. 5000000 shows 4.77 MB.
            if (size < 1024 * 1024)
            {
                stringValue = (Math.Round(size / (1024), 2)).ToString() + " KB";
            }
            else if (size < 1024 * 1024 * 1024)
            {
                stringValue = (Math.Round(size / (1024 * 1024), 2)).ToString() + " MB";
            }
            else
            {
                stringValue = (Math.Round(size / (1024 * 1024 * 1024), 2)).ToString() + " GB";
            }
            return stringValue;
        }
    }
}
