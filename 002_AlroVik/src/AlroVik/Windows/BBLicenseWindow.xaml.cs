/*
 * Shows an activation-code box: cancel empties it and closes, while save only closes, so the
 * entered text is kept only after a save.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Management;

namespace AlroVik.Windows
{
    /// <summary>
    /// BBLicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BBLicenseWindow : Window
    {
        public BBLicenseWindow()
        {
            InitializeComponent();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.tbActivationCode.Text = "";
            this.Close();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is checked or stored here; the code stays in tbActivationCode after the
            // window closes.
            this.Close();
        }
    }
}
