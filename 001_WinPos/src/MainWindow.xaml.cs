/*
 * Shows the registers in a grid bound to the queue collection App passes in, so added and removed
 * queues appear without further code, and ShowError fills the error line. The custom title bar
 * handles dragging and the system menu. Adding a register opens a modal dialog whose view model
 * receives the PosIds and fiscal numbers already in use. On save the new queue is stored, added to
 * App.Queues and started, in that order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WinPos.Model;
using WinPos.StyleableWindow;
using WinPos.ViewModels;
using WinPos.Views;

namespace WinPos
{
    /// <summary>
    /// The registers (one row per queue, Queue is the row's view model), their commands, adding a
    /// register and the errors raised for the operator.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(ObservableCollection<Queue> queues)
        {
            InitializeComponent();
            queuesGrid.ItemsSource = queues;
        }

        public void ShowError(string text)
        {
            errorText.Text = text;
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnTitleBarMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SystemMenuManager.ShowMenu(this, PointToScreen(e.GetPosition(this)));
        }

        private void OnAddPrinter(object sender, RoutedEventArgs e)
        {
            var vm = new AddPrinterViewModel
            {
                ExistringPosIds = App.Queues.Select(q => q.PosId).ToList(),
                ExistringDeviceFiscNumbers = App.Queues.Select(q => q.Printer.DeviceFiscNumber).ToList()
            };
            var view = new AddPrinterView { DataContext = vm, Owner = this };
            // The queue is saved before it is started, and StartQueue then wires its events and
            // starts its loop. The dialog closes only after all three steps succeed.
            vm.SavePrinterEvent += (s, a) =>
            {
                var queue = new Queue(vm.PosId, vm.SecretKey, vm.KassName, vm.HardwareId) { Printer = vm.Device };
                App.DataBase.SaveQueue(queue);
                App.Queues.Add(queue);
                App.StartQueue(queue);
                view.Close();
            };
            // Cancel only closes the dialog; nothing is stored.
            vm.CloseAddPrinterViewEvent += (s, a) => view.Close();
            view.ShowDialog();
        }
    }
}
