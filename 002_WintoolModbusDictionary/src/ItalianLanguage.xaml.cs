/*
 * Supplies the it-IT strings as a WPF resource dictionary, exported through MEF with Culture
 * metadata so importers can select it by culture.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace WintoolModbusDictionary
{
    /// <summary>
    /// Interaction logic for ItalianLanguage.xaml
    /// </summary>
    [Export(typeof(ResourceDictionary))]
    [ExportMetadata("Culture", "it-IT")]
    public partial class ItalianLanguage : ResourceDictionary
    {
        public ItalianLanguage()
        {
            // Loads the entries from the paired XAML markup into this dictionary.
            this.InitializeComponent();
        }
    }
}
