/*
 * Brings a WPF window to the foreground: it shows the window if hidden, restores it if minimized,
 * then activates and focuses it. Any exception is logged instead of reaching the caller.
 */
using Helpers;
using System;
using System.Windows;

namespace Shared.Handlers
{
    public class WindowHandler
    {
        public static void ForceWindowInFront(Window window)
        {
            try
            {
                if(!window.IsVisible)
                {
                    window.Show();
                }

                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                bool topmost = window.Topmost;

                //make window topmost
                window.Activate();
                // Turning Topmost on and straight off raises the window above others without
                // leaving it pinned. The saved Topmost value is put back afterward.
                window.Topmost = true;
                window.Topmost = false;

                window.Focus();

                window.Topmost = topmost;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ForceWindowInFront(Window window)");
            }
        }
    }
}
