/*
 * Carries the modifier set and key that KeyboardHook decodes from a hotkey message for its
 * KeyPressed event.
 */
using System;
using System.Windows.Forms;
using ViewModels;

namespace Models
{
    /// <summary>A registered global hotkey was pressed.</summary>
    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(ModifierKeys modifiers, Keys key)
        {
            Modifiers = modifiers;
            Key = key;
        }

        public ModifierKeys Modifiers { get; }

        public Keys Key { get; }
    }
}
