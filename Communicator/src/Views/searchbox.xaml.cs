/*
 * Handles the keyboard and mouse for a search text box and its result list, and opens chats
 * through the ChatViewModel taken from the DataContext. Down moves focus from the box into the
 * list, and Up on the list's top item sends it back. Enter or a click opens the selected result,
 * or the first one when nothing is selected, and then clears the search text. The list's key-down
 * handler records the selection so that its key-up handler can tell whether Up actually moved it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        /// <summary>
        /// Holds the selection seen at Up key-down; if it is unchanged at key-up, the list could
        /// not move further up.
        /// </summary>
        private object _selectedItem = null;
        private ViewModels.ChatViewModel viewModel = null;

        public SearchBox()
        {
            DataContextChanged += SearchBox_DataContextChanged;
            InitializeComponent();
        }

        private void SearchBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext leaves the previously stored view model in place.
            if (DataContext != null && DataContext is ChatViewModel)
            {
                viewModel = DataContext as ChatViewModel;
            }
        }

        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (searchBox.IsFocused)
            {
                if (e.Key == Key.Down)
                {
                    // Focus goes to the container of the first item; when no container exists for
                    // index 0, the list itself gets focus instead.
                    ListBoxItem lbi = (ListBoxItem)searchList.ItemContainerGenerator.ContainerFromIndex(0);
                    if (lbi != null)
                    {
                        lbi.Focus();
                        Keyboard.Focus(lbi);
                    }
                    else
                    {
                        searchList.Focus();
                        Keyboard.Focus(searchList);
                    }
                }
                else if(e.Key == Key.Return || e.Key == Key.Enter)
                {
                    if (viewModel != null && searchList.Items != null && searchList.Items.Count > 0)
                    {
                        // Enter in the text box opens the top result without any selection being
                        // needed.
                        var firstResult = searchList.Items.GetItemAt(0);
                        if (firstResult != null)
                        {
                            viewModel.OpenChat(firstResult);
                            viewModel.SearchText = "";
                        }
                    }
                }
            }
        }

        private void searchList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // For example, with item 0 selected, Up leaves the selection at 0, so both match
                // and focus returns to the text box. With item 2 selected, Up moves it to 1 and
                // nothing happens here.
                if (_selectedItem == searchList.SelectedItem)
                {
                    searchBox.Focus();
                    Keyboard.Focus(searchBox);
                    _selectedItem = null;
                    searchList.SelectedItem = null;
                }
            }
        }

        private void searchList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                _selectedItem = searchList.SelectedItem;
            }
            else if(e.Key == Key.Return || e.Key == Key.Enter)
            {
                if (viewModel != null)
                {
                    // When starting to write without chat being active and pressing enter no item is selected.
                    var item = searchList.SelectedItem;
                    // For example, typing and then pressing Enter with no item selected opens the
                    // first result.
                    if (item == null && searchList.Items != null && searchList.Items.Count > 0)
                        item = searchList.Items.GetItemAt(0);
                    viewModel.OpenChat(item);
                    viewModel.SearchText = "";
                }
            }
            else if(e.Key != Key.Down)
            {
                searchBox.Focus();
                Keyboard.Focus(searchBox);
                _selectedItem = null;
                searchList.SelectedItem = null;
            }
        }

        private void searchList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (viewModel != null)
            {
                // The click has already changed the selection, so the item under the pointer is
                // opened.
                viewModel.OpenChat(searchList.SelectedItem);
                viewModel.SearchText = "";
            }
        }
    }
}
