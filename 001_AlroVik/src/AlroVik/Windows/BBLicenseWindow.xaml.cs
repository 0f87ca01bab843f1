/*
 * Code-behind for a WPF window with an activation-code box. Both buttons close the window, and
 * only Cancel clears the entered text first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management;

namespace AlroVik.Windows
{
    /// <summary>
    /// Interaction logic for BBLicenseWindow.xaml
    /// </summary>
    public partial class BBLicenseWindow : Window
    {
        public BBLicenseWindow()
        {
            InitializeComponent();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box first means a cancelled window leaves an empty code behind.
            this.tbActivationCode.Text = "";
            this.Close();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
