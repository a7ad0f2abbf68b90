/*
 * Describes a dialog to be shown through the messenger. It holds the header, message, buttons,
 * image, an optional window flash, and an optional extra button with its text and action. All
 * values are fixed at construction, except Cancel.
 */
using System;

namespace ViewModel.Messenger
{
    public class ShowDialogMessage
    {
        #region Constructors area

        /// <summary>
        /// This is shared by the three constructors. The shorter overloads pass false for
        /// flashWindow and null for the button text and action.
        /// </summary>
        void Constructor(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow, string buttonText, Action buttonAction)
        {
            Header = header;
            Message = message;
            Buttons = buttons;
            Image = image;
            FlashWindow = flashWindow;
            ButtonText = buttonText;
            ButtonAction = buttonAction;
        }

        public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image)
        {
            Constructor(header, message, buttons, image, false, null, null);
        }

        public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow)
        {
            Constructor(header, message, buttons, image, flashWindow, null, null);
        }

        public ShowDialogMessage(string header, string message, ButtonsEnum buttons, ImageEnum image, bool flashWindow, string buttonText, Action buttonAction)
        {
            Constructor(header, message, buttons, image, flashWindow, buttonText, buttonAction);
        }

        #endregion Constructors area

        #region Property area

        public bool FlashWindow { get; private set; }
        public string Message { get; private set; }
        public string Header { get; private set; }
        public ButtonsEnum Buttons { get; private set; }
        public ImageEnum Image { get; private set; }
        /// <summary>
        /// Cancel is the only property with a public setter, so a message handler can write it and
        /// the sender can read it after Send returns.
        /// </summary>
        public bool Cancel { get; set; }
        public string ButtonText { get; private set; }
        public Action ButtonAction { get; private set; }
        #endregion Property area
    }
}
