/*
 * Places each new toast by the number of toasts still open: with n open, it goes n + 1 heights
 * above the bottom of the work area, against its right edge. Toasts are created on the UI thread
 * and recorded in _toasts. Each is removed when its close callback fires, so later toasts reuse
 * lower slots. Toasts already shown do not move.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Shared.Views;

namespace Communicator
{
    /// <summary>
    /// Shows toasts (Shared.Views.ToastWindow) stacked upwards from the bottom right corner of the
    /// primary screen's work area; a closed toast frees its place.
    /// </summary>
    public class ToastMachine
    {
        private const double ToastWidth = 320, ToastHeight = 100;
        private const string ScreenID = "primary";
        /// <summary>
        /// Its count decides the vertical slot of the next toast.
        /// </summary>
        private readonly List<Window> _toasts = new List<Window>();

        public void ShowNewToast(string header, string text)
        {
            Show(header, text, null, null);
        }

        public void ShowNewClickableToast(string header, string text, object dataContext, Action<object> toastClicked)
        {
            Show(header, text, dataContext, toastClicked);
        }

        private void Show(string header, string text, object dataContext, Action<object> toastClicked)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Rect area = SystemParameters.WorkArea;
                // For example, a work-area bottom of 1040 with two open toasts gives a top of 1040
                // - 3 * 100 = 740.
                double top = area.Bottom - (_toasts.Count + 1) * ToastHeight;
                // When the stack would rise past the top of the work area, the toast goes into the
                // lowest slot, over any toast already there.
                if (top < area.Top)
                    top = area.Bottom - ToastHeight;
                // Left is area.Right - 320, so each toast lines up with the right edge.
                var toast = new ToastWindow(header, text, top, area.Right - ToastWidth, ToastWidth, ToastHeight, ScreenID, OnToastClosed, dataContext)
                {
                    ToastClickedAction = toastClicked
                };
                _toasts.Add(toast);
                toast.Show();
            });
        }

        private void OnToastClosed(Window toast, string screenID)
        {
            _toasts.Remove(toast);
        }
    }
}
