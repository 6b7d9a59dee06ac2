/*
 * Supplies the es-ES strings as a MEF-exported WPF resource dictionary tagged with Culture
 * metadata, showing markup load errors instead of throwing them.
 */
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
            try {
                this.InitializeComponent();
            } catch (Exception exception) {
                // Shows the message, any inner message and the stack trace; nothing is rethrown,
                // so construction completes even if loading failed.
                MessageBox.Show(exception.Message + "\r\n" + (exception.InnerException != null ? exception.InnerException.Message : "") + "\r\n" + exception.StackTrace);
            }
            
        }
    }
}
