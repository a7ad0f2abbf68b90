/*
 * Code-behind for the window that edits a run-program job. On a DataContext change it gives the
 * RunProgramsViewModel callbacks for closing, inserting variable text and clearing or refreshing
 * selections; each callback is marshalled onto the UI thread by DispatcherHelper. View-model
 * events are attached on Loaded and detached on closing. The last focused text box decides where
 * inserted text goes. Employee search keeps its own selection map keyed by email, so selections
 * survive re-filtering of the combo's list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ViewModels;
using BackendService.Contracts.Enums;
using RunProgramSettings = BackendService.Contracts.Enums.RunProgramSettings;
using Models;
using Xceed.Wpf.Toolkit;
using System.Collections.Generic;
using Models.Settings;
using static BackendService.Contracts.States.AgentState;
using System.Collections.ObjectModel;
using System.Linq;
using Xceed.Wpf.Toolkit.Primitives;
using GalaSoft.MvvmLight.Threading;

namespace Communicator
{
    public partial class NewRunProgram
    {
        RunProgramsViewModel viewModel;
        /// <summary>
        /// Selected employees keyed by Email; a later element with the same email replaces the
        /// earlier one.
        /// </summary>
        public Dictionary<string, EmployeeElement> TemporarySelectedEmployees { get; set; } = new Dictionary<string, EmployeeElement>();
        /// <summary>
        /// Last text box that received focus; AddToText writes into it when it is visible.
        /// </summary>
        private TextBox _textBox = null;
        /// <summary>
        /// True only while FilterEmployeeList runs, so the deselections it causes do not remove
        /// entries from TemporarySelectedEmployees.
        /// </summary>
        private bool isFilterOnProcess = false;

        public NewRunProgram()
        {
            DataContextChanged += NewRunProgram_DataContextChanged;
            InitializeComponent();
            this.Loaded += NewRunProgram_Loaded;
            // Radio handlers can only be attached after InitializeComponent has created the
            // buttons.
            Enable_JobType_RadioButton_Change_Events();
            _txt_Search.Clear();
        }

        private void NewRunProgram_Loaded(object sender, RoutedEventArgs e)
        {
            // Relies on DataContext having set viewModel before Loaded; pairs with DetachEvents in
            // OnClosing.
            viewModel.AttachEvents();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            viewModel.DetachEvents();
            base.OnClosing(e);
        }
        private void Enable_JobType_RadioButton_Change_Events()
        {
            rb_ChangePhoneStatus.Checked += JobType_RadioButton_Checked;
            rb_RunProgram.Checked += JobType_RadioButton_Checked;
            rb_RunWebSite.Checked += JobType_RadioButton_Checked;
            rb_WebRequest.Checked += JobType_RadioButton_Checked;
        }

        private void Disable_JobType_RadioButton_Change_Events()
        {
            rb_ChangePhoneStatus.Checked -= JobType_RadioButton_Checked;
            rb_RunProgram.Checked -= JobType_RadioButton_Checked;
            rb_RunWebSite.Checked -= JobType_RadioButton_Checked;
            rb_WebRequest.Checked -= JobType_RadioButton_Checked;
        }

        private void NewRunProgram_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = DataContext as RunProgramsViewModel;
            if (viewModel != null)
            {
                viewModel.CloseEditWindowAction = CloseWindow;
                viewModel.AddPrefixAction = AddToText;
                viewModel.ClearSelectedCompanyLocations = ClearSelectedCompanyLocations;
                viewModel.UpdateSelectedCompanyLocations = UpdateSelectedCompanyLocations;
                viewModel.ClearSelectedEmployees = ClearSelectedEmployees;
            }
        }

        private void OpenCombo()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _comboEmployees.IsDropDownOpen = true;
            });
        }

        private void ClearSelectedCompanyLocations()
        {
            // The method group binds Clear to the collection instance that exists when this runs.
            DispatcherHelper.CheckBeginInvokeOnUI(viewModel.SelectedCompanyLocations.Clear);
        }

        private void ClearSelectedEmployees()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                viewModel.SelectedEmployeeElements.Clear();
            });
        }
        private void UpdateSelectedCompanyLocations()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(viewModel.RaiseSelectedCompanyLocationsChangedEvent);
        }

        private void btnSelectProgram_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                var openFile = new OpenFileDialog();
                if (openFile.ShowDialog() == true)
                {
                    var selectedFileName = openFile.FileName;
                    viewModel.Uri = selectedFileName;
                    // Raising the properties refreshes bindings so the chosen path appears in the
                    // form.
                    viewModel.RaiseProperties();
                }
            }
        }

        private void CloseWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Handlers are removed before Close so closing cannot trigger
                // JobType_RadioButton_Checked.
                Disable_JobType_RadioButton_Change_Events();
                Close();
            });
        }

        public void AddToText(string value)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Web requests insert at the caret. Other job types append trimmed text to the
                // focused visible box, otherwise to the parameter box if visible, otherwise to the
                // URI box.
                if (viewModel.Choice == RunProgramSettings.ProgramType.WebRequest)
                {
                    HandleVariableInsertionForWebRequestTextBoxes(parameterTemplateText: value);
                }
                else
                {
                    if (_textBox is object && _textBox.IsVisible == true)
                    {
                        _textBox.Text += value.Trim();
                    }
                    else if (_txt_Parameter.IsVisible)
                    {
                        _txt_Parameter.Text += value.Trim();
                    }
                    else
                    {
                        _txt_Uri.Text += value.Trim();
                    }
                }
            });
        }

        private void HandleVariableInsertionForWebRequestTextBoxes(string parameterTemplateText)
        {
            // Only the three web-request boxes, matched by Name, accept insertion; otherwise
            // nothing is inserted, and the value is not trimmed.
            if (_textBox is object && _textBox.IsVisible == true && (_textBox.Name == _txt_WebRequestUrl.Name || 
                _textBox.Name == _txt_WebRequestHeader.Name || _textBox.Name == _txt_WebRequestBody.Name))
            {
                var textSelected = _textBox.SelectedText?.Length ?? 0;

                if (textSelected > 0)
                {
                    // A selection is replaced by the template text.
                    _textBox.SelectedText = parameterTemplateText;
                }
                else
                {
                    var caretPosition = _textBox.CaretIndex;
                    // Example: for Text "abc" with the caret at 1, inserting "X" gives "aXbc".
                    _textBox.Text = _textBox.Text.Insert(caretPosition, parameterTemplateText);
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            _textBox = tb;
        }

        private void JobType_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // When the choice is WebRequest, this forces the URL and body bindings to write their
            // current text into the view model, whatever their update trigger.
            if (viewModel.Choice == RunProgramSettings.ProgramType.WebRequest)
            {
                var bindingExpressionURL = _txt_WebRequestUrl.GetBindingExpression(TextBox.TextProperty);
                bindingExpressionURL.UpdateSource();

                var bindingExpressionBody = _txt_WebRequestBody.GetBindingExpression(TextBox.TextProperty);
                bindingExpressionBody.UpdateSource();
            }
        }

        private void Numeric_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed input that does not parse as an int: "5" passes, while "a" or "-" is
            // blocked.
            e.Handled = !int.TryParse(e.Text, out var number);
        }

        private void _txt_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            string search = (e.OriginalSource as TextBox).Text;
            // Filtering starts at three characters; one or two characters do nothing, and an empty
            // box clears the list.
            if (search.Length >= 3)
            {
                // Selections are saved before filtering, because filtering can drop selected items
                // from the combo.
                viewModel.SelectedEmployeeElements.ToList().ForEach(s => TemporarySelectedEmployees[s.Email] = s);
                isFilterOnProcess = true;
                viewModel.FilterEmployeeList(search);
                isFilterOnProcess = false;
                _comboEmployees.IsDropDownOpen = true;
                // Saved again after filtering, then all entries are pushed back into the combo, so
                // employees chosen in earlier searches stay selected.
                viewModel.SelectedEmployeeElements.ToList().ForEach(s => TemporarySelectedEmployees[s.Email] = s);
                _comboEmployees.SelectedItemsOverride = new ObservableCollection<EmployeeElement>(TemporarySelectedEmployees.Values);
                _txt_Search.Focus();
            }
            if (string.IsNullOrEmpty(search))
                viewModel.ClearEmployeeList();
        }

        /// <summary>
        /// Selections are added by Email; a deselection removes the entry only when it comes from
        /// the user, not from a filter pass.
        /// </summary>
        private void _comboEmployees_ItemSelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
                TemporarySelectedEmployees[(e.Item as EmployeeElement).Email] = (e.Item as EmployeeElement);
            if (!e.IsSelected && !isFilterOnProcess)
                TemporarySelectedEmployees.Remove((e.Item as EmployeeElement).Email);
        }
    }
}
