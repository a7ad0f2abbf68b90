// Replacement for the WPF toolkit's Xceed.Wpf.Toolkit.CheckComboBox: a drop-down list of check
// boxes. The checked items live in SelectedItemsOverride (bindable; an own list when unset) and
// are shown joined in Text; every item that enters or leaves that list raises ItemSelectionChanged.
// When the items change, checked items no longer listed leave the selection.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : ItemsControl
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            nameof(IsDropDownOpen), typeof(bool), typeof(CheckComboBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedItemsOverrideProperty = DependencyProperty.Register(
            nameof(SelectedItemsOverride), typeof(IList), typeof(CheckComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckComboBox)d).OnSelectedItemsOverrideChanged((IList)e.OldValue, (IList)e.NewValue)));

        private static readonly DependencyPropertyKey TextPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Text), typeof(string), typeof(CheckComboBox), new PropertyMetadata(""));

        public static readonly DependencyProperty TextProperty = TextPropertyKey.DependencyProperty;

        private readonly IList _ownSelection = new ObservableCollection<object>();
        private List<object> _known = new List<object>();
        private bool _syncing;

        static CheckComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(typeof(CheckComboBox)));
        }

        public CheckComboBox()
        {
            ((INotifyCollectionChanged)_ownSelection).CollectionChanged += Selection_CollectionChanged;
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged;

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public IList SelectedItemsOverride
        {
            get => (IList)GetValue(SelectedItemsOverrideProperty);
            set => SetValue(SelectedItemsOverrideProperty, value);
        }

        public string Text => (string)GetValue(TextProperty);

        private IList Selection => SelectedItemsOverride ?? _ownSelection;

        private void OnSelectedItemsOverrideChanged(IList oldList, IList newList)
        {
            if (oldList is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= Selection_CollectionChanged;
            if (newList is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += Selection_CollectionChanged;
            Refresh();
        }

        private void Selection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        /// <summary>Raises the event for each item that entered or left the selection, then re-checks the boxes and the text.</summary>
        private void Refresh()
        {
            var current = Selection.Cast<object>().ToList();
            var previous = _known;
            _known = current;
            foreach (var item in previous.Where(i => !current.Contains(i)))
                ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(item, false));
            foreach (var item in current.Where(i => !previous.Contains(i)))
                ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(item, true));

            _syncing = true;
            foreach (var item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is CheckBox box)
                    box.IsChecked = current.Contains(item);
            _syncing = false;
            SetValue(TextPropertyKey, string.Join(", ", current.Select(DisplayText)));
        }

        private string DisplayText(object item)
        {
            if (item != null && !string.IsNullOrEmpty(DisplayMemberPath))
                return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString() ?? "";
            return item?.ToString() ?? "";
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var gone = Selection.Cast<object>().Where(i => !Items.Contains(i)).ToList();
            foreach (var item in gone)
                Selection.Remove(item);
            if (gone.Count > 0 && !(Selection is INotifyCollectionChanged))
                Refresh();
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is CheckBox;

        protected override DependencyObject GetContainerForItemOverride() => new CheckBox();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var box = (CheckBox)element;
            box.IsChecked = Selection.Contains(item);
            box.Checked += Box_CheckChanged;
            box.Unchecked += Box_CheckChanged;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var box = (CheckBox)element;
            box.Checked -= Box_CheckChanged;
            box.Unchecked -= Box_CheckChanged;
            base.ClearContainerForItemOverride(element, item);
        }

        private void Box_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (_syncing)
                return;
            var item = ItemContainerGenerator.ItemFromContainer((CheckBox)sender);
            bool isChecked = ((CheckBox)sender).IsChecked == true;
            if (isChecked && !Selection.Contains(item))
                Selection.Add(item);
            else if (!isChecked)
                Selection.Remove(item);
            if (!(Selection is INotifyCollectionChanged))
                Refresh();
        }
    }
}
