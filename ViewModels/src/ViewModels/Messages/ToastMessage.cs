/*
 * Carries a toast's header and text, plus an optional data context and a click callback that takes
 * an object. Both constructors go through the private Constructor helper. The two-argument
 * constructor leaves the context and callback null, which makes HasDataContext false.
 * HasDataContext is recomputed on each read, so it follows later changes to DataContext.
 */
using System;

namespace ViewModels.Messages
{
    public class ToastMessage
    {
        private void Constructor(string header, string text, object dataContext,
            Action<object> toastWindowClicked)
        {
            Header = header;
            Text = text;
            DataContext = dataContext;
            ToastWindowClicked = toastWindowClicked;
        }

        public ToastMessage(string header, string text)
        {
            Constructor(header, text, null, null);
        }

        public ToastMessage(string header, string text, object dataContext,
            Action<object> toastWindowClicked)
        {
            Constructor(header, text, dataContext, toastWindowClicked);
        }

        public Action<object> ToastWindowClicked { get; set; }
        public bool HasDataContext => DataContext != null;

        public object DataContext { get; set; }

        public string Header { get; set; }
        public string Text { get; set; }
    }
}
