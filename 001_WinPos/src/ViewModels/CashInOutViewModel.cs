/*
 * Collects a cash-in or cash-out amount and raises CashInOutViewClosingEvent when the amount is
 * non-zero. The listener reads Summ, whose sign gives the direction: positive for cash in,
 * negative for cash out.
 */
using System;
using System.Windows;
using WinPos.Helpers;

namespace WinPos.ViewModels
{
    public class CashInOutViewModel : ViewModelBase
    {
        public event EventHandler CashInOutViewClosingEvent;


        private decimal summ;
        public decimal Summ
        {
            get
            {
                return summ;
            }
            set
            {
                summ = value;
                RaisePropertyChanged("Summ");
            }
        }


        public RelayCommand CashInCommand { get; set; }
        public RelayCommand CashOutCommand { get; set; }

        public CashInOutViewModel()
        {
            Summ = 0M;
            CashInCommand = new RelayCommand(CashInSummEntered);
            CashOutCommand = new RelayCommand(CashOutSummEntered);
        }

        private void CashInSummEntered(object obj)
        {
            if (IsValidSumm())
            {
                CashInOutViewClosingEvent?.Invoke(this, new EventArgs());
            }
        }

        private void CashOutSummEntered(object obj)
        {
            if (IsValidSumm())
            {
                // The sign is flipped before the event is raised: an entered 150 is read as -150.
                // A negative amount entered here becomes positive.
                Summ *= -1M;
                CashInOutViewClosingEvent?.Invoke(this, new EventArgs());
            }
        }

        private bool IsValidSumm()
        {
            // Any non-zero amount passes, including a negative one; only zero shows the error and
            // keeps the dialog open.
            if (summ != 0.0M)
            {
                return true;
            }
            MessageBox.Show("Cумма внесения должна быть отличной от 0", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }
}
