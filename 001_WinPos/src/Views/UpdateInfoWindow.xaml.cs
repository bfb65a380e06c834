using System.Windows;

namespace WinPos.Views
{
    /// <summary>
    /// Логика взаимодействия для UpdateInfoWindow.xaml
    /// </summary>
    public partial class UpdateInfoWindow : Window
    {
        public UpdateInfoWindow()
        {
            // InitializeComponent creates Viewer; set its Markdown only after this call.
            InitializeComponent();
        }
    }
}
