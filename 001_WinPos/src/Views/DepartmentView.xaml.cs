using System;
using System.Windows;

namespace WinPos.Views
{
    /// <summary>
    /// Логика взаимодействия для DepartmentView.xaml
    /// </summary>
    public partial class DepartmentView : Window
    {
        public DepartmentView()
        {
            InitializeComponent();
        }

        public void OnClosingEvent(object sender, EventArgs args)
        {
            // Opened via ShowDialog: the result tells the owner to store the chosen department.
            DialogResult = true;
            Close();
        }
    }
}
