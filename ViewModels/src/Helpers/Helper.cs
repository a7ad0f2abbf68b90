using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Helpers
{
    public static class Helper
    {
        private const string DanishCountryCode = "0045";

        /// <summary>The key names a hotkey can be set to (names both WPF Key and WinForms Keys parse).</summary>
        public static IEnumerable<string> Hotkeys { get; } =
            Enumerable.Range('A', 26).Select(c => ((char)c).ToString())
                .Concat(Enumerable.Range(0, 10).Select(d => "D" + d))
                .Concat(Enumerable.Range(0, 10).Select(d => "NumPad" + d))
                .Concat(Enumerable.Range(1, 12).Select(f => "F" + f))
                .Concat(new[] { "Insert", "Delete", "Home", "End", "PageUp", "PageDown", "Pause" })
                .ToList();

        /// <summary>True when the whole window lies on the desktop (all screens).</summary>
        public static bool IsFormFullyVisible(Window window)
        {
            double width = double.IsNaN(window.ActualWidth) || window.ActualWidth == 0 ? window.Width : window.ActualWidth;
            double height = double.IsNaN(window.ActualHeight) || window.ActualHeight == 0 ? window.Height : window.ActualHeight;
            return window.Left >= SystemParameters.VirtualScreenLeft
                && window.Top >= SystemParameters.VirtualScreenTop
                && window.Left + width <= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                && window.Top + height <= SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
        }

        /// <summary>
        /// A mobile number in the 00-prefixed form the SMS gateway takes: "+" becomes "00", separators go,
        /// and a number without an international prefix gets the Danish one. Text that is not a number is returned trimmed.
        /// </summary>
        public static string GetMobileNumberWithCountryCode(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return string.Empty;
            string cleaned = number.Trim().Replace("+", "00").Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
            if (!cleaned.All(char.IsDigit))
                return number.Trim();
            return cleaned.StartsWith("00") ? cleaned : DanishCountryCode + cleaned;
        }

        /// <summary>The classes of the loaded assemblies declared in exactly the given namespace.</summary>
        public static IEnumerable<Type> GetAllTypesUnderNameSpace(string nameSpace)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetLoadableTypes)
                .Where(t => t.IsClass && t.Namespace == nameSpace)
                .ToList();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
