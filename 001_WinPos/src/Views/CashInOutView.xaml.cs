using System;
using System.Windows;

namespace WinPos.Views
{
    /// <summary>
    /// Логика взаимодействия для CashInOutView.xaml
    /// </summary>
    public partial class CashInOutView : Window
    {
        public CashInOutView()
        {
            InitializeComponent();
        }

        public void OnClosingEvent(object sender, EventArgs args)
        {
            // Opened via ShowDialog: the result tells the owner the amount was entered.
            DialogResult = true;
            Close();
        }
    }
}
