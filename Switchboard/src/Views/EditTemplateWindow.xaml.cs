/*
 * Backs the message template editor. When a MessageTemplatesViewModel becomes the data context,
 * the window hands it callbacks that are each marshalled to the UI thread: closing the window,
 * inserting placeholder text at the caret, clearing selections and refreshing the selected list.
 * Employee search filters the view model's list while TemporarySelectedEmployees, keyed by email,
 * keeps the user's choices across filtering. The isFilterOnProcess flag tells the selection
 * handler which deselections come from a refilter rather than from the user.
 */
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Threading;
using Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModels.Switchboard;
using Xceed.Wpf.Toolkit.Primitives;
using static Models.User;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for EditTemplateWindow.xaml
    /// </summary>
    public partial class EditTemplateWindow : Window
    {
        MessageTemplatesViewModel viewModel;

        /// <summary>
        /// Employee choices keyed by Email; a second employee with the same email replaces the
        /// first. After each filter the combo's checked items are rebuilt from this dictionary.
        /// </summary>
        public Dictionary<string, EmployeeElement> TemporarySelectedEmployees { get; set; } =
            new Dictionary<string, EmployeeElement>();

        /// <summary>
        /// True only while FilterEmployeeList runs, so deselections raised by the refilter do not
        /// drop remembered employees.
        /// </summary>
        bool isFilterOnProcess = false;

        public EditTemplateWindow()
        {
            // Subscribed before InitializeComponent so that a data context set while the XAML
            // loads still wires the callbacks.
            this.DataContextChanged += EditTemplateWindow_DataContextChanged;
            InitializeComponent();
            _txt_Search.Clear();
        }

        private void EditTemplateWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context type leaves viewModel null and wires no callbacks.
            viewModel = this.DataContext as MessageTemplatesViewModel;
            if (viewModel != null)
            {
                viewModel.CloseEditWindowAction = CloseWindow;
                viewModel.AddPrefixAction = AddToText;
                viewModel.ClearSelectedCompanyLocations = ClearSelectedLocations;
                viewModel.ClearSelectedEmployees = ClearSelectedEmployees;
                viewModel.UpdateSelectedCompanyList = UpdateSelectedList;
            }
        }

        private void UpdateSelectedList()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Raised on the UI thread so the bound controls update there.
                viewModel.RaiseSelectedList();
            });
        }

        private void ClearSelectedLocations()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                viewModel.SelectedCompanyLocations.Clear();
            });
        }

        private void ClearSelectedEmployees()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                viewModel.SelectedEmployees.Clear();
            });
        }

        private void AddToText(string value)
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                // Inserting mid-text leaves the caret right after the inserted value: text abcd
                // with caret 2 and value XY gives "abXY cd" with caret 4.
                var ind = txt.CaretIndex;

                if (ind < txt.Text.Length && ind > -1)
                {
                    txt.Text = txt.Text.Insert(ind, value + " ");
                    txt.CaretIndex = ind + value.Length;
                }
                else
                {
                    // A caret at or past the end appends instead: text ab with value XY gives
                    // "abXY " with the caret at 4, just before the trailing space.
                    txt.Text += value + " ";
                    txt.CaretIndex = txt.Text.Length - 1;
                }

            });
        }

        private void CloseWindow()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        /// <summary>
        /// The placeholder button handlers only return keyboard focus to the message box.
        /// </summary>
        private void SetTextBlockFocus()
        {
            txt.Focus();
        }

        private void CallerName_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void CallerNumber_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void OwnName_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void OwnNumber_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void Date_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void Time_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        /// <summary>
        /// The XAML also wires the OwnCallerId button to this handler.
        /// </summary>
        private void DateTime_Click(object sender, RoutedEventArgs e)
        {
            SetTextBlockFocus();
        }

        private void _txt_Search_TextChanged(object sender, TextChangedEventArgs e) 
        {
            var text = (e.OriginalSource as TextBox).Text;
            if (text.Length >= 3) //Start search only if more then 2 chars are given
            {
                // Before filtering, every checked employee is copied into the dictionary. ToList
                // takes a snapshot, so the loop is not disturbed if the collection changes.
                viewModel.SelectedEmployees.ToList().ForEach(s => TemporarySelectedEmployees[s.Email] = s);

                isFilterOnProcess = true;
                //We do it with a flag, because the first if calls the second and then
                //we will get back here and be at the wrong place

                viewModel.FilterEmployeeList(text);

                isFilterOnProcess = false;
                // Opens the drop-down so the matches are visible while the user keeps typing.
                _comboEmployees.IsDropDownOpen = true;

                // Snapshots again after the filter, then puts every remembered employee back in the
                // view model's chosen list (the combo's selection), including those the filter left out.
                viewModel.SelectedEmployees.ToList().ForEach(s => TemporarySelectedEmployees[s.Email] = s);
                TemporarySelectedEmployees.Values.Except(viewModel.SelectedEmployees).ToList().ForEach(viewModel.SelectedEmployees.Add);

                // Focus goes back to the search box so further keystrokes still reach it.
                _txt_Search.Focus();
            }

            // An empty search box clears the list, while one or two characters change nothing.
            if (string.IsNullOrEmpty(text)) viewModel.ClearEmployeeList();
        }

        private void _comboEmployees_ItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Checking an employee adds it, or replaces the entry with the same email.
            if (e.IsSelected)
                TemporarySelectedEmployees[(e.Item as EmployeeElement).Email] = e.Item as EmployeeElement;

            // Unchecking removes the employee only when the user does it, not while a filter is
            // rebuilding the list.
            if (!e.IsSelected & !isFilterOnProcess)
                TemporarySelectedEmployees.Remove((e.Item as EmployeeElement).Email);
        }
    }
}
