/*
 * Runs one point-of-sale queue tied to a fiscal printer: it fetches check tasks from the server,
 * stores them in the local database, hands them out one at a time through events, and reports
 * printer status and check results back. A consumer calls OnCheckRequest, which blocks in GetTask.
 * Each pass of that loop first runs pending manual actions (reprint, cash in/out), then RPC
 * interrupt commands, and when the poll gate opens it calls ServerInterrogation, then reads the
 * next stored task. Printer results come back through OnPrinterResponce into the responces list,
 * and each request sends the first of them. Flags shared across threads are set by RPC, websocket,
 * UI dialogs and error handling, and read by GetTask. A Quartz job can also close the session
 * daily.
 */
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.IO;
using System.Net;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Threading;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using WinPos.DAL;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;
using WinPos.Model.Entities;
using WinPos.Tasks;
using WinPos.ViewModels;
using WinPos.Views;

namespace WinPos.Model
{
    /// <summary>
    /// Each instance subscribes to the shared RPC server and schedules its own close-session job,
    /// keyed by posId in the job and trigger names.
    /// </summary>
    public class Queue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #region Const

        /// <summary>
        /// These values only go to CustomTimer constructors. RetryTimerDelay feeds retryTimer and
        /// PingSocketTimerDelay the websocket ping. On Windows 7, ServerRequestTime replaces
        /// TaskTimerDelay for the poll timer, because no websocket is used there.
        /// </summary>
        const int RetryTimerDelay = 50;
        const int TaskTimerDelay = 120;
        const int PingSocketTimerDelay = 25;
        const int ServerRequestTime = 5;

        #endregion

        #region Events

        /// <summary>
        /// AddCheck and AddCommand come from OnCheckRequest. StopQueue comes from stop requests,
        /// from the stopError path in GetTask, and from printer connection errors. ReSendRequests
        /// comes from the retry timer, and SettingsApplied reports each outcome of
        /// OnSheduleChanged.
        /// </summary>
        public event EventHandler<PrinterChechResponceEventArgs> AddCheck;
        public event EventHandler RemoveQueue;
        public event EventHandler<StopEvent> StopQueue;
        public event EventHandler ReSendRequests;
        public event EventHandler<ErrorArgs> ErrorEvent;
        public event EventHandler ErrorNoEvent;
        public event EventHandler<ModeArgs> SetModeEvent;
        public event EventHandler<PrinterCommandEventArgs> AddCommand;
        public event EventHandler<SettingsAppliedArgs> SettingsApplied;

        #endregion

        #region Fields
        string posId;

        /// <summary>
        /// Results waiting to be reported. OnPrinterResponce and the zero-quantity path in GetTask
        /// add to it, and each ServerInterrogation removes at most the first entry.
        /// </summary>
        List<CheckResponce> responces = new List<CheckResponce>();
        string userdefinedName;
        IKkm printer;
        bool haveError;
        string error;
        /// <summary>
        /// Set by ProcessWebExeption on 403 or 404. While it is true, an expired task timer no
        /// longer opens the poll gate, and GetTask starts retryTimer. RetryTimer_TimerExpired
        /// clears it.
        /// </summary>
        bool stopError;

        bool useShedule;
        DateTime closeTime;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        IJobDetail schedulledJob;
        ITrigger schedullerTrigger;

        DataBase db;

        CustomTimer taskTimer;
        CustomTimer pingSocketTimer;

        /// <summary>
        /// Set by OnRpcEvent on the RPC server's thread. GetTask checks it before the poll gate,
        /// and OnCheckRequest clears it after handing the command out.
        /// </summary>
        bool haveInterruptCommand;
        string hardwareId;
        long rpcId;

        CustomTimer retryTimer;

        /// <summary>
        /// A non-zero value means a reprint is pending. OnInputDocumentNumber sets it, and GetTask
        /// prints it on its next pass and resets it to zero.
        /// </summary>
        int fiscalDocumentNumber;
        SheduleSettingsView sheduleSettingsView;

        /// <summary>
        /// Set by the cash dialog and spent once by GetTask. The sign picks the operation: -500
        /// gives isCashIn false, the second entry of cashInOutMessageParts, and an amount shown as
        /// 500.
        /// </summary>
        private decimal? cashInOutSumm;
        private WebSocketsListener webSocketClient;
        /// <summary>
        /// Set by the websocket message handler. It forces a server request on the next pass of
        /// GetTask, even while the task timer is still running.
        /// </summary>
        bool haveWsMessage;

        public RelayCommand RemoveCommand { get; set; }
        public RelayCommand ChangePrinterSessionSheduleCommand { get; set; }
        public RelayCommand InputDocumentNumberCommand { get; set; }
        public RelayCommand OpenSessionCommand { get; set; }
        public RelayCommand CloseSessionCommand { get; set; }
        public RelayCommand XReportCommand { get; set; }
        public RelayCommand CashInOutCommand { get; set; }
        public RelayCommand SetDepartmentCommand { get; set; }
        #endregion

