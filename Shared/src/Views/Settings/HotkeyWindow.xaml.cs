/*
 * Dialog code-behind that records a hotkey into the Hotkey passed to the constructor, editing that
 * object in place. Key-down reads the held Ctrl, Shift and Alt state plus the first non-modifier
 * key. The checkboxes each set one modifier and return focus to the text box. Releasing Alt
 * injects a synthetic Alt press and release, and a flag makes the next key-down be ignored. A
 * SettingsViewModel set as DataContext receives a close action it can call from any thread.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using GalaSoft.MvvmLight.Threading;
using Models.Settings;
using ViewModels;

namespace Shared.Views.Settings
{
    public partial class HotkeyWindow : Window
    {
        /// <summary>
        /// The caller's own Hotkey object, so every change is visible to the caller immediately,
        /// with no separate commit step.
        /// </summary>
        private Hotkey _selectedKey;
        /// <summary>
        /// Built on the first key-down or checkbox change. CreateTempHotkey reads _viewModel, so a
        /// SettingsViewModel DataContext must be set before then.
        /// </summary>
        private Hotkey _temp;
        private TextBox _txtBox;
        /// <summary>
        /// event alt + alt is fired
        /// </summary>
        private bool _doubleAlt;
        private SettingsViewModel _viewModel;

        /// <summary>
        /// Win32 keybd_event injects a synthetic keyboard event into the system input stream.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        private const byte VK_MENU = 0x12;
        private const int KEYEVENTF_KEYUP = 2;

        /// <summary>
        /// DataContextChanged is hooked before InitializeComponent, so a DataContext assigned in
        /// XAML is also seen.
        /// </summary>
        public HotkeyWindow(Hotkey key)
        {
            _selectedKey = key;
            DataContextChanged += SettingsWindow_DataContextChanged;

            InitializeComponent();

            AddHandler(Keyboard.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnPreviewGotKeyboardFocus));
        }

        void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType() != typeof(HotkeyWindow))
            {
            }
        }

        /// <summary>
        /// Keeps the view model for CreateTempHotkey and gives it CloseWindow. A DataContext of any
        /// other type is ignored, and the earlier view model stays in place.
        /// </summary>
        private void SettingsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as SettingsViewModel;
            if (viewModel != null)
            {
                _viewModel = viewModel;
                viewModel.CloseHotkeyWindowAction = CloseWindow;
            }
        }

        private void CloseWindow()
        {
            // Marshals to the UI thread, so the view model may call this action from a background
            // thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ///The event alt + alt is treated as one individual event, which also fires the preivouskey down event,
            ///so we need to catch it and handle it. 
            if(!_doubleAlt)
            {
                var box = sender as TextBox;
                if (_temp == null) _temp = CreateTempHotkey();


                // Reads Keyboard.Modifiers rather than the pressed key, so the flags reflect every
                // modifier held at this key-down.
                bool modifierPressed = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control || (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift || (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt);

                // The modifier flags are overwritten only when at least one modifier is held; a
                // plain key keeps whatever the checkboxes set. Example: holding Ctrl+Shift and
                // pressing K sets Ctrl and Shift true, Alt false, and Key to "K".
                if (modifierPressed)
                {
                    _selectedKey.Ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    _selectedKey.Shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                    _selectedKey.Alt = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
                }


                if (!IsAltKey(e) && !IsCtrlKey(e) && !IsShiftKey(e))
                {
                    // While Alt is held, WPF reports Key.System and puts the real key in
                    // SystemKey, so SystemKey is used in that case. The key is stored as its enum
                    // name, and IsActive is switched on whenever a main key is recorded.
                    _selectedKey.Key = e.Key == Key.System ? e.SystemKey.ToString() : e.Key.ToString();
                    _selectedKey.IsActive = true;
                }
            }
            else
            {
                // Skips the one key-down caused by the injected Alt pair and restores normal
                // handling for the next key.
                _doubleAlt = false;
            }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            _txtBox = sender as TextBox;
            // Focuses the text box on load so key presses reach PreviewKeyDown without a click.
            GiveFoceToTxtBox();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = sender as TextBox;
            _selectedKey.Key = _selectedKey.Key;
        }

        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            ///The event alt + alt is treated as one individual event, which also fires the preivouskey down event,
            ///so we need to catch it and handle it. This is a bit of a hack and will only work for KeyboardKeys.
            if (IsAltKey(e) && !_doubleAlt)
            {
                // Injects a full Alt press-and-release pair with a 2 ms pause between them. The
                // key-down this produces is skipped through _doubleAlt.
                keybd_event(VK_MENU, 0xb8, 0, 0);
                Thread.Sleep(2);
                keybd_event(VK_MENU, 0xb8, KEYEVENTF_KEYUP, 0);
                _doubleAlt = true;
            }
        }

        private void CheckBox_Unchecked_Ctrl(object sender, RoutedEventArgs e)
        {
            // Each checkbox handler sets one modifier directly on the edited Hotkey, then returns
            // focus to the text box so keys are still captured.
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Ctrl = false;
            GiveFoceToTxtBox();
        }

        private void CheckBox_Checked_Ctrl(object sender, RoutedEventArgs e)
        {
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Ctrl = true;
            GiveFoceToTxtBox();
        }

        private void CheckBox_Unchecked_Alt(object sender, RoutedEventArgs e)
        {
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Alt = false;
            GiveFoceToTxtBox();
        }

        private void CheckBox_Checked_Alt(object sender, RoutedEventArgs e)
        {
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Alt = true;
            GiveFoceToTxtBox();
        }

        private void CheckBox_Unchecked_Shift(object sender, RoutedEventArgs e)
        {
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Shift = false;
            GiveFoceToTxtBox();
        }

        private void CheckBox_Checked_Shift(object sender, RoutedEventArgs e)
        {
            if (_temp == null) _temp = CreateTempHotkey();
            _selectedKey.Shift = true;
            GiveFoceToTxtBox();
        }

        private Hotkey CreateTempHotkey()
        {
            // Throws if no SettingsViewModel DataContext has been seen yet, because _viewModel is
            // still null.
            return new Hotkey(_viewModel.GlobalProperty.CurrentContext.DataContext);
        }

        private void GiveFoceToTxtBox()
        {
            // Does nothing before the text box has loaded or when it already has focus.
            if (_txtBox != null && !_txtBox.IsFocused)
            {
                _txtBox.Focus();
            }
        }

        private bool IsAltKey(KeyEventArgs e)
        {
            // Left Alt is recognized both as a plain key and as a system key; Right Alt is
            // recognized only as a plain key.
            return ((e.Key == Key.System && e.SystemKey == Key.LeftAlt) || e.Key == Key.LeftAlt || e.Key == Key.RightAlt);
        }

        private bool IsCtrlKey(KeyEventArgs e)
        {
            return (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl);
        }

        private bool IsShiftKey(KeyEventArgs e)
        {
            return (e.Key == Key.LeftShift || e.Key == Key.RightShift);
        }
    }
}
