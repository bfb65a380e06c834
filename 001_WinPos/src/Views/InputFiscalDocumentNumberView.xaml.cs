/*
 * WPF window that closes with a positive dialog result when OnEvent handles any event.
 */
using System;
using System.Windows;

namespace WinPos.Views
{
    /// <summary>
    /// Логика взаимодействия для InputFiscalDocumentNumberView.xaml
    /// </summary>
    public partial class InputFiscalDocumentNumberView : Window
    {
        public InputFiscalDocumentNumberView()
        {
            InitializeComponent();
        }

        public void OnEvent(object sender, EventArgs args)
        {
            // ShowDialog returns true to the caller; setting this requires the window was opened
            // with ShowDialog.
            DialogResult = true;
            Close();
        }
    }
}
