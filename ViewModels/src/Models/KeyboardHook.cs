/*
 * A background STA thread owns a hidden NativeWindow and pumps its messages. Registering and
 * unregistering are sent to that thread so the calls run where the window lives. WM_HOTKEY
 * messages are decoded in WndProc and posted to the context that was current when the hook was
 * built. Ids grow atomically and are kept under a lock, so UnhookAll releases every successful
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ViewModels;

namespace Models
{
    /// <summary>
    /// Global hotkeys through user32 RegisterHotKey on a hidden window with its own message loop, so
    /// Hook may be called from any thread. KeyPressed is raised on the thread that created the hook.
    /// </summary>
    public class KeyboardHook
    {
        private const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Null when the hook is built on a thread without a context; events are then raised on the
        /// window thread.
        /// </summary>
        private readonly SynchronizationContext _ownerContext = SynchronizationContext.Current;
        private readonly List<int> _ids = new List<int>();
        private SynchronizationContext _windowContext;
        private HotkeyWindow _window;
        private int _lastId;

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public KeyboardHook()
        {
            // The constructor blocks until the thread has created the context and window, so Hook
            // can use them straight after construction.
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    _windowContext = new WindowsFormsSynchronizationContext();
                    _window = new HotkeyWindow(this);
                    ready.Set();
                    // Runs the message loop with no form until the thread ends; being a background
                    // thread, it does not keep the process alive.
                    Application.Run();
                }) { IsBackground = true, Name = nameof(KeyboardHook) };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
        }

        /// <summary>Registers modifiers+key as a global hotkey; throws when Windows refuses it (e.g. taken by another program).</summary>
        public void Hook(Keys key, ModifierKeys modifiers)
        {
            // Ids start at 1 and are never reused.
            int id = Interlocked.Increment(ref _lastId);
            bool registered = false;
            // Send runs synchronously, so registered is set before the check. Masking with KeyCode
            // strips modifier bits from Keys: Keys.Control|Keys.A becomes Keys.A.
            _windowContext.Send(_ => registered = RegisterHotKey(_window.Handle, id, (uint)modifiers, (uint)(key & Keys.KeyCode)), null);
            if (!registered)
                throw new InvalidOperationException($"Could not register the hotkey {modifiers}+{key} (error {Marshal.GetLastWin32Error()}).");
            // Only ids that registered are recorded, so UnhookAll never unregisters a failed one.
            lock (_ids) _ids.Add(id);
        }

        public void UnhookAll()
        {
            int[] ids;
            lock (_ids)
            {
                // The ids are copied and cleared under the lock, and unregistered afterwards
                // outside it.
                ids = _ids.ToArray();
                _ids.Clear();
            }
            _windowContext.Send(_ =>
            {
                foreach (int id in ids)
                    UnregisterHotKey(_window.Handle, id);
            }, null);
        }

        private void OnKeyPressed(Keys key, ModifierKeys modifiers)
        {
            var args = new KeyPressedEventArgs(modifiers, key);
            // Post queues the event, so handlers never block the window's message loop.
            if (_ownerContext != null)
                _ownerContext.Post(_ => KeyPressed?.Invoke(this, args), null);
            else
                KeyPressed?.Invoke(this, args);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private sealed class HotkeyWindow : NativeWindow
        {
            private readonly KeyboardHook _hook;

            public HotkeyWindow(KeyboardHook hook)
            {
                _hook = hook;
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY)
                {
                    // The low word holds the modifiers and the high word the virtual key:
                    // 0x00410002 gives key 0x41 (A) and modifiers 2 (Control). The 0x7 mask keeps
                    // Alt, Control and Shift and drops Win.
                    long lParam = m.LParam.ToInt64();
                    _hook.OnKeyPressed((Keys)((lParam >> 16) & 0xFFFF), (ModifierKeys)(lParam & 0x7));
                }
                base.WndProc(ref m);
            }
        }
    }
}
