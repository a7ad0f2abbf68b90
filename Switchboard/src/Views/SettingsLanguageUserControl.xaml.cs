/*
 * Lets the user switch the display language. On load the combo box lists the known languages and
 * selects the employee's current one. When the drop-down closes on a different choice, the setting
 * is updated, translations for that language are fetched through the communicator handler and
 * broadcast in a MainSetActiveDictionaryMessage, and the bound texts are refreshed. The view model
 * is captured once in the constructor, and the handlers below depend on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using Models;
using System.Windows.Threading;
using Communicator.Services.DTO;
using ViewModels.Messages;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Handlers;

namespace Switchboard.Views
{
    /// <summary>
    /// Interaction logic for SettingsLanguageUserControl.xaml
    /// </summary>
    public partial class SettingsLanguageUserControl : System.Windows.Controls.UserControl
    {
        private SettingsViewModel viewModel;

        public SettingsLanguageUserControl()
        {
            InitializeComponent();
            if (DataContext is SettingsViewModel)
                viewModel = DataContext as SettingsViewModel;
        }

        void Window_loaded(object sender, RoutedEventArgs e)
        {
            languageCombo.DropDownClosed += new EventHandler(Language_DropDownClosed);
            languageCombo.ItemsSource = LanguageInfo.mylanguages;
            languageCombo.SelectedValue = viewModel.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language;
        }

        void Language_DropDownClosed(object sender, EventArgs e)
        {
            // If the drop-down closes without a new choice, the comparison fails, so translations
            // are fetched only on a real change.
            string selectedlanguage = languageCombo.SelectedValue.ToString();
            if (selectedlanguage != viewModel.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language)
            {
                viewModel.GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Language = selectedlanguage;
                IList<TranslationLine> translations = viewModel.GlobalProperty.CurrentContext.CommunicatorHandler.GetTranslations(selectedlanguage);
                // Messenger.Default.Send delivers to its receivers synchronously, so they handle
                // the new dictionary before TranslateNow refreshes bindings.
                global::GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<MainSetActiveDictionaryMessage>(new MainSetActiveDictionaryMessage(selectedlanguage, translations));
                TranslateNow(viewModel);
            }

        }

        /// <summary>
        /// Raises change notice for every StaticTranslations property and updates the global
        /// elements, so bindings to them read their values again.
        /// </summary>
        void TranslateNow(SettingsViewModel svm)
        {
            StaticTranslations.Instance.RaiseAllProperties();
            svm.GlobalProperty.UpdateElements();
        }
    }
}
