using System;
using System.Collections.Generic;

namespace Communicator
{
    /// <summary>
    /// The global hotkeys as last saved in the settings window, by type; a saved change raises
    /// HotkeysChanged so the main window registers the hotkeys again.
    /// </summary>
    public static class HotkeyData
    {
        public const string Answer = "Answer";
        public const string Hangup = "Hangup";
        public const string Call = "Call";

        private static readonly Dictionary<string, string> Data = new Dictionary<string, string>();

        public static event Action HotkeysChanged;

        public static void SetData(string type, bool isActive, string key, bool ctrl, bool shift, bool alt)
        {
            string value = $"{isActive}|{key}|{ctrl}|{shift}|{alt}";
            lock (Data)
            {
                if (Data.TryGetValue(type, out string old) && old == value)
                    return;
                Data[type] = value;
            }
            HotkeysChanged?.Invoke();
        }
    }
}
