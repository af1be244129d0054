/*
 * Shows an about dialog: on load it fills lblVersion with the product version, lets the user drag
 * the window by a label, starts a process for a clicked hyperlink's address and closes on the
 * close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;

namespace BL3675
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the version through the Windows Forms Application class, which takes it from
            // the running assembly's attributes.
            string fileVersion = System.Windows.Forms.Application.ProductVersion;
            lblVersion.Content = string.Format("Version： {0}", fileVersion);
        }

        private void lblVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = sender as Hyperlink;
            Process.Start(new ProcessStartInfo(hl.NavigateUri.AbsoluteUri));
        }
    }
}
