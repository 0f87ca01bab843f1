/*
 * Defines a WPF user control whose content is built from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace AlroVik.Windows
{
    public partial class BBThemeComboxBoxItemContent : UserControl
    {
        public BBThemeComboxBoxItemContent()
        {
            // Loads the XAML-declared elements, which stay unset until this call runs.
            InitializeComponent();
        }
    }
}
