using System.Windows;

namespace WinPos.Views
{
    /// <summary>
    /// Логика взаимодействия для SheduleSettingsView.xaml
    /// </summary>
    public partial class SheduleSettingsView : Window
    {
        public SheduleSettingsView()
        {
            // Until InitializeComponent runs, the useSheduleCheckBox and timePicker fields are
            // null.
            InitializeComponent();
        }
    }
}
