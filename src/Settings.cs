/*
 * Holds the saver options, with defaults set in the field initialisers, and moves them to and from
 * a per-user registry key. Load starts from the defaults and replaces a value only when the stored
 * one has the expected registry type, clamping numeric ranges and enum values; a missing key gives
 * plain defaults. Booleans and enums are written as DWORDs and the colour as an HTML colour
 * string, which are the forms Load reads back.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace OledSafe
{
    /// <summary>
    /// User options for the screen saver, stored in the registry.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Under HKEY_CURRENT_USER, so options are per user; Load only opens it, while Save creates
        /// it when absent.
        /// </summary>
        internal const string KeyPath = @"Software\Minovio Design\OLED Safe Screensaver";

        public DisplayContent Content = DisplayContent.ClockAndDate;
        public bool Use24Hour;
        public bool ShowSeconds;
        public bool ShowAmPm;
        public bool ShowYear;
        public DateSize DateSize = DateSize.Medium;
        public DriftSpeed Speed = DriftSpeed.Medium;
        /// <summary>
        /// Must be one of BlankChoices; Load ignores any other stored number.
        /// </summary>
        public int BlankAfterMinutes = 30;
        /// <summary>
        /// Load clamps this to 10-60 and BrightnessPercent to 10-100.
        /// </summary>
        public int SizePercent = 18;
        public int BrightnessPercent = 50;
        public bool AllDisplays = true;
        public Color TextColor = Color.FromArgb(200, 200, 200);
        public bool CycleColours;
        public string FontName = "Bahnschrift Light";

        public static readonly int[] BlankChoices = { 0, 10, 30, 60, 120 };

        /// <summary>
        /// A shallow copy is enough because every field is a value type or an immutable string, so
        /// edits to the copy leave the original unchanged.
        /// </summary>
        public Settings Clone() { return (Settings)MemberwiseClone(); }

        public static Settings Load()
        {
            var s = new Settings();
            // Any exception stops reading: fields read so far keep their stored values, the rest
            // keep defaults, and Load still returns.
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    if (key == null) return s;
                    s.Use24Hour = GetBool(key, "Use24Hour", s.Use24Hour);
                    s.ShowSeconds = GetBool(key, "ShowSeconds", s.ShowSeconds);
                    s.ShowAmPm = GetBool(key, "ShowAmPm", s.ShowAmPm);
                    // Clamping keeps the cast inside the defined members; a stored 7 becomes 2,
                    // DateOnly, and -1 becomes 0.
                    s.Content = (DisplayContent)Clamp(GetInt(key, "Content", (int)s.Content), 0, 2);
                    s.ShowYear = GetBool(key, "ShowYear", s.ShowYear);
                    s.DateSize = (DateSize)Clamp(GetInt(key, "DateSize", (int)s.DateSize), 0, 2);
                    s.Speed = (DriftSpeed)Clamp(GetInt(key, "Speed", (int)s.Speed), 0, 2);
                    int blank = GetInt(key, "BlankAfterMinutes", s.BlankAfterMinutes);
                    // A stored 45 is not in BlankChoices, so the default 30 stays; a stored 60 is
                    // taken.
                    if (Array.IndexOf(BlankChoices, blank) >= 0) s.BlankAfterMinutes = blank;
                    s.SizePercent = Clamp(GetInt(key, "SizePercent", s.SizePercent), 10, 60);
                    s.BrightnessPercent = Clamp(GetInt(key, "BrightnessPercent", s.BrightnessPercent), 10, 100);
                    s.AllDisplays = GetBool(key, "AllDisplays", s.AllDisplays);
                    s.TextColor = GetColor(key, "TextColor", s.TextColor);
                    s.CycleColours = GetBool(key, "CycleColours", s.CycleColours);
                    // A value of any non-string type comes back as null from the cast and falls
                    // back to the current font name.
                    s.FontName = key.GetValue("FontName", s.FontName) as string ?? s.FontName;
                }
            }
            catch (Exception) { }
            return s;
        }

        public void Save()
        {
            // Unlike Load, registry errors here are not caught and reach the caller.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                SetBool(key, "Use24Hour", Use24Hour);
                SetBool(key, "ShowSeconds", ShowSeconds);
                SetBool(key, "ShowAmPm", ShowAmPm);
                key.SetValue("Content", (int)Content, RegistryValueKind.DWord);
                SetBool(key, "ShowYear", ShowYear);
                key.SetValue("DateSize", (int)DateSize, RegistryValueKind.DWord);
                key.SetValue("Speed", (int)Speed, RegistryValueKind.DWord);
                key.SetValue("BlankAfterMinutes", BlankAfterMinutes, RegistryValueKind.DWord);
                key.SetValue("SizePercent", SizePercent, RegistryValueKind.DWord);
                key.SetValue("BrightnessPercent", BrightnessPercent, RegistryValueKind.DWord);
                SetBool(key, "AllDisplays", AllDisplays);
                key.SetValue("TextColor", ColorTranslator.ToHtml(TextColor), RegistryValueKind.String);
                SetBool(key, "CycleColours", CycleColours);
                key.SetValue("FontName", FontName ?? "", RegistryValueKind.String);
            }
        }

        static int Clamp(int v, int min, int max) { return v < min ? min : (v > max ? max : v); }

        static int GetInt(RegistryKey key, string name, int def)
        {
            var v = key.GetValue(name);
            // Only DWORD values come back as int; a string or QWORD under the same name yields the
            // default.
            return v is int ? (int)v : def;
        }

        static bool GetBool(RegistryKey key, string name, bool def)
        {
            // Any nonzero DWORD counts as true.
            return GetInt(key, name, def ? 1 : 0) != 0;
        }

        static void SetBool(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        static Color GetColor(RegistryKey key, string name, Color def)
        {
            var v = key.GetValue(name) as string;
            if (string.IsNullOrEmpty(v)) return def;
            // A string FromHtml cannot parse makes it throw, and the default is returned instead.
            try
            {
                var c = ColorTranslator.FromHtml(v);
                // Alpha is forced to 255 so the loaded colour is always opaque.
                return Color.FromArgb(255, c.R, c.G, c.B);
            }
            catch (Exception) { return def; }
        }
    }

    // Stored in the registry as 0-2, in this order.
    enum DisplayContent { ClockAndDate, ClockOnly, DateOnly }
    enum DateSize { Small, Medium, Large }
    enum DriftSpeed { Slow, Medium, Fast }
}
