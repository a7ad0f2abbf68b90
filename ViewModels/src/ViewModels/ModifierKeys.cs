using System;

namespace ViewModels
{
    // The modifiers passed to RegisterHotKey. 
    // This is a [Flags] parameter. Can be combined using the | operator.
    // Must be one or more of Alt, Control and Shift.
    [Flags]
    public enum ModifierKeys : uint
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4
    }
}
