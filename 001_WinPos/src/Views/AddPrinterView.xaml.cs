/*
 * Code-behind for a WPF window that only loads its XAML layout.
 */
using System.Windows;

namespace WinPos.Views
{
    public partial class AddPrinterView : Window
    {
        public AddPrinterView()
        {
            InitializeComponent();
        }
    }
}
