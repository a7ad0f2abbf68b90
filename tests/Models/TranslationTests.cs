/*
 * Checks that SetActiveDictionary on a ClsTranslation changes what the shared
 * StaticTranslations.Instance returns. Keys in the loaded list are translated, and unknown keys
 * come back unchanged.
 */
using System.Collections.Generic;
using Communicator.Services.DTO;
using Models;
using Xunit;

namespace Communicator.Tests.Models
{
    public class TranslationTests
    {
        [Fact]
        public void SwitchingLanguageTranslatesKnownTextsAndKeepsTheRest()
        {
            var translation = new ClsTranslation();
            translation.SetActiveDictionary("da-DK", new List<TranslationLine> { new TranslationLine { Key = "Monday", Text = "Mandag" } });
            try
            {
                Assert.Equal("Mandag", StaticTranslations.Instance.Translate("Monday"));
                Assert.Equal("Tuesday", StaticTranslations.Instance.Translate("Tuesday"));
            }
            finally
            {
                // Clearing the dictionary in finally keeps the shared instance from carrying
                // Danish texts into other tests.
                translation.SetActiveDictionary(null, null);
            }
        }
    }
}
