/*
 * Wraps a combo box whose drop-down holds a search text box and a list, giving a filtered,
 * keyboard-driven picker. The inner search box, list and content presenter are captured by their
 * Loaded handlers, so many members check for null or fall back to defaults until those have run.
 * Each keystroke restarts a 100 ms one-shot timer; when it fires, the list is refilled on the UI
 * thread with at most 18 items whose display text matches the query. Choosing an item by Enter or
 * mouse copies it to the inner combo's SelectedItem, writes its display text into the content
 * presenter, raises SelectionChanged and closes the drop-down. Item display text is read by
 * reflection from the public property named by DisplayMemberPath.
 */
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for CustomCombobox.xaml
    /// </summary>
    public partial class CustomCombobox : UserControl
    {
        #region Declarations

        /// <summary>
        /// Latest text of the search box, written on every keystroke and read later by the timer
        /// callback on the UI thread.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// This field, _listBox and _comboText are set by their Loaded handlers and stay null until
        /// then.
        /// </summary>
        private TextBox _searchArea;
        private ListBox _listBox;
        /// <summary>
        /// Index of the first visible list container found by the last Down or Enter scan; Up
        /// pressed on this index hands focus back to the search box.
        /// </summary>
        private int _topIndex;
        private ContentPresenter _comboText;
        /// <summary>
        /// Debounce timer, replaced on every keystroke so only a 100 ms pause after the last key
        /// runs a search.
        /// </summary>
        private System.Timers.Timer searchTimer;

        #endregion

		public CustomCombobox()
		{
			InitializeComponent();
			// Starts empty rather than null so the search text is defined before the first
			// keystroke.
			_searchText = "";
		}
        #region Instance

        #region Internal-Members

        /// <summary>
        /// Counts what the list currently shows, so after a search it is the filtered count (at
        /// most 18), not the size of ItemsSource; 0 before the list loads.
        /// </summary>
        public int Count
        {
            get
            {
                if (_listBox != null)
                {
                    return _listBox.Items.Count;
                }

                return 0;
            }
        }

        public int SelectedIndex
        {
            get
            {
                if (_listBox != null)
                {
                    return _listBox.SelectedIndex;
                }

                // -1 means no list yet, the same value the list reports for no selection.
                return -1;
            }
            set
            {
                if (_listBox != null)
                {
                    // Setting the index also mirrors the item to the inner combo and refreshes the
                    // shown text; an index of -1 leaves SelectedItem null, so the text becomes
                    // empty.
                    _listBox.SelectedIndex = value;
                    CustomCombo.SelectedItem = _listBox.SelectedItem;

                    if (_comboText != null)
                    {
                        var path = this.GetValue(DisplayMemberPathProperty).ToString();

                        _comboText.Content = _listBox.SelectedItem == null ? "" : _listBox.SelectedItem
                        .GetType()
                        .GetProperty(path)
                        .GetValue(_listBox.SelectedItem)
                        .ToString();
                    }

                }
            }
        }


        #endregion

        #region Controls


        #region SearchArea

        private void SearchArea_Loaded(object sender, RoutedEventArgs e)
        {
            _searchArea = sender as TextBox;
        }

        #endregion

        #region DropDown

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            _listBox = sender as ListBox;

            // A source is assigned only if none is set yet; with AutoHideContent true the list
            // stays empty until the first search.
            if (_listBox.ItemsSource == null)
            {
                if (!AutoHideContent)
                {
                    _listBox.ItemsSource = ItemsSource;
                }
            }
        }

        #endregion

        #region Content

        private void ContentSite_Loaded(object sender, RoutedEventArgs e)
        {
            _comboText = sender as ContentPresenter;

            // CustomCombo_Loaded parks a preset item's text in CustomCombo.Text when this
            // presenter has not loaded yet; this picks that text up once it does.
            if (CustomCombo != null)
            {
                if (!String.IsNullOrWhiteSpace(CustomCombo.Text))
                {
                    _comboText.Content = CustomCombo.Text;
                }
            }
        }

        #endregion

        #region CustomCombo

        /// <summary>
        /// CustomCombo_Loaded
        ///     Shows the display text of a preset SelectedItem and selects it in the combo box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomCombo_Loaded(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null)
            {
                var item = SelectedItem;
                var path = this.GetValue(DisplayMemberPathProperty).ToString();

                // Either load order is handled: with the presenter present the text goes straight
                // into it, otherwise it is stored in CustomCombo.Text for ContentSite_Loaded to
                // copy.
                if (_comboText != null)
                {
                    _comboText.Content = item.GetType()
                        .GetProperty(path)
                        .GetValue(item)
                        .ToString();

                    CustomCombo.SelectedItem = item;

                }
                else
                {
                    CustomCombo.Text = item.GetType()
                        .GetProperty(path)
                        .GetValue(item)
                        .ToString();

                    CustomCombo.SelectedItem = item;
                }
            }
        }

        #endregion
        #endregion
        #endregion
        #region Events

        private void SearchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the list is only
            // touched through the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!String.IsNullOrWhiteSpace(_searchText))
                {
                    var propertyName = this.GetValue(DisplayMemberPathProperty).ToString();
                    // An upper-case first character selects prefix matching and anything else
                    // selects substring matching, both ignoring case in StringSearch; for example
                    // "Ap" matches "Apple" only, while "ap" matches both "Apple" and "Grape".
                    if (Char.IsUpper(_searchText.First()))
                    {

                        // ToList snapshots the source before filtering; null items are skipped and
                        // Take(18) caps the list at 18 matches.
                        _listBox.ItemsSource = ItemsSource.AsParallel()
                        .ToList()
                        .Cast<object>()
                        .Where(x => x != null && StringSearch(x.GetType().GetProperty(propertyName).GetValue(x).ToString(), _searchText, true))
                            .Take(18);
                    }
                    else
                    {
                        _listBox.ItemsSource = ItemsSource.AsParallel()
                        .ToList()
                        .Cast<object>()
                       .Where(x => x != null && StringSearch(x.GetType().GetProperty(propertyName).GetValue(x).ToString(), _searchText, false))
                            .Take(18);
                    }
                }
                else
                {
                    // Empty or whitespace text restores the full source, or an empty list when
                    // AutoHideContent is true or there is no source.
                    _listBox.ItemsSource = (AutoHideContent || ItemsSource == null) ? null : (ItemsSource.AsParallel().ToList().Cast<object>());
                }
            }));
        }

        private void SearchArea_TextChanged(object sender, TextChangedEventArgs e)
        {
            _searchText = _searchArea.Text;

            // Dropping the pending timer before it fires means typing "abc" quickly runs one
            // search for "abc" instead of three.
            if (searchTimer != null)
            {
                searchTimer.Elapsed -= new ElapsedEventHandler(SearchTimer_Elapsed);
                searchTimer.Dispose();
            }

            searchTimer = new System.Timers.Timer(100);
            // AutoReset false makes each timer fire once.
            searchTimer.AutoReset = false;
            searchTimer.Elapsed += new ElapsedEventHandler(SearchTimer_Elapsed);
            searchTimer.Start();
        }

        private void SearchArea_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves keyboard focus into the search box whenever it becomes visible, so typing goes
            // to the filter at once.
            if (_searchArea.IsVisible)
            {
                Keyboard.Focus(_searchArea);
                _searchArea.Focus();
            }
        }

        private void SearchArea_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Move to dropdown using Down arrow key
            if (e.Key == Key.Down)
            {
                // Only acts while the drop-down is open, the search box holds focus and the list
                // has loaded.
                if (IsDropdownOpen() && _searchArea.IsFocused && _listBox != null)
                {
                    _listBox.Focus();

                    var selectItem = new ListBoxItem();
                    _topIndex = -1;

                    // Scans containers from index 0 for the first visible one, bounded by the item
                    // count; _topIndex is left on that index so ListBox_PreviewKeyDown knows when
                    // Up should return to the search box.
                    do
                    {
                        _topIndex++;
                        if (_listBox.ItemContainerGenerator != null && _listBox.ItemContainerGenerator.ContainerFromIndex(_topIndex) != null)
                        {
                            if (_listBox.ItemContainerGenerator.ContainerFromIndex(_topIndex) is ListBoxItem)
                            {
                                selectItem = (_listBox.ItemContainerGenerator.ContainerFromIndex(_topIndex) as ListBoxItem);
                            }
                        }
                    }
                    while (selectItem != null && selectItem.Visibility != Visibility.Visible && _topIndex < _listBox.Items.Count);

                    if (selectItem != null)
                    {
                        // The item is made enabled and focusable so that Focus() can land on it.
                        selectItem.IsEnabled = true;
                        selectItem.Focusable = true;
                        selectItem.Focus();
                    }
                }
            }
        }

        private void SearchArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                // Enter in the search box commits the first visible item without moving into the
                // list.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    _topIndex = -1;

                    ListBoxItem selectedItem;

                    // The loop stops at the first visible container or at the first index with no
                    // container; for example, with containers 0 and 1 collapsed and 2 visible,
                    // _topIndex ends at 2.
                    do
                    {
                        _topIndex++;

                        if (_listBox != null && _listBox.ItemContainerGenerator != null)
                        {
                            selectedItem = _listBox.ItemContainerGenerator.ContainerFromIndex(_topIndex)
                      as ListBoxItem;

                        }
                        else
                        {
                            selectedItem = null;
                        }

                    }
                    while (selectedItem != null && selectedItem.Visibility != Visibility.Visible);

                    object currentSelection = null;

                    if (_listBox != null)
                    {
                        // If no container was realized the loop ends at index 0, so the first item
                        // is selected.
                        _listBox.SelectedIndex = _topIndex;
                        currentSelection = _listBox.SelectedItem;
                    }

                    if (CustomCombo != null)
                    {
                        if (currentSelection != null)
                        {
                            CustomCombo.SelectedItem = currentSelection;

                            var path = this.GetValue(DisplayMemberPathProperty).ToString();
                            _comboText.Content = currentSelection
                                .GetType()
                                .GetProperty(path)
                                .GetValue(currentSelection)
                                .ToString();
                        }

                        // SelectionChanged is raised and the drop-down closed even when no item
                        // ended up selected, so handlers can receive it with no selection.
                        if (SelectionChanged != null) SelectionChanged(this, e);
                        CustomCombo.IsDropDownOpen = false;
                    }
                }
            }
        }

        private void SearchArea_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click in the search box keeps focus there.
            _searchArea.Focus();
        }


        #endregion

        #region Selection

        #region DropDown

        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up on the first visible item hands focus back to the search box, reversing the
            // Down-arrow move made in SearchArea_PreviewKeyUp.
            if (e.Key == Key.Up)
            {
                if (_listBox.SelectedIndex == _topIndex)
                {
                    _searchArea.Focus();
                    Keyboard.Focus(_searchArea);
                }
            }

            // Enter commits the highlighted item like a mouse click, but raises SelectionChanged
            // and closes the drop-down even when nothing is selected.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (_listBox != null)
                {
                    var selectedItem = _listBox.SelectedItem;

                    if (selectedItem != null)
                    {
                        var path = this.GetValue(DisplayMemberPathProperty).ToString();

                        _comboText.Content = selectedItem
                        .GetType()
                        .GetProperty(path)
                        .GetValue(selectedItem)
                        .ToString();

                        CustomCombo.SelectedItem = selectedItem;
                    }
                }

                if (SelectionChanged != null) SelectionChanged(this, e);
                CustomCombo.IsDropDownOpen = false;
            }

            // Any other key sends focus back to the search box so typed characters extend the
            // filter.
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Enter && e.Key != Key.Return)
            {
                _searchArea.Focus();
                Keyboard.Focus(_searchArea);
            }
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_listBox != null)
            {
                var selectedItem = _listBox.SelectedItem;

                // A click only commits, notifies and closes when the list actually has a
                // selection.
                if (selectedItem != null)
                {
                    var path = this.GetValue(DisplayMemberPathProperty).ToString();
                    _comboText.Content = selectedItem
                    .GetType()
                    .GetProperty(path)
                    .GetValue(selectedItem)
                    .ToString();

                    CustomCombo.SelectedItem = selectedItem;

                    if (SelectionChanged != null) SelectionChanged(this, e);
                    CustomCombo.IsDropDownOpen = false;
                }
            }
        }

        #endregion

        #endregion

        #region DropdownDisplay

        private void CustomCombo_DropDownOpened(object sender, EventArgs e)
        {
            // Selecting any existing query lets the next keystroke replace it.
            if (!String.IsNullOrWhiteSpace(_searchArea.Text))
                _searchArea.SelectAll();

            if (DropDownOpened != null)
                this.DropDownOpened(this, e);
        }

        private void CustomCombo_DropDownClosed(object sender, EventArgs e)
        {
            if (DropDownClosed != null) this.DropDownClosed(this, e);
        }

        #endregion


        #region Delegates

        public event EventHandler SelectionChanged;
        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        #endregion

        #region Properties

        #region Internal-Members

        /// <summary>
        /// Reads the inner list's selection directly, so it needs the list to be loaded.
        /// </summary>
        public Object GetSelectedItem()
        {
            return _listBox.SelectedItem;
        }

        public Boolean IsDropdownOpen()
        {
            return CustomCombo.IsDropDownOpen;
        }

        #endregion

        #region Dependency-Members

        #region ItemsSource

        /// <summary>
        ///     DependencyProperty ItemsSource.
        ///     Gets or sets a collection used to generate the content of the control.
        /// </summary>
        /// <returns>A collection that is used to generate the content. The default value is null.</returns>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<object>), typeof(CustomCombobox),
            new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// The static callback forwards to the instance handler below.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CustomCombobox).OnItemsSourceChanged(e);
        }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Once the list is loaded, the new source is shown, its first entry selected in the
            // list and the shown text cleared, so nothing appears chosen until the user picks;
            // before that, only the inner combo's selection is cleared and ListBox_Loaded supplies
            // the source later.
            if (_listBox != null)
            {
                _listBox.ItemsSource = (e.NewValue as IEnumerable);

                if (_listBox.Items != null)
                {
                    _listBox.SelectedIndex = 0;

                    if (_comboText != null)
                        _comboText.Content = "";
                }
                else
                {
                    if (_comboText != null)
                        _comboText.Content = "";
                }
            }
            else
            {
                CustomCombo.SelectedItem = null;

                if (_comboText != null)
                    _comboText.Content = "";
            }
        }

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(CustomCombobox.ItemsSourceProperty); }
            set { SetValue(CustomCombobox.ItemsSourceProperty, value); }
        }
        #endregion

        #region DisplayMemberPath

        /// <summary>
        ///     DependencyProperty DisplayMemberPath.
        ///     Gets or sets the name or path of the property that is displayed for each item in the control.
        /// </summary>
        /// <returns>The name or path of the property to bind to. The default value is empty string ("").</returns>
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(CustomCombobox),
            new PropertyMetadata("", OnDisplayMemberPathChanged));

        private static void OnDisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Every reflection lookup passes this value to GetProperty, so it must name a public
        /// property declared on each item's type; a dotted path is not followed.
        /// </summary>
        public string DisplayMemberPath
        {
            get { return GetValue(CustomCombobox.DisplayMemberPathProperty).ToString(); }
            set { SetValue(CustomCombobox.DisplayMemberPathProperty, value); }
        }
        #endregion

        #region SelectedItem

        /// <summary>
        ///     DependencyProperty SelectedItem.
        ///     Gets or sets the currently selected item in the control.
        /// </summary>
        /// <returns>The value of the SelectedItemProperty.</returns>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(CustomCombobox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        /// <summary>
        /// The static callback forwards to the instance handler below.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CustomCombobox).OnSelectedItemChanged(e);
        }

        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only acts after both the list and presenter have loaded; a value set earlier is
            // applied by CustomCombo_Loaded.
            if (_listBox != null)
            {
                if (_comboText != null)
                {
                    if (e.NewValue != null)
                    {
                        _listBox.SelectedItem = e.NewValue;
                    }
                    else
                    {
                        _listBox.SelectedItem = null;
                    }

                    var path = this.GetValue(DisplayMemberPathProperty).ToString();


                    // The text comes from what the list actually selected, so it is cleared
                    // whenever the list ends with no selection.
                    if (_listBox.SelectedItem != null)
                    {
                        _comboText.Content = _listBox.SelectedItem
                        .GetType()
                        .GetProperty(path)
                        .GetValue(_listBox.SelectedItem)
                        .ToString();
                    }
                    else
                    {
                        _comboText.Content = "";
                    }

                }
            }
        }

        public object SelectedItem
        {
            get { return GetValue(CustomCombobox.SelectedItemProperty); }
            set { SetValue(CustomCombobox.SelectedItemProperty, value); }
        }
        #endregion

        #region SelectedValuePath

        /// <summary>
        ///     DependencyProperty SelectedValuePath.
        ///     Gets or sets the path that is used to get the SelectedValue from the SelectedItem.
        /// </summary>
        /// <returns>The path to the SelectedValue property of the selected item. The default value is empty string ("").</returns>
        public static readonly DependencyProperty SelectedValuePathProperty =
            DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(CustomCombobox),
            new PropertyMetadata("", OnSelectedValuePathChanged));

        private static void OnSelectedValuePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public string SelectedValuePath
        {
            get { return GetValue(CustomCombobox.SelectedValuePathProperty).ToString(); }
            set { SetValue(CustomCombobox.SelectedValuePathProperty, value); }
        }
        #endregion

        #region AutoHideContent

        /// <summary>
        ///     DependencyProperty AutoHideContent.
        ///     Gets or sets whether the drop down will show any content when no search criterion is provided.
        /// </summary>
        /// <returns>If true, the drop down will be empty when no search criterion is provided. The default value is false.</returns>
        public static readonly DependencyProperty AutoHideContentProperty =
            DependencyProperty.Register("AutoHideContent", typeof(bool), typeof(CustomCombobox),
            new PropertyMetadata(false, OnAutoHideContentChanged));

        private static void OnAutoHideContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// The change callback is empty, so a new value only takes effect at the next list load or
        /// the next empty search.
        /// </summary>
        public bool AutoHideContent
        {
            get { return (bool)GetValue(CustomCombobox.AutoHideContentProperty); }
            set { SetValue(CustomCombobox.AutoHideContentProperty, value); }
        }
        #endregion
        #endregion
        #endregion

        #region Search
        /// <summary>
        /// Tests whether candidate str1 matches query str2, ignoring case in both modes. With the
        /// flag true it is a prefix test: str1 must be at least as long and agree on the first
        /// str2.Length characters, so ("Apple","ap") is true and ("Ap","Apple") is false. With the
        /// flag false it is a substring test, so ("Grape","ap") is true.
        /// </summary>
        private Boolean StringSearch(String str1, String str2, Boolean caseSensetive)
        {
            Boolean result = false;

            // minLength bounds the loop so neither string is indexed past its end.
            int minLength = str1.Length > str2.Length ? str2.Length : str1.Length;

            if (caseSensetive)
            {
                // Starting false when str1 is shorter rejects any query longer than the candidate.
                Boolean isFound = str1.Length >= str2.Length;
                for (int i = 0; i < minLength; i++)
                {
                    if (str1.ToLower()[i] != str2.ToLower()[i])
                    {
                        isFound = false;
                        break;
                    }
                }

                result = isFound;
            }
            else
            {
                // Both branches run the same case-insensitive Contains, so the length check does
                // not change the result.
                if (str1.Length == minLength)
                {
                    result = str1.ToLower().Contains(str2.ToLower());
                }
                else
                    result = str1.ToLower().Contains(str2.ToLower());
            }

            return result;
        }
        #endregion
    }
}
