/*
 * Supplies the fr-FR strings as a WPF resource dictionary, exported through MEF with Culture
 * metadata so importers can select it by culture.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace WintoolModbusDictionary
{
    /// <summary>
    /// Interaction logic for FrenchLanguage.xaml
    /// </summary>
    [Export(typeof(ResourceDictionary))]
    [ExportMetadata("Culture", "fr-FR")]
    public partial class FrenchLanguage : ResourceDictionary
    {
        public FrenchLanguage()
        {
            // Loads the entries from the paired XAML markup into this dictionary.
            this.InitializeComponent();
        }
    }
}
