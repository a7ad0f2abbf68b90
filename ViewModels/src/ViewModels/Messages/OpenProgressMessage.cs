/*
 * Carries a header and text, a Progress value that starts at zero and a Close action that starts
 * null. All four properties stay writable after construction.
 */
using System;

namespace ViewModels.Messages
{
    public class OpenProgressMessage
    {
        public OpenProgressMessage(string header, string text)
        {
            this.Header = header;
            this.Text = text;
        }

        public string Header { get; set; }

        public string Text { get; set; }

        public int Progress { get; set; }

        public Action Close { get; set; }
    }
}
