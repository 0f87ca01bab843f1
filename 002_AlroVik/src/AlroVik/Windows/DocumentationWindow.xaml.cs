/*
 * Shows a WPF window whose web browser control navigates to the path or address passed in; Cancel
 * closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlroVik.Windows
{
    public partial class DocumentationWindow : Window
    {
        public DocumentationWindow(string pdfName)
        {
            InitializeComponent();
            webBrowser.Navigate(pdfName);
        }

        private void Cancel()
        {
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
    }
}
