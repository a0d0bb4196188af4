/*
 * Holds app-wide constants: URLs, a file-name date format, a minimum design photo size, default
 * and config file names. It also keeps one shared, mutable BuildInfo record and the brand color
 * palette. MEColors.GetColor maps each palette value to a hex string and parses it into a Unity
 * Color with the requested alpha. Values outside the enum fall back to the Turquoise hex.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CyneRa.Settings
{
    /// <summary>
    /// Serializable with public string fields, so Unity's serializer and JSON serializers can read
    /// and write both values.
    /// </summary>
    [Serializable]
    public class BuildInfo
    {
        public string buildNumber;
        public string buildTime;
    }

    public static class StaticSettings
    {
        public const string legalPrivacyURL = "https://www.cynera.example/legal-privacy/#ACP";
        public const string schoolSubscriptionURL = "https://www.cynera.example/school-subscription/";
        /// <summary>
        /// Composite format string for string.Format with the date as argument 0; hh is a 12-hour
        /// clock, so tt (AM/PM) is needed to keep times distinct, and no colons appear, which keeps
        /// the result usable in file names.
        /// </summary>
        public const string longDateFormat = "{0:yyyy-MM-dd_hh-mm-ss-tt}";
        public const int minimumDesignPhotoSize = 6000;
        public const string defaultImageName = "MAK_Logo.png";
        /// <summary>
        /// Begins with a slash, so it can be concatenated straight onto a directory path that has
        /// no trailing separator.
        /// </summary>
        public const string buildInfoFile = "/build_info.json";
        public const string configFile = "/config.txt";
        /// <summary>
        /// A single shared instance whose fields start as null until something assigns them.
        /// </summary>
        public static BuildInfo buildInfo = new BuildInfo();
    }

    /// <summary>
    /// this class contains codes of cynera colors
    /// </summary>
    public static class MEColors
    {
        /// <summary>
        /// Values take their position numbers from 0 (Turquoise) to 17 (White); inserting a new one
        /// shifts the numbers of every value after it.
        /// </summary>
        public enum EnuMEColors
        {
            Turquoise, Turquoise75, Turquoise50, Turquoise25,
            BrightBlue, Blue,
            Lime,
            Sunny, KombiOrange, WarmRed, MuskPink, MuskPink50,
            HubbaBubba,
            Black, Charcoal, MidGrey, LightGrey, White
        }
        
        /// <summary>
        /// The hex strings have no alpha digits, so the parse gives alpha 1, which is then replaced
        /// by the argument; e.g. Turquoise with alpha 0.5 gives r 0, g 173/255 ≈ 0.678, b 168/255 ≈
        /// 0.659, a 0.5.
        /// </summary>
        public static Color GetColor(EnuMEColors colorEnu, float alpha = 1)
        {
            string hexColor;
            switch (colorEnu)
            {
                case EnuMEColors.Turquoise:
                    {
                        hexColor = "#00ADA8"; break;
                    }
                case EnuMEColors.Turquoise75:
                    {
                        hexColor = "#40C2BE"; break;
                    }
                case EnuMEColors.Turquoise50:
                    {
                        hexColor = "#7FD6D3"; break;
                    }
                case EnuMEColors.Turquoise25:
                    {
                        hexColor = "#AEDEDF"; break;
                    }
                case EnuMEColors.BrightBlue:
                    {
                        hexColor = "#00A6E0"; break;
                    }
                case EnuMEColors.Blue:
                    {
                        hexColor = "#0D598F"; break;
                    }
                case EnuMEColors.Lime:
                    {
                        hexColor = "#82BC00"; break;
                    }
                case EnuMEColors.Sunny:
                    {
                        hexColor = "#FDBE38"; break;
                    }
                case EnuMEColors.KombiOrange:
                    {
                        hexColor = "#F68C28"; break;
                    }
                case EnuMEColors.WarmRed:
                    {
                        hexColor = "#EF3742"; break;
                    }
                case EnuMEColors.MuskPink:
                    {
                        hexColor = "#F27B7D"; break;
                    }
                case EnuMEColors.MuskPink50:
                    {
                        hexColor = "#FFC2C2"; break;
                    }
                case EnuMEColors.HubbaBubba:
                    {
                        hexColor = "#9E58A2"; break;
                    }
                case EnuMEColors.Black:
                    {
                        hexColor = "#000000"; break;
                    }
                case EnuMEColors.Charcoal:
                    {
                        hexColor = "#4D4F54"; break;
                    }
                case EnuMEColors.MidGrey:
                    {
                        hexColor = "#A5A9AB"; break;
                    }
                case EnuMEColors.LightGrey:
                    {
                        hexColor = "#CFD3D3"; break;
                    }
                case EnuMEColors.White:
                    {
                        hexColor = "#FFFFFF"; break;
                    }
                // Reached only for values cast from integers outside the enum, such as
                // (EnuMEColors)99, which get the Turquoise hex.
                default:
                    {
                        hexColor = "#00ADA8"; break;
                    }
            }
            // The parse result is ignored; every literal above is a valid #RRGGBB string.
            ColorUtility.TryParseHtmlString(hexColor, out var color);
            // Alpha is not clamped here, so the caller must keep it in the usual 0 to 1 range.
            color.a = alpha;
            return color;
        }
    }
}
