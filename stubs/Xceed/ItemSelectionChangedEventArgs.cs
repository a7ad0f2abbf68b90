// Replacement for the WPF toolkit's Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs:
// tells which item entered (IsSelected) or left the selection of a CheckComboBox.
using System;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(object item, bool isSelected)
        {
            Item = item;
            IsSelected = isSelected;
        }

        public object Item { get; }

        public bool IsSelected { get; }
    }
}
