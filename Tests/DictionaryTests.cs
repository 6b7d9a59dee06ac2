/*
 * Loads each *Language.xaml beside the test binaries as plain XML and reduces it through Entries
 * to key and text pairs. It requires exactly five files, the English key set in each, and no blank
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads the five language views as XML, since WPF cannot load them here.
    /// </summary>
    public class DictionaryTests
    {
        private static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        [Fact]
        public void EveryLanguageHoldsTheEnglishKeysWithAText()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Dictionaries");
            string[] englishKeys = Entries(Path.Combine(folder, "EnglishLanguage.xaml")).Select(entry => entry.Key).ToArray();
            string[] files = Directory.GetFiles(folder, "*Language.xaml");

            Assert.Equal(5, files.Length);
            foreach (string file in files)
            {
                var entries = Entries(file);
                // Sorting makes order irrelevant but keeps counts, so a duplicated or missing key
                // fails.
                Assert.Equal(englishKeys.OrderBy(key => key), entries.Select(entry => entry.Key).OrderBy(key => key));
                Assert.All(entries, entry => Assert.False(string.IsNullOrWhiteSpace(entry.Text), file + ": " + entry.Key));
            }
        }

        private static (string Key, string Text)[] Entries(string file)
        {
            // Only direct children of the root are read; a missing x:Key gives a null key, and
            // Value joins all descendant text.
            return XDocument.Load(file).Root.Elements()
                .Select(element => ((string)element.Attribute(XamlNamespace + "Key"), element.Value))
                .ToArray();
        }
    }
}
