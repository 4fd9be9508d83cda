using System;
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
            // Units are decimal and the number is rounded before scaling, so "1.6 MB" gives
            // 2000000. Strings without KB, MB or GB give 0, and float.Parse follows the current
            // culture.
            float floatValue = size switch
            {
                string value when value.Contains("KB") => (MathF.Round(float.Parse(size.Replace("KB", "").Trim())) * 1000),
                string value when value.Contains("MB") => (MathF.Round(float.Parse(size.Replace("MB", "").Trim())) * 1000000),
                string value when value.Contains("GB") => (MathF.Round(float.Parse(size.Replace("GB", "").Trim())) * 1000000000),
                _ => 0,
            };
            return floatValue;
        }
        public static string ConvertToString(float size)
        {
            //convert given float value of length into string
            string stringValue = "0";
            // The unit is chosen from the digit count of the text form, while division uses powers
            // of 1024; e.g. 5000000 has 7 characters, so it shows 4882.81 KB.
            if (size.ToString().Length < 10)
            {
                stringValue = (Math.Round(size / (1024), 2)).ToString() + " KB";
            }
            else if (size.ToString().Length < 13)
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
