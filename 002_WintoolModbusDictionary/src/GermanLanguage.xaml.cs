/*
 * Supplies the de-DE strings as a WPF resource dictionary, exported through MEF with Culture
 * metadata so importers can select it by culture.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace WintoolModbusDictionary
{
    /// <summary>
    /// Interaction logic for GermanLanguage.xaml
    /// </summary>
    [Export(typeof(ResourceDictionary))]
    [ExportMetadata("Culture", "de-DE")]
    public partial class GermanLanguage : ResourceDictionary
    {
        public GermanLanguage()
        {
            // Loads the entries from the paired XAML markup into this dictionary.
            this.InitializeComponent();
        }
    }
}
