/*
 * Starts or stops flashing a WPF window's caption and task-bar button through the Win32
 * FlashWindowEx call, which takes its settings in a FLASHWINFO struct laid out like the native
 * one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Models
{
    /// <summary>Flashes a window's task-bar button until the window comes to the front (user32 FlashWindowEx).</summary>
    public static class FlashWindowMachine
    {
        /// <summary>
        /// FLASHW_ALL flashes the caption and the task-bar button; combined with FLASHW_TIMERNOFG,
        /// the flashing goes on until the window comes to the foreground, and FLASHW_STOP ends it.
        /// </summary>
        private const uint FLASHW_STOP = 0, FLASHW_ALL = 3, FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool FlashWindow(Window window) => Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG);

        public static bool StopFlashingWindow(Window window) => Flash(window, FLASHW_STOP);

        private static bool Flash(Window window, uint flags)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // The handle is zero until the window's native window exists, for example before it is
            // first shown; then nothing is flashed and false is returned.
            if (handle == IntPtr.Zero) return false;
            var info = new FLASHWINFO { hwnd = handle, dwFlags = flags, uCount = uint.MaxValue };
            // The native call needs cbSize set to the struct's size, so it is filled in once the
            // struct is built; dwTimeout left at 0 means the default blink rate.
            info.cbSize = (uint)Marshal.SizeOf(info);
            return FlashWindowEx(ref info);
        }
    }
}
