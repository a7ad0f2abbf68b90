using GalaSoft.MvvmLight.Messaging;
using ViewModel.Messenger;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Asks the main window, through the messenger, to show dialogs, input boxes, file dialogs and
    /// progress, and tells it of changes it must show. The window handles the dialog messages
    /// synchronously, so a result is set on the message when Send returns.
    /// </summary>
    public static class MessageHandler
    {
        /// <summary>Shows a dialog; false when the user cancelled or said no.</summary>
        public static bool ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image)
        {
            var dialog = new ShowDialogMessage(header, message, buttons, image);
            Messenger.Default.Send(dialog);
            return !dialog.Cancel;
        }

        public static void ShowErrorMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Error);
        }

        public static void ShowExplamationMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Exclamation);
        }

        public static void ShowInformationMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Information);
        }

        public static void ShowSuccessMessage(string header, string message)
        {
            ShowDialogMessage(header, message, ButtonsEnum.Ok, ImageEnum.Information);
        }

        /// <summary>Asks the user for a text; null when the box was cancelled.</summary>
        public static string ShowInputBox(string header, string message, string defaultValue)
        {
            var input = new ShowInputMessage(header, message, defaultValue);
            Messenger.Default.Send(input);
            return input.Result;
        }

        /// <summary>The file the user chose, or null.</summary>
        public static string OpenFileDialog(string filter, string initialDirectory)
        {
            var dialog = new OpenFileDialogMessage(filter, initialDirectory);
            Messenger.Default.Send(dialog);
            return dialog.Result;
        }

        /// <summary>Opens a progress window; the window sets Close on the returned message.</summary>
        public static OpenProgressMessage OpenProgressView(string header, string text)
        {
            var progress = new OpenProgressMessage(header, text);
            Messenger.Default.Send(progress);
            return progress;
        }

        /// <summary>The connection state shown by the main window changed (text: what to show with it).</summary>
        public static void ConnectionStatusChange(ConnectionStatus status, string text)
        {
            Messenger.Default.Send(new NotificationMessage<ConnectionStatus>(status, text));
        }

        public static void UpdateMainElements()
        {
            Messenger.Default.Send(new UpdateMainElementMessage());
        }

        public static void SettingsChanged()
        {
            Messenger.Default.Send(new SettingsChangedMessage());
        }
    }
}