        #region Properties

        public string PosId
        {
            get => posId;
            set
            {
                // A null assignment is ignored, so the previous value and no change notification
                // remain.
                if (value != null)
                {
                    posId = value;
                RaisePropertyChanged("PosId");
                }
            }
        }

        public string SecretKey { get; set; }
        public string UserdefinedName
        {
            get => userdefinedName;
            set
            {
                if (value != null)
                {
                    userdefinedName = value;
                    RaisePropertyChanged("UserdefinedName");
                }
            }
        }

        /// <summary>
        /// Setting a printer that reports no error starts the websocket connection in the
        /// background (not on Windows 7). A null printer only clears the field.
        /// </summary>
        public IKkm Printer
        {
            get => printer; set
            {
                printer = value;
                if (printer != null)
                    if (printer.ErrorCode == 0 && string.IsNullOrWhiteSpace(printer.Error))
                        Task.Run(()=> StartAsync());

            }
        }

        public bool HaveError
        {
            get => haveError;
            set
            {
                // ErrorNoEvent fires on every assignment of false, not only on a change.
                // ServerInterrogation sets false at the start of each request, so listeners hear
                // it once per request.
                haveError = value;
                RaisePropertyChanged("HaveError");
                if (!haveError)
                    ErrorNoEvent?.Invoke(this, new EventArgs());
            }
        }

        public string Error
        {
            get => error;
            set
            {
                // Null is ignored. An empty string clears the message without ErrorEvent, and any
                // non-empty value raises ErrorEvent again, even if it is the same text.
                if (value != null)
                {
                    error = value;
                    RaisePropertyChanged("Error");
                    if (!string.IsNullOrEmpty(error))
                        ErrorEvent?.Invoke(this, new ErrorArgs { Description = error });
                }
            }
        }

        public bool UseShedule
        {
            get => useShedule;
            set
            {
                useShedule = value;
                RaisePropertyChanged("UseShedule");
            }
        }

        public DateTime CloseTime
        {
            get => closeTime;
            set
            {
                closeTime = value;
                RaisePropertyChanged("CloseTime");
            }
        }

        public void OnRemove(object obj) => RemoveQueue?.Invoke(this, null);

        public void OnPrinterSessionSheduleChanged(object obj)
        {

            // The dialog gets a close time only when the schedule is on; otherwise it starts with
            // none.
            var vm = new SheduleSettingsViewModel(UseShedule, UseShedule ? new DateTime?(CloseTime) : null);
            vm.ApplySheduleCommandEvent += OnSheduleChanged;
            vm.CloseSessionCommandEvent += OnCloseSessionNow;
            SettingsApplied += vm.OnSettingsAppliedEvent;

            Printer.SessionStatusChanged += vm.OnSessionStateChanged;
            vm.SessionStatus = Printer.SessionStatus;
            sheduleSettingsView = new SheduleSettingsView
            {
                DataContext = vm
            };
            // ShowDialog blocks until the window closes, so the subscriptions above stay live for
            // exactly the dialog's lifetime.
            sheduleSettingsView.ShowDialog();
            // The dialog is closed: its view model leaves the printer's and the queue's events.
            SettingsApplied -= vm.OnSettingsAppliedEvent;
            Printer.SessionStatusChanged -= vm.OnSessionStateChanged;
        }

        /// <summary>
        /// Both session actions run on the thread pool and return at once, so a click does not wait
        /// for the printer.
        /// </summary>
        private void OnOpenSessionNow(object sender, EventArgs e)
        {
            Task.Run(() => Printer.OpenSessionKKM());
        }

        private void OnCloseSessionNow(object sender, EventArgs e)
        {
            Task.Run(() => Printer.CloseSessionKKM());
        }

