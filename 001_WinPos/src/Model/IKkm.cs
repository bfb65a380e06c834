/*
 * Describes a fiscal cash register driver. Properties carry device identity, fiscal storage and
 * backlog state, organisation data, and the current shift and cashier. Events report check,
 * marking, fiscalisation, command and shift changes to listeners. Methods run printer commands
 * such as opening or closing a shift, X reports, reprints and cash in or out. Disposable, so the
 * device connection is tied to the object's lifetime.
 */
using System;
using DrvFRLib;
using Newtonsoft.Json;
using WinPos.Helpers;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    public interface IKkm : IDisposable
    {
        string DeviceModel { get; set; }
        string DevicePort { get; set; }
        string DeviceFiscNumber { get; set; }
        string DeviceRegNumber { get; set; }
        string SerialNumber { get; set; }
        string DeviceSettings { get; set; }
        string INN { get; set; }
        string Error { get; set; }
        int ErrorCode { get; set; }
        string RegDate { get; set; }
        string EndDate { get; set; }
        int FnMemoryCritical { get; set; }
        int BacklogDocumentsCounter { get; set; }
        string BacklogDocumentFirstDateTime { get; set; }
        PrinterStatus Status { get; set; }
        RelayCommand ReadPropertiesCommad { get; set; }
        bool WaitingForOperator { get; set; }
        KkmSessionStatus SessionStatus { get; set; }
        /// <summary>
        /// Read-only, so an implementation fixes its register brand and cannot change it after
        /// creation.
        /// </summary>
        KkmTypeEnum Type { get; }
        Cashier SessionCashier { get; set; }
        bool UseElectronicSessionDocuments { get; set; }
        bool RaiseErrorOnInvalidMarking { get; set; }
        int[] ConnectionErrors { get; }
        bool ShiftIsOpenFrom1C { get; set; }
        string FfdVersion { get; }
        string OrganizationName { get; set; }
        string OrganizationAddress { get; set; }
        string Firmware { get; }

        /// <summary>
        /// Subscribers must attach to these events before calling Process or the shift methods if
        /// they are to receive the results those calls raise.
        /// </summary>
        event EventHandler CheckRequest;
        event EventHandler<ServerCheckResponceEventArgs> CheckResponce;
        event EventHandler<CheckMarkEventArgs> CheckMark;
        event EventHandler<FiscalEvent> FiscalaseCheck;
        event EventHandler<RpcEventResultArgs> CommandResponce;
        event EventHandler<SessionStatusEventArgs> SessionStatusChanged;
        event EventHandler<StopEvent> StopQueue;
        event EventHandler<DeviceSettingsChangedEventArgs> DeviceSettingsChanged;
        event EventHandler<Cashier> SessionCashierChanged;
        event EventHandler<bool> ShiftIsOpenFrom1CChanged;

        /// <summary>
        /// Public handlers, so another component's events can be wired straight into the register.
        /// </summary>
        void OnCheckGet(object sender, PrinterChechResponceEventArgs args);
        void OnGetMode(object sender, ModeArgs args);
        void OnCommandGet(object sender, PrinterCommandEventArgs args);
        void GetPrinterInfo();
        void IsReady();
        void Process();
        void OpenSessionKKM();
        void CloseSessionKKM();
        void PrintXReport();
        void ReprintCheckByNumber(int documentNumber);
        void CashInOut(decimal summ);
        /// <summary>
        /// Redeclares IDisposable.Dispose. A single public Dispose satisfies both, but an explicit
        /// implementation must implement IKkm.Dispose and IDisposable.Dispose separately.
        /// </summary>
        void Dispose();
        int? Department { get; set; }
        void ReleaseDevice();

        /// <summary>
        /// Shift-closing policy: CountCheckToCloseShift holds a receipt count and
        /// IsCountCheckToCloseShift turns that count on.
        /// </summary>
        int CountCheckToCloseShift { get; set; }
        bool IsCountCheckToCloseShift { get; set; }
        bool SplitPositionWhenAmountIsDifferent { get; set; }
    }
}
