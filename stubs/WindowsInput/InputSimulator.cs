// Replacement for the input-simulation library behind the WindowsInput namespace (static API): a
// key press is a key down and a key up sent through user32 SendInput (Windows only).
using WindowsInputV2.Native;

namespace WindowsInput
{
    /// <summary>Windows virtual-key codes, only the keys the program sends.</summary>
    public enum VirtualKeyCode : ushort
    {
        MEDIA_STOP = 0xB2,
        MEDIA_PLAY_PAUSE = 0xB3
    }

    public static class InputSimulator
    {
        public static void SimulateKeyPress(VirtualKeyCode keyCode)
        {
            NativeKeyboard.Send(((ushort)keyCode, true), ((ushort)keyCode, false));
        }
    }
}
