/*
 * Reads the shipped translation file into Translations.ds and checks lookups by id in two
 * languages, as well as the fallback for an id the file lacks.
 */
using System;
using System.IO;
using MeldaRa;
using Xunit;

namespace MeldaRa.Tests
{
    public class TranslationsTests
    {
        [Fact]
        public void TheShippedFileGivesTheChosenLanguageAndTheDefaultForAnUnknownId()
        {
            // The static constructor looks beside the executable with a Windows path, so the
            // shipped file is read in here.
            Translations.ds.ReadXml(Path.Combine(AppContext.BaseDirectory, "MelraRenEmulator_Translations.xml"));
            try
            {
                Translations.curLangIndex = (int)TranslateUILanguage.Russian;
                Assert.Equal("Показать", Translations.GetTextById(171, "Show"));
                Assert.Equal("Автоматически подключает первый игровой контроллер\nк эмулятору при подключении к USB-порту",
                    Translations.GetTextById(16, "Automatically connects first gaming controller to\nemulator when you connect it to USB-port"));
                // An id missing from the file returns the default text passed in.
                Assert.Equal("Not in the file", Translations.GetTextById(99999, "Not in the file"));

                Translations.curLangIndex = (int)TranslateUILanguage.Korean;
                Assert.Equal("종료", Translations.GetTextById(78, "Exit"));
            }
            finally
            {
                // curLangIndex is static and shared, so English is restored even when an assertion
                // fails.
                Translations.curLangIndex = (int)TranslateUILanguage.English;
            }
        }
    }
}
