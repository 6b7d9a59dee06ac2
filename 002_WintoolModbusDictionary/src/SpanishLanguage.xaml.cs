using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace WintoolModbusDictionary
{
    /// <summary>
    /// Interaction logic for SpanishLanguage.xaml
    /// </summary>
    [Export(typeof(ResourceDictionary))]
    [ExportMetadata("Culture", "es-ES")]
    public partial class SpanishLanguage : ResourceDictionary
    {
        public SpanishLanguage()
        {
            // A load failure is caught here, so construction still finishes and MEF gets an
            // instance that may hold only part of the entries, or none.
            try {
                this.InitializeComponent();
            } catch (Exception eCode) {
                // Shows the message, the inner exception's message if there is one, and the stack
                // trace, each on its own line.
                MessageBox.Show(eCode.Message + "\r\n" + (eCode.InnerException != null ? eCode.InnerException.Message : "") + "\r\n" + eCode.StackTrace);
            }
            
        }
    }
}