        private async void OnXReportCommand(object obj)
        {
            try
            {
                // Awaiting the task lets a KKMException from the printer surface here, where it
                // becomes a message box.
                await Task.Run(() => Printer.PrintXReport());
            }
            catch (KKMException ex)
            {
                MessageBox.Show(ex.ErrorDecription, "X-отчет", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void OnInputDocumentNumber(object obj)
        {
            // Reset before the dialog opens, so a cancelled dialog leaves zero and GetTask prints
            // nothing. An accepted dialog stores the number for GetTask to reprint.
            fiscalDocumentNumber = 0;
            var vm = new InputFiscalDocunemtNumberViewModel(fiscalDocumentNumber);
            var view = new InputFiscalDocumentNumberView { DataContext = vm };
            vm.PrintFiscalDocumentCommandEvent += view.OnEvent;
            if (view.ShowDialog() == true)
            {
                fiscalDocumentNumber = vm.FiscalDocumentNumber;
            }
        }

        private void OnSheduleChanged(object sender, SheduleSettingsEventArgs args)
        {
            try
            {
                // Scheduler work happens only when the schedule is switched on or off, or when it
                // is on and the time changed. Example: the schedule is on at 22:00 and the dialog
                // sends 23:00, so the trigger is rebuilt to start at 23:00 and repeat daily.
                if (args.UseShedule != UseShedule || (UseShedule && args.CloseTime.HasValue && args.CloseTime.Value != CloseTime))
                {
                    if (args.UseShedule && args.CloseTime.HasValue)
                    {
                        schedullerTrigger = TriggerBuilder.Create()
                                          .WithIdentity("close-session-" + posId + "-trigger", "group1")
                                          .StartAt(DateTime.SpecifyKind(args.CloseTime.Value, DateTimeKind.Local))
                                          .WithSimpleSchedule(x => x
                                              .WithInterval(new TimeSpan(1, 0, 0, 0))
                                              .RepeatForever())
                                          .Build();
                        // If the job is not yet scheduled, because the schedule was off, it is
                        // added with the new trigger. Otherwise the trigger with the same identity
                        // is replaced through RescheduleJob.
                        if (!App.Scheduler.CheckExists(schedulledJob.Key).GetAwaiter().GetResult())
                            App.Scheduler.ScheduleJob(schedulledJob, schedullerTrigger).GetAwaiter().GetResult();
                        else
                            App.Scheduler.RescheduleJob(schedullerTrigger.Key, schedullerTrigger).GetAwaiter().GetResult();
                        // Writes the backing field, so no CloseTime change notification is raised
                        // on this path.
                        closeTime = args.CloseTime.Value;
                    }
                    else
                        App.Scheduler.DeleteJob(schedulledJob.Key).GetAwaiter().GetResult();

                    // Disabling deletes the job. Both paths then save the flag and the dialog's
                    // time.
                    UseShedule = args.UseShedule;
                    db.UpdateQueue(posId, args.UseShedule, args.CloseTime);
                }
                else
                {
                    // This branch can only change anything while the schedule is off. When it is
                    // on, a different time would have matched the first condition. The new time is
                    // therefore only stored, and the scheduler is not touched.
                    if (args.CloseTime.HasValue)
                        if (args.CloseTime.Value != CloseTime)
                        {
                            closeTime = args.CloseTime.Value;
                            db.UpdateQueue(posId, UseShedule, args.CloseTime);
                        }
                }
                // Success is reported even when nothing changed, so the dialog always gets an
                // answer.
                SettingsApplied?.Invoke(this, new SettingsAppliedArgs() { Success = true });
            }
            catch (Exception ex)
            {
                LoggerHelper("Ошибка при применение настроек расписания. " + ex.Message, true);
                SettingsApplied?.Invoke(this, new SettingsAppliedArgs() { Success = false });
            }
        }

        public void OnPrinterResponce(object sender, ServerCheckResponceEventArgs args)
        {
            // The result is kept in the database and also queued in memory. Only the in-memory
            // list is sent by GetPrintersResponce.
            db.AddResponseData(args.Data);
            responces.Add(args.Data);
        }

        public void OnRpcEvent(object sender, RpcCommandEvent args)
        {
            // Every queue handles the same RPC server event, so commands for other POS ids are
            // skipped.
            if (args.TargetPos != PosId) return;
            try
            {
                rpcId = args.Command.Id;
                db.InsertCommand(args.Command.Id, JsonConvert.SerializeObject(args.Command), PosId);
                haveInterruptCommand = true;
                // Stopping the timer makes GetTask pick up the command on its next pass. Any
                // storage failure is rethrown as a JSON-RPC server error, code -32000, for the
                // caller.
                taskTimer.Stop();
            }
            catch (Exception ex)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32000, ex.Message, null);
            }
        }

        /// <summary>
        /// Blocks until GetTask has a command, with type 1, or a validated check, with type 0.
        /// </summary>
        public void OnCheckRequest(object sender, EventArgs args)
        {
            var type = 0;
            var task = GetTask(ref type);
            if (type == 1)
            {
                haveInterruptCommand = false;
                rpcId = 0;
                AddCommand?.Invoke(this, new PrinterCommandEventArgs { Command = ((Command)task) });
            }
            else
                AddCheck?.Invoke(this, new PrinterChechResponceEventArgs { Check = ((Check)task) });
        }

        public void OnCheckMark(object sender, CheckMarkEventArgs args)
        {
            switch (args.Mark)
            {
                // Delete removes the stored task. Error sets Error, which raises ErrorEvent, and
                // keeps the row marked as failed.
                case Mark.Delete:
                    db.DeleteCheck(args.Id);
                    break;
                case Mark.Error:
                    Error = $"{posId} Ошибка ККМ: - {args.ErrorDescription}({args.ErrorCode})";
                    db.Update(Mark.Error, args.Id);
                    break;
            }
        }

        public void OnPrinterStopRequest(object sender, StopEvent args)
        {
            // Before stopping, one request with only the printer's identity fields carries the
            // first queued result to the server.
            if (responces.Count > 0)
                ServerInterrogation(null, true);
            StopQueue?.Invoke(this, args);
        }

        public void OnSessionCashierChanged(object sender, Cashier cashier)
        {
            // A null cashier clears the saved one and logs nothing.
            if (cashier == null)
            {
                db.ResetCashier(PosId);
                return;
            }
            db.SaveCashier(PosId, cashier);
            LoggerHelper("Сохранение информации о кассире");
            LoggerHelper("\tКассир: " + cashier.Name);
            LoggerHelper("\tИНН кассира: " + cashier.Inn);
        }

        public void OnShiftIsOpenFrom1CChanged(object sender, bool shiftIsOpenFrom1C)
        {
            db.SetShiftIsOpenFrom1C(PosId, shiftIsOpenFrom1C);
        }

        /// <summary>
        /// Keyed by whether the amount is positive; each list holds the operation word and the verb
        /// form used in GetTask's message.
        /// </summary>
        Dictionary<bool, List<string>> cashInOutMessageParts = new Dictionary<bool, List<string>>() {
            {true, new List<string>(){ "Внесение", "выполнено" } },
            {false, new List<string>(){ "Выемка", "выполнена" } }
        };
        #endregion

        #region Constructor

        /// <summary>
        /// Steps run in order: properties, the Quartz job carrying this queue in its data map, the
        /// optional trigger, a check of the schedule arguments, scheduling, UI commands, the RPC
        /// subscription, and the timers. Asking for a schedule without a close time throws before
        /// anything is scheduled.
        /// </summary>
        public Queue(string posId, string secretKey, string userdefinedName, string hardwareId, bool useShedule = false, DateTime? closeTime = null)
        {

            PosId = posId;
            SecretKey = secretKey;
            UserdefinedName = userdefinedName;
            UseShedule = useShedule;
            IDictionary<string, object> data = new Dictionary<string, object>();
            data.Add("queue", this);
            schedulledJob = JobBuilder.Create<CloseSessionTask>()
                                 .WithIdentity("close-session-" + posId + "-job", "group1")
                                 .UsingJobData(new JobDataMap(data))
                                 .Build();
            // The trigger first fires at closeTime, taken as local time, and then every 24 hours.
            // Example: 23:30 fires at 23:30 and again each day at 23:30.
            if (closeTime.HasValue)
            {
                schedullerTrigger = TriggerBuilder.Create()
                                  .WithIdentity("close-session-" + posId + "-trigger", "group1")
                                  .StartAt(DateTime.SpecifyKind(closeTime.Value, DateTimeKind.Local))
                                  .WithSimpleSchedule(x => x
                                      .WithInterval(new TimeSpan(1, 0, 0, 0))
                                      .RepeatForever())
                                  .Build();
            }
            if (UseShedule && !closeTime.HasValue)
            {
                throw new Exception("Не указано время автоматического закрытия смены.");
            }

            if (UseShedule && closeTime.HasValue)
            {
                CloseTime = closeTime.Value;
                App.Scheduler.ScheduleJob(schedulledJob, schedullerTrigger).GetAwaiter().GetResult();
            }
            RemoveCommand = new RelayCommand(OnRemove);
            ChangePrinterSessionSheduleCommand = new RelayCommand(OnPrinterSessionSheduleChanged);
            OpenSessionCommand = new RelayCommand(OnOpenSessionCommand);
            CloseSessionCommand = new RelayCommand(OnCloseSessionCommand);
            XReportCommand = new RelayCommand(OnXReportCommand);
            InputDocumentNumberCommand = new RelayCommand(OnInputDocumentNumber);
            CashInOutCommand = new RelayCommand(OnCashInOutCommand);
            SetDepartmentCommand = new RelayCommand(OnSetDepartmentCommand);
            App.RpcServer.RpcCommand += OnRpcEvent;

            this.hardwareId = hardwareId;
            
            db = App.DataBase;

            retryTimer = new CustomTimer(RetryTimerDelay);
            retryTimer.TimerExpired += RetryTimer_TimerExpired;

            // Windows 7 gets only a poll timer. Other systems also get the websocket client and
            // its ping timer, and the websocket supplies early wake-ups through haveWsMessage.
            if (App.IsWindows7OS)
                taskTimer = new CustomTimer(ServerRequestTime);
            else
            {
                taskTimer = new CustomTimer(TaskTimerDelay);

                
                pingSocketTimer = new CustomTimer(PingSocketTimerDelay);
                pingSocketTimer.TimerExpired += PingSocketTimer_TimerExpired;
                webSocketClient = new WebSocketsListener();
                // The handler only raises a flag; the server request itself happens in GetTask's
                // loop.
                webSocketClient.OnMessageReceived += () => haveWsMessage = true;
            }
        }

        private void PingSocketTimer_TimerExpired(object sender, EventArgs e)
        {
            // Runs the ping on the thread pool and does not wait for it.
            Task.Run(() => webSocketClient.SendAsync("{\"action\": \"ping\"}"));
        }

        /// <summary>
        /// Retries until connected. A 403, a request without an HTTP reply or a non-web error waits
        /// one minute before the next attempt. Other web errors retry at once after
        /// ProcessWebExeption, which also restarts the task timer.
        /// </summary>
        public async Task InitializeWebSocketAsync()
        {
            while (true)
            {
                string url = null;
                try
                {
                    // The URL is fetched again on each attempt.
                    url = ServerRequest.GetWebSocketUrl(PosId, SecretKey);

                    await webSocketClient.ConnectAsync(url);
                    // Pinging starts only after a successful connect.
                    pingSocketTimer.Start();
                    break;
                }
                catch (WebException ex)
                {
                    ProcessWebExeption(ex);

                    var httpStatus = ServerRequest.GetExceptionHttpStatus(ex);
                    if (httpStatus == 403 || httpStatus == 600)
                    {
                        await Task.Delay(TimeSpan.FromMinutes(1));
                    }
                }
                catch (Exception ex)
                {
                    // Any non-web failure reports the error, starts the task timer through
                    // GeneralExceptionHandler, and waits a minute.
                    Error = ex.Message;
                    LoggerHelper($"GeneralException:{Error} ", true);
                    GeneralExceptionHandler(ex);
                    await Task.Delay(TimeSpan.FromMinutes(1));
                }
            }
        }
        public async Task StartAsync()
        {
            // No websocket is used on Windows 7, so start and stop do nothing there.
            if (App.IsWindows7OS)
                return;

            await InitializeWebSocketAsync();
        }

        public async Task StopAsync()
        {
            if (App.IsWindows7OS)
                return;
            if (pingSocketTimer != null)
                pingSocketTimer.Stop();
            if (webSocketClient != null)
                await webSocketClient.DisconnectAsync();
        }

        private void OnCashInOutCommand(object obj)
        {
            var vm = new CashInOutViewModel();
            var view = new CashInOutView { DataContext = vm };
            vm.CashInOutViewClosingEvent += view.OnClosingEvent;
            if(view.ShowDialog() == true)
            {
                // Only an accepted dialog stores the amount. GetTask performs it on its own thread
                // during the next pass.
                cashInOutSumm = vm.Summ;
            }
        }

        private void OnSetDepartmentCommand(object obj)
        {
            var vm = new DepartmentViewModel();
            vm.Department = Printer.Department;
            // The checkbox starts ticked when the printer already has a department. On accept, an
            // unticked box clears it to null, and the choice is saved.
            vm.UseDepartments = Printer.Department != null;

            var view = new DepartmentView { DataContext = vm };
            vm.DepartmentViewClosingEvent += view.OnClosingEvent;
            var dialogResult = view.ShowDialog();
            if(dialogResult.HasValue && dialogResult.Value)
            {
                Printer.Department = vm.UseDepartments ? vm.Department : null;
                db.UpdateQueue(posId, Printer.Department);
            }

        }

        private void OnOpenSessionCommand(object obj)
        {
            OnOpenSessionNow(this, null);
        }
        private void OnCloseSessionCommand(object obj)
        {
            // Closing asks for confirmation; opening has none.
            var result = MessageBox.Show("Вы действительно хотите закрыть смену?", "Закрытие смены", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(result == MessageBoxResult.Yes)
                OnCloseSessionNow(this, null);
        }
        #endregion

        #region Handlers
        private void RetryTimer_TimerExpired(object sender, EventArgs e)
        {
            // Clearing stopError lets an expired task timer open the poll gate again.
            stopError = false;
            ReSendRequests?.Invoke(this, null);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// With flagStopRequest only identity fields are filled. Otherwise the printer is queried
        /// with IsReady, and WaitingForOperator sets HaveError. ServerInterrogation reads that flag
        /// next and adds limit=0 to the URL. Example: paper runs out, so the request goes to
        /// /api/pos/v1/tasks?limit=0 with the paper error description.
        /// </summary>
        private string GetPrintersResponce(bool flagStopRequest = false)
        {
            var printerResponce = new PrinterResponce
            {
                FiscalId = Printer.DeviceFiscNumber,
                SerialNumber = Printer.SerialNumber,
                RegDate = Printer.RegDate,
                EndDate = Printer.EndDate,
                FfdVersion = Printer.FfdVersion,
                FirmwareVersion = Printer.Firmware
            };
            if (!flagStopRequest)
            {
                Printer.IsReady();
                if (Printer.WaitingForOperator) HaveError = true;
                printerResponce.FnMemoryCritical = Printer.FnMemoryCritical;
                printerResponce.ErrorDescription = Printer.WaitingForOperator ? "Закончилась бумага или открыта крышка" : string.Empty;
                printerResponce.BacklogDocumentsCounter = Printer.BacklogDocumentsCounter;
                printerResponce.BacklogDocumentFirstDateTime = Printer.BacklogDocumentFirstDateTime;
            }
            // Only the first stored response goes with each request. With three queued results,
            // one is sent and removed by the caller; the others go with the next requests.
            return JsonConvert.SerializeObject(new
            {
                printer = printerResponce,
                check = responces.Count > 0 ? responces.First() : null,
                source = $"{Assembly.GetExecutingAssembly().GetName().Version}win"
            }, Formatting.None);
        }

        /// <summary>
        /// Each pass, in order: reprint, cash in/out, stop handling, RPC command, and then, when
        /// the gate opens, a server request and the next stored task. It sleeps 10 ms between
        /// passes. It leaves only by returning a command with type 1 or by breaking out with a
        /// validated check.
        /// </summary>
        private object GetTask(ref int type)
        {
            Check check = null;
            while (true)
            {
                if (fiscalDocumentNumber != 0)
                {
                    Printer.ReprintCheckByNumber(fiscalDocumentNumber);
                    fiscalDocumentNumber = 0;
                }
                if (cashInOutSumm.HasValue)
                {
                    try
                    {
                        Printer.CashInOut(cashInOutSumm.Value);
                        var isCashIn = cashInOutSumm.Value > 0;
                        // The dictionary entry for the sign supplies both words of the message,
                        // and Math.Abs strips the minus sign from a withdrawal.
                        MessageBox.Show($"{cashInOutMessageParts[isCashIn][0]} на сумму {Math.Abs(cashInOutSumm.Value)} рублей {cashInOutMessageParts[isCashIn][1]}", $"Внесение/выемка", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (KKMException e)
                    {
                        KKMExceptionHandler(e);
                    }
                    // Cleared even when the printer failed, so a failed cash operation is not
                    // retried.
                    cashInOutSumm = null;
                }
                // The IsStarted guard means StopQueue fires once per retry period, not on every 10
                // ms pass.
                if (stopError && !retryTimer.IsStarted)
                {
                    retryTimer.Start();
                    StopQueue?.Invoke(this, new StopEvent(Error, true));
                }

                if (haveInterruptCommand)
                {
                    if (rpcId != 0)
                    {
                        // The command is read back from the database, and its stored row is
                        // removed before it is returned.
                        var command = db.GetCommand(PosId, rpcId);
                        if (command != null)
                        {
                            db.DeleteCheck(command.Id);
                            type = 1;
                            rpcId = 0;
                            return command;
                        }
                    }
                    throw new NotImplementedException("PRC command Id is undefined");
                }

                // The gate opens when the task timer is not running, has expired with no
                // stopError, a websocket message arrived, or results are waiting. Example:
                // stopError is true and the timer has expired, with nothing else pending, so the
                // gate stays closed and the loop only sleeps.
                if (!taskTimer.IsStarted || ((taskTimer.IsExpired && !stopError) || haveWsMessage || (responces.Count > 0)))
                {
                    // The flag is cleared before the request, so a message arriving during the
                    // request triggers another one.
                    if (haveWsMessage)
                    {
                        haveWsMessage = false;
                        ServerInterrogation(null);
                    }
                    else if (responces.Count > 0)
                    {
                        ServerInterrogation(null);
                    }

                    // The next stored task is read each time the gate opens, whether or not a
                    // request was just made.
                    var task = db.GetTask(posId);
                    if (!string.IsNullOrEmpty(task))
                    {
                        check = null;
                        JObject obj = JObject.Parse(task);
                        // The version field picks the model: v1 or v2. A task with a missing or
                        // other version leaves check null.
                        var version = obj.GetValue("version");
                        if (version != null)
                        {
                            try
                            {
                                if (version.Value<string>() == "v1")
                                {
                                    check = new Check(JsonConvert.DeserializeObject<CheckV1>(task));
                                }
                                else if (version.Value<string>() == "v2")
                                {
                                    check = new Check(JsonConvert.DeserializeObject<CheckV2>(task));
                                }
                            }
                            catch (FormatException ex)
                            {
                                Logger.Error(KkmCustomError.InvalidMartkingDataType.ToDescription(), ex);
                                OnCheckMark(this, new CheckMarkEventArgs
                                {
                                    Id = obj.GetValue("id").Value<long>(),
                                    Mark = Mark.Error,
                                    ErrorCode = (int)KkmCustomError.InvalidMartkingDataType,
                                    ErrorDescription = KkmCustomError.InvalidMartkingDataType.ToDescription()
                                });
                            }

                        }

                        // check is null when this task has an unknown version or fails to parse.
                        if (check != null)
                        {
                            try
                            {
                                // A check that passes validation ends the loop. A check that fails
                                // is deleted, reported as a zero-quantity error with the printer's
                                // identity, and sent at once.
                                CheckValidatorHelper.ValidateQuantity(check);
                                break;
                            }
                            catch (KKMException)
                            {
                                OnCheckMark(this, new CheckMarkEventArgs
                                {
                                    Id = check.Id,
                                    Mark = Mark.Delete
                                });
                                var eCode = (int)KkmCustomError.ZeroQuantityError;
                                var eDescription = KkmCustomError.ZeroQuantityError.ToDescription();
                                responces.Add(new CheckResponce
                                {
                                    Id = check.Id,
                                    Inn = printer.INN,
                                    SerialNumber = printer.SerialNumber,
                                    RegNumber = printer.DeviceRegNumber,
                                    DriveId = printer.DeviceFiscNumber,
                                    Organisation = printer.OrganizationName,
                                    OrganisationAddress = printer.OrganizationAddress,
                                    ErrorDescription = $"{eDescription} ({eCode})"
                                });
                                ServerInterrogation(null);
                            }
                        }
                    }

                    // This request follows the task handling, so new checks reach the database for
                    // later passes.
                    ServerInterrogation(null);
                }
                Thread.Sleep(10);
            }
            type = 0;
            // Positions are reformatted only when the printer asks for split positions.
            return printer.SplitPositionWhenAmountIsDifferent ? CheckFormatter.FormatPositions(check) : check;
        }

        /// <summary>
        /// Clears the error state, posts printer status with the first queued result, and then
        /// stores any checks the server returns. The task timer restarts when the server sends
        /// nothing or no checks. Each exception type is routed to its own handler.
        /// </summary>
        private void ServerInterrogation(object o, bool flagStopRequest = false)
        {
            if (Printer == null) return;
            string response = string.Empty;
            try
            {
                HaveError = false;
                Error = string.Empty;
                // Stop requests leave the mode unchanged, so no mode event is raised for them.
                if (!flagStopRequest) 
                    SetModeEvent?.Invoke(this, new ModeArgs { HaveError = false });
                var responcesClient = GetPrintersResponce(flagStopRequest);

                string url = "/api/pos/v1/tasks";
                if(HaveError)
                {
                    url += "?limit=0";
                }

                response = ServerRequest.Request("POST", PosId, SecretKey, url, responcesClient, hardwareId);
                // Only the first response was serialized, so only it is removed; the poll gate sends
                // the rest with the next requests.
                if (responces.Count > 0)
                    responces.RemoveAt(0);
                // An empty reply means there is no work: the timer is restarted and nothing is
                // parsed.
                if (string.IsNullOrEmpty(response))
                {
                    taskTimer.Start();
                    return;
                }
                JObject respObj = new JObject();
                try
                {
                    respObj = JObject.Parse(response);
                }
                catch (JsonReaderException ex)
                {
                    GeneralExceptionHandler(ex);
                    Error = "Получены некорректные данные от сервера";
                    LoggerHelper($"JsonReaderException: {ex.Message} \r\n\t\t\t\tIncorrectData: {response}", true);
                    return;
                }

                var checks = new List<JToken>();
                // An error object from the server sets Error and the mode. checks stays empty, so
                // the timer restarts below.
                if (respObj.ContainsKey("error"))
                {
                    string error_title = respObj["error"]["title"].ToString();
                    string error_description = respObj["error"]["description"].ToString();
                    string error_code = respObj["error"]["error_code"].ToString();

                    Error = $"{error_title}. Код ошибки: {error_code} Описание: {error_description}";
                    SetModeEvent?.Invoke(this, new ModeArgs { HaveError = true, Description = error_description });
                    LoggerHelper(Error, true);
                }
                else
                    checks = respObj["checks"].Children().ToList();
                try
                {
                    if (checks.Count > 0)
                    {
                        // Each check is stored as raw JSON under its own id for GetTask to read
                        // later.
                        foreach (JObject item in checks)
                        {
                            db.InsertCheck(item.ToString(), item.GetValue("id").Value<long>(), posId);
                        }
                    }
                    else
                    {
                            taskTimer.Start();
                    }
                }
                catch (SQLiteException ex)
                {
                    GeneralExceptionHandler(ex);
                    Error = $"Ошибка БД: {ex.ErrorCode}";
                    // Logs the database error code and the second line of the exception message.
                    LoggerHelper($"SQLiteException:{Error}\r\n\t\t\t\t{ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)[1]}", true);
                }
            }
            catch (WebException ex)
            {
                ProcessWebExeption(ex);
            }
            catch (AggregateException ex)
            {
                GeneralExceptionHandler(ex);
                if (ex.InnerException != null)
                    Error = ex.InnerException.Message;
                LoggerHelper($"AggregateException:{Error} ", true);
            }
            catch (KKMException ex)
            {
                KKMExceptionHandler(ex);
            }
            catch (Exception ex)
            {
                GeneralExceptionHandler(ex);
                Error = ex.Message;
                LoggerHelper($"GeneralException:{Error} ", true);
            }
        }

        /// <summary>
        /// Turns the HTTP status into a user-facing Error. 403 and 404 also set stopError. Every
        /// path restarts the task timer and raises an error mode. The response body is then read
        /// again to build a log entry.
        /// </summary>
        private void ProcessWebExeption(WebException webException)
        {
            HaveError = true;
            string responceString = string.Empty;
            int httpCode = 0;
            JObject errorJson = null;
            try
            {
                httpCode = ServerRequest.GetExceptionHttpStatus(webException);
            }
            catch (Exception)
            {
                // A status that cannot be read is treated as 600 and shown with the exception's
                // own message.
                httpCode = 600;
            }

            if (httpCode == 403)
            {
                Error = "Невозможно забрать задачу. Доступ к очереди запрещен";
                stopError = true;
            }
            else if (httpCode == 404)
            {
                Error = "Невозможно забрать задачу. Очередь не найдена";
                stopError = true;
            }
            else if (httpCode >= 400 && httpCode < 500)
            {
                // A 4xx body that is not JSON shows the parse message. JSON with a title and a
                // description shows "title (code)" and the description: a 422 gives "title (422)"
                // on one line and the description on the next. With no body, Error keeps its
                // earlier value.
                if (webException.Response != null)
                {
                    responceString = ServerRequest.GetResponseString(webException.Response);
                    Logger.Info(responceString);
                    if (!string.IsNullOrEmpty(responceString))
                    {
                        ParseJson(responceString, out errorJson, out string parseError);
                        if (!string.IsNullOrEmpty(parseError))
                        {
                            LoggerHelper($"Ошибка при парсинге ошибки: {parseError}", true);
                            Error = parseError;
                        }
                        else if (errorJson != null)
                        {
                            if (errorJson["title"] != null && errorJson["description"] != null)
                                Error = $"{errorJson["title"]} ({httpCode})\r\n{errorJson["description"]}";
                            else
                                Error = webException.Message;
                        }
                    }
                }
            }
            else if (httpCode == 500)
            {
                Error = "Ошибка на сервере. Идут работы по восстановлению работоспособности";
            }
            else if (httpCode == 502 || httpCode == 504)
            {
                Error = "Сервер перезагружается. Подождите...";
            }
            else if (httpCode == 600)
            {
                Error = webException.Message;
            }
            else
            {
                Error = $"Ошибка сервера: {httpCode}";
            }
            taskTimer.Start();
            SetModeEvent?.Invoke(this, new ModeArgs { HaveError = true, Description = webException.Message });
            errorJson = null;
            responceString = string.Empty;
            if (webException.Response != null)
            {
                responceString = ServerRequest.GetResponseString(webException.Response);
            }

            if (!string.IsNullOrEmpty(responceString))
            {
                try
                {
                    errorJson = JObject.Parse(responceString);
                }
                catch (JsonReaderException)
                {
                    LoggerHelper("Ошибка парсинга JSON", true);
                }
            }

            // The log fields are filled from the JSON body when it parsed, and otherwise from the
            // web exception status.
            dynamic exData = new ExpandoObject();

            if (errorJson != null)
            {
                exData.ErrorType = errorJson["title"] != null ? errorJson["title"].ToString() : "No title";
                exData.ErrorDescription = $"ErrorDescription: {(errorJson["description"] != null ? errorJson["description"].ToString() : "No description")}\r\n\t\t\t\t";
            }
            else
            {
                exData.ErrorType = webException.Status.ToString();
                exData.ErrorDescription = null;
            }

            string logMessage = $@"WebExseption:\r\n\t\t\t\t 
                    ErrorType: {exData.ErrorType}\r\n\t\t\t\t 
                    ErrorCode: {httpCode}\r\n\t\t\t\t
                    {exData.ErrorDescription}
                    TargetUri: {(webException.Response != null && webException.Response.ResponseUri != null? webException.Response.ResponseUri.ToString() : "ResponseUri is undefined")}\r\n\t\t\t\t 
                    TargetPOS: {PosId}\r\n\t\t\t\t 
                    Message: {webException.Message}";
            LoggerHelper(logMessage, true);
        }

        /// <summary>
        /// Does not set Error; each caller sets its own message.
        /// </summary>
        private void GeneralExceptionHandler(Exception ex)
        {
            HaveError = true;
            taskTimer.Start();
            SetModeEvent?.Invoke(this, new ModeArgs { HaveError = true, Description = ex.Message });
        }

        /// <summary>
        /// Printer connection errors stop the queue. Any other printer error restarts the poll
        /// timer, so the queue keeps working.
        /// </summary>
        private void KKMExceptionHandler(KKMException ex)
        {
            HaveError = true;
            Error = ex.ErrorDecription;
            if (Printer.ConnectionErrors.Contains(ex.ErrorCode))
            {
                StopQueue?.Invoke(this, new StopEvent(ex.ErrorDecription, true));
            }
            else
            {
                taskTimer.Start();
                SetModeEvent?.Invoke(this, new ModeArgs { HaveError = true, Description = ex.Message });
            }
        }

        /// <summary>
        /// Any parse failure yields a null object and the exception message. Success yields an
        /// empty message.
        /// </summary>
        private void ParseJson(string jsonString, out JObject json, out string errorMessage)
        {
            try
            {
                json = JObject.Parse(jsonString);
                errorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                json = null;
                errorMessage = ex.Message;
            }
        }



        /// <summary>
        /// Errors are written at Error level and everything else at Info.
        /// </summary>
        private void LoggerHelper(string data, bool isError = false)
        {
            if (isError)
            {
                Logger.Error(data);
            } 
            else
            {
                Logger.Info(data);
            }
            
        }
        #endregion
    }
}
