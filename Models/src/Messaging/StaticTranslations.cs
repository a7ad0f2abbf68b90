using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;

namespace Models
{
    /// <summary>
    /// The translated texts of the active language. Texts are looked up by their English wording;
    /// a text with no translation is shown as it is. RaiseAllProperties makes bound texts read again.
    /// </summary>
    public class StaticTranslations : ObservableObject
    {
        private static readonly StaticTranslations _instance = new StaticTranslations();
        private Dictionary<string, string> _dictionary = new Dictionary<string, string>();

        public static StaticTranslations Instance => _instance;

        public string Language { get; private set; }

        public string Translate(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var dictionary = _dictionary;
            return dictionary.TryGetValue(text, out var translated) && !string.IsNullOrEmpty(translated) ? translated : text;
        }

        /// <summary>Makes the lines the active dictionary; a later line with the same text wins.</summary>
        public void SetDictionary(string language, IEnumerable<TranslationLine> lines)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var line in (lines ?? Enumerable.Empty<TranslationLine>()).Where(l => !string.IsNullOrEmpty(l?.Key)))
                dictionary[line.Key] = line.Text;
            _dictionary = dictionary;
            Language = language;
        }

        public void RaiseAllProperties()
        {
            RaisePropertyChanged(string.Empty);
        }
    }

    /// <summary>Switches the language the views are translated to.</summary>
    public class ClsTranslation
    {
        public void SetActiveDictionary(string language, IEnumerable<TranslationLine> translations)
        {
            StaticTranslations.Instance.SetDictionary(language, translations);
        }
    }

    /// <summary>The languages the user can choose (culture names, as EmployeeSetting.Language holds them).</summary>
    public class LanguageInfo
    {
        public static List<string> mylanguages { get; } = new List<string> { "da-DK", "en-US" };
    }
}
