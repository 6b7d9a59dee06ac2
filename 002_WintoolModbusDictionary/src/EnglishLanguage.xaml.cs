/*
 * Supplies the en-US strings as a WPF resource dictionary, exported through MEF with Culture
 * metadata so importers can select it by culture.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace WintoolModbusDictionary
{
    /// <summary>
    /// Interaction logic for EnglishLanguage.xaml
    /// </summary>
    [Export(typeof(ResourceDictionary))]
    [ExportMetadata("Culture", "en-US")]
    public partial class EnglishLanguage : ResourceDictionary
    {
        public EnglishLanguage()
        {
            // Loads the entries from the paired XAML markup into this dictionary.
            this.InitializeComponent();
        }
    }
}
