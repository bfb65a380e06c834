/*
 * Holds the number of the fiscal document to print. It starts from the number passed to the
 * constructor, lets the user change it through the binding, and raises
 * PrintFiscalDocumentCommandEvent for the listener to read FiscalDocumentNumber and print.
 */
using System;
using WinPos.Helpers;

namespace WinPos.ViewModels
{
    public class InputFiscalDocunemtNumberViewModel : ViewModelBase
    {
        private int fiscalDocumentNumber; //Номер фискального документа, который вводит пользователь
 
        public int FiscalDocumentNumber
        {
            get { return fiscalDocumentNumber; }
            set
            {
                fiscalDocumentNumber = value;
                RaisePropertyChanged("FiscalDocumentNumber");
            }
        }

        public RelayCommand PrintFiscalDocumentCommand { get; set; }

        public event EventHandler PrintFiscalDocumentCommandEvent;

        public InputFiscalDocunemtNumberViewModel(int documentNumber)
        {
            // The property is set rather than the field, so the change notification is raised.
            FiscalDocumentNumber = documentNumber;
            PrintFiscalDocumentCommand = new RelayCommand(PrintFiscalDocumentByNumber);
        }

        private void PrintFiscalDocumentByNumber(object obj)
        {
            // The number is not checked; any int, including zero or a negative one, is passed on.
            PrintFiscalDocumentCommandEvent?.Invoke(this, new EventArgs());
        }
    }
}
