/*
 * Code-behind that only loads the window's XAML content.
 */
using System.Windows;

namespace DalneNex.Connect.Common.Views
{
    public partial class SystemSelectionDialog : Window
    {      
        public SystemSelectionDialog()
        {
            InitializeComponent();
        }
    }
}
