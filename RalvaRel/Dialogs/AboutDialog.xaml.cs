using LongPath;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Utilities.Browser;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            AboutDialogCopyRight.Content = string.Format(Localization.Hedge.AboutDialogCopyRight, DateTime.Now.Year);
            // Centers horizontally, but dividing the free height by 2.8 instead of 2 puts the
            // window above the vertical middle.
            Loaded += (o, e) =>
            {
                Left = (SystemParameters.MaximizedPrimaryScreenWidth - Width) / 2;
                Top = (SystemParameters.MaximizedPrimaryScreenHeight - Height) / 2.8;
            };
        }

        private void ButtonVisitWebSite_Click(object sender, RoutedEventArgs e)
        {
            BrowserHelper.OpenInDefaultBrowser("https://www.vendor-site.example/product");
        }

        private void ButtonAcknowledgments_Click(object sender, RoutedEventArgs e)
        {
            // If the acknowledgements file is not there, the click does nothing.
            if (File.Exists(BrateNix.SettingProvider.Instance.CompleteAcknowledgementsPath))
            {
                Process.Start(BrateNix.SettingProvider.Instance.CompleteAcknowledgementsPath);
            }
        }
    }
}
