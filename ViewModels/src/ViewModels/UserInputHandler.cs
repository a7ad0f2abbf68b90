/*
 * Detects user activity by polling the cursor position once a second through the Win32
 * GetCursorPos call. It raises UserInputEvent whenever the cursor has moved since the previous
 * poll. HookUserInputs must be called to start polling. GetCursorPosition reads the cursor on
 * demand and converts it to a WPF Point.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Timers;

namespace ViewModels
{
    /// <summary>
    /// Sequential layout matches the native point that GetCursorPos fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public static implicit operator Point(POINT point)
        {
            return new Point(point.X, point.Y);
        }
    }

    public static class UserInputHandler
    {
        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        #region private & Const
        private static Timer _pollMouse;
        /// <summary>
        /// Starts at 0,0, so the first tick raises the event unless the cursor is at the screen
        /// origin.
        /// </summary>
        private static POINT _oldMousePos;
        #endregion

        #region Events
        public delegate void UserHadInput();

        public static event UserHadInput UserInputEvent;
        #endregion
        #region puplic Functions
        public static void HookUserInputs()
        {
            // Each call creates a new timer. Elapsed fires on a thread-pool thread, so
            // UserInputEvent handlers run off the UI thread.
            _pollMouse = new Timer(1000);
            _pollMouse.AutoReset = true;
            _pollMouse.Elapsed += _pollMouse_Elapsed;
            _pollMouse.Enabled = true;
        }

        public static Point GetCursorPosition()
        {
            POINT p;
            GetCursorPos(out p);
            return p;
        }
        #endregion

        #region privatc Funtion

        private static void _pollMouse_Elapsed(object sender, ElapsedEventArgs e)
        {
            POINT p;
            GetCursorPos(out p);

            if (_oldMousePos.X != p.X || (_oldMousePos.Y != p.Y))
            {
                if (UserInputEvent != null) UserInputEvent();
            }
            _oldMousePos.X = p.X;
            _oldMousePos.Y = p.Y;
        }


        #endregion
    }
}
