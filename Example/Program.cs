/*
 * Builds a MEF container over the assembly holding the language dictionaries and picks the
 * exported ResourceDictionary whose Culture metadata equals the chosen culture. It merges that
 * dictionary into the application resources, then shows a window whose title and label take their
 * texts from its keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Example
{
    /// <summary>
    /// Does the host's part: picks the exported dictionary of one culture and shows the control.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Takes the culture name from the first argument, en-US when there is none.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string culture = args.Length > 0 ? args[0] : "en-US";
            Application application = new Application();

            CompositionContainer container = new CompositionContainer(
                new AssemblyCatalog(typeof(WintoolModbusDictionary.EnglishLanguage).Assembly));
            // First throws when no export carries a matching culture, and the comparison is
            // case-sensitive, so "en-us" does not match "en-US"; an export without Culture
            // metadata throws on lookup.
            ResourceDictionary dictionary = container
                .GetExports<ResourceDictionary, IDictionary<string, object>>()
                .First(export => culture.Equals(export.Metadata["Culture"]))
                .Value;

            application.Resources.MergedDictionaries.Add(dictionary);

            Label label = new Label();
            // A resource reference is resolved through the merged application resources, so
            // "Address" shows the text of the chosen language.
            label.SetResourceReference(ContentControl.ContentProperty, "Address");
            MaskedTextBox.Control.MaskedTextBox maskedTextBox = new MaskedTextBox.Control.MaskedTextBox();
            maskedTextBox.InputMask = "XXXX";
            maskedTextBox.MaximumHexadecimalValue = "FFFF";

            StackPanel panel = new StackPanel();
            panel.Children.Add(label);
            panel.Children.Add(maskedTextBox);

            Window window = new Window();
            window.SetResourceReference(Window.TitleProperty, "Language");
            window.Width = 300;
            // Width stays fixed at 300 while the height follows the label and text box.
            window.SizeToContent = SizeToContent.Height;
            window.Content = panel;
            application.Run(window);
        }
    }
}
