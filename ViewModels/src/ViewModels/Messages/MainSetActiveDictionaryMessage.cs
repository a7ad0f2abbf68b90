/*
 * Message pairing a language string with a list of translation lines; the constructor keeps the
 * list reference it is given, and both stay settable.
 */
using System.Collections.Generic;
using Communicator.Services.DTO;

namespace ViewModels.Messages
{
    public class MainSetActiveDictionaryMessage
    {
        public MainSetActiveDictionaryMessage(string language, IList<TranslationLine> translations)
        {
            Language = language;
            Translations = translations;
        }

        public string Language { get; set; }
        public IList<TranslationLine> Translations { get; set; }
    }
}
