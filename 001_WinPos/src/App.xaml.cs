/*
 * Configures log4net on startup, starts the Quartz scheduler, creates the JSON-RPC server with its
 * event handlers, opens and migrates the local database and reads the register settings from it.
 * Each active queue from the database joins the shared Queues collection and goes to StartQueue.
 * StartQueue copies those settings onto its register, wires queue and register events to each
 * other and to App's handlers, and runs the register's Process loop on a background thread kept in
 * printerThreads. Device calls from RPC are answered on pool threads through AnswerRpc. Removing a
 * queue undoes its wiring and storage, and exit stops every loop, the RPC server and the
 * scheduler.
 */
using log4net;
using log4net.Config;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WinPos.DAL;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;
using WinPos.RpcService;

namespace WinPos
{
    public partial class App : Application
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Started in OnStartup before any queue runs. OnRemoveQueue deletes a queue's
        /// close-session job from it, and OnExit shuts it down.
        /// </summary>
        public static IScheduler Scheduler { get; private set; }

        /// <summary>
        /// Created once: each JsonRpcService registers its methods for the whole program.
        /// </summary>
        public static JsonRpc1CService RpcServer { get; private set; }

        /// <summary>
        /// Set once in OnStartup. MainWindow uses it to save a new queue, and App's handlers use it
        /// to record fiscalization and settings and to remove a queue's rows.
        /// </summary>
        public static DataBase DataBase { get; private set; }

        /// <summary>
        /// Windows 7 is version 6.1: it has no websocket client, so the queues only poll.
        /// </summary>
        public static bool IsWindows7OS { get; } = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;

        /// <summary>
        /// DriverChecker holds no instance state, only a static logger, so one shared instance
        /// serves every caller.
        /// </summary>
        public static DriverChecker DriverChecker { get; } = new DriverChecker();

        /// <summary>
        /// The collection the main window's grid is bound to. Queues are added on startup and by
        /// the add dialog, removed by OnRemoveQueue, and looked up by PosId in AnswerRpc and the
        /// add dialog. It stays null until OnStartup creates it, which OnExit checks.
        /// </summary>
        public static ObservableCollection<Queue> Queues { get; private set; }

        /// <summary>
        /// The thread that runs each register's Process loop.
        /// </summary>
        private static readonly ConcurrentDictionary<Queue, Thread> printerThreads = new ConcurrentDictionary<Queue, Thread>();

        /// <summary>
        /// These five settings are loaded in OnStartup and copied onto each register by StartQueue.
        /// They must be set before the first StartQueue call.
        /// </summary>
        private static bool useElectronicSessionDocuments;
        private static bool raiseErrorOnInvalidMarking;
        private static bool isCountCheckToCloseShift;
        private static int countCheckToCloseShift;
        private static bool splitPositionWhenAmountIsDifferent;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Logging is configured first so every later step can log. The config file is looked
            // up in the executable's folder, not the working directory.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            Logger.Info("WinPos started");

            // Quartz's scheduler API is asynchronous. Startup blocks on it so Scheduler exists and
            // is running before any queue starts.
            Scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            Scheduler.Start().Wait();

            // The server object is created and its events are hooked even when useRpcServer is
            // false. StartRpcServer only decides whether it listens, and StartQueue subscribes
            // each register's CommandResponce to its OnResult.
            RpcServer = new JsonRpc1CService();
            RpcServer.RpcThreadException += OnRpcThreadException;
            RpcServer.RpcTestDeviceCommand += OnRpcTestDeviceCommand;
            RpcServer.RpcReprintCheckCommand += OnRpcReprintCheckCommand;

            // The database lives in the user's roaming application-data folder. CreateDirectory
            // does nothing when the folder already exists.
            var dataBaseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WinPos", "WinPos.db");
            Directory.CreateDirectory(Path.GetDirectoryName(dataBaseFile));
            DataBase = DataBase.GetInstance(dataBaseFile);
            // A missing file gets its schema from CreateDB. Migrate runs for new and existing
            // files alike.
            if (!File.Exists(dataBaseFile))
                DataBase.CreateDB();
            DataBase.Migrate();

            // Settings are stored as text. bool.Parse and int.Parse throw on a value that is not a
            // valid boolean or integer, which ends startup here. They are read before the queue
            // loop below because StartQueue copies them onto each register.
            useElectronicSessionDocuments = bool.Parse(DataBase.LoadParamether("isElectronicSessionDocuments"));
            raiseErrorOnInvalidMarking = bool.Parse(DataBase.LoadParamether("raiseErrorOnInvalidMarking"));
            isCountCheckToCloseShift = bool.Parse(DataBase.LoadParamether("isCountCheckToCloseShift"));
            countCheckToCloseShift = int.Parse(DataBase.LoadParamether("countCheckToCloseShift"));
            splitPositionWhenAmountIsDifferent = bool.Parse(DataBase.LoadParamether("splitPositionWhenAmountIsDifferent"));

            // The window is built on the same collection the loop below fills, so each started
            // queue appears as a row in its grid.
            Queues = new ObservableCollection<Queue>();
            var mainWindow = new MainWindow(Queues);
            MainWindow = mainWindow;
            // Database errors go to the window's error line through ShowError, which hands the
            // update to the UI dispatcher.
            DataBase.RaiseDBError += (s, a) => ShowError(a.Description);
            // Queues are added and started one at a time, in the order GetActiveQueues returns
            // them.
            foreach (var queue in DataBase.GetActiveQueues())
            {
                Queues.Add(queue);
                StartQueue(queue);
            }
            // The RPC server starts only after every active queue is started. All three settings
            // are parsed even when useRpcServer is false, so a port that is not an integer still
            // throws.
            StartRpcServer(bool.Parse(DataBase.LoadParamether("useRpcServer")), DataBase.LoadParamether("rpcIpAddress"), int.Parse(DataBase.LoadParamether("rpcPort")));

            // Only the initial state is set. Show then displays the window, minimized or not.
            if (bool.Parse(DataBase.LoadParamether("isMinimized")))
                mainWindow.WindowState = WindowState.Minimized;
            mainWindow.Show();

            // GetInstance is called only to create the updater's instance. The returned value is
            // not kept.
            Helpers.UpdaterHelper.GetInstance();
        }

        /// <summary>
        /// Starts the JSON-RPC server for 1C with the useRpcServer, rpcIpAddress and rpcPort settings.
        /// </summary>
        public static void StartRpcServer(bool useRpcServer, string ip, int port)
        {
            // With useRpcServer false nothing is set or started, and the server keeps whatever
            // address and port it had.
            if (!useRpcServer) return;
            RpcServer.IpAdress = ip;
            RpcServer.Port = port;
            RpcServer.Start();
        }

        /// <summary>
        /// Joins a queue and its register both ways and runs the register's Process loop on its
        /// own background thread.
        /// </summary>
        public static void StartQueue(Queue queue)
        {
            // The settings are pushed before the loop thread starts, so Process sees them from its
            // start.
            var printer = queue.Printer;
            printer.UseElectronicSessionDocuments = useElectronicSessionDocuments;
            printer.RaiseErrorOnInvalidMarking = raiseErrorOnInvalidMarking;
            printer.IsCountCheckToCloseShift = isCountCheckToCloseShift;
            printer.CountCheckToCloseShift = countCheckToCloseShift;
            printer.SplitPositionWhenAmountIsDifferent = splitPositionWhenAmountIsDifferent;

            // Register-to-queue events come first: requests, responses, marks, stop requests and
            // shift-state changes go to the queue. Command answers go to the RPC server, and
            // fiscalization and device-settings changes go to the database through App's handlers.
            printer.CheckRequest += queue.OnCheckRequest;
            printer.CheckResponce += queue.OnPrinterResponce;
            printer.CheckMark += queue.OnCheckMark;
            printer.StopQueue += queue.OnPrinterStopRequest;
            printer.SessionCashierChanged += queue.OnSessionCashierChanged;
            printer.ShiftIsOpenFrom1CChanged += queue.OnShiftIsOpenFrom1CChanged;
            printer.CommandResponce += RpcServer.OnResult;
            printer.FiscalaseCheck += OnFiscalaseCheck;
            printer.DeviceSettingsChanged += OnDeviceSettingsChanged;
            // Queue-to-register events: checks, commands and mode changes reach the register.
            // Queue errors, stop, resend and remove requests go to App's handlers. ErrorNoEvent
            // clears the error line by showing an empty text.
            queue.AddCheck += printer.OnCheckGet;
            queue.AddCommand += printer.OnCommandGet;
            queue.SetModeEvent += printer.OnGetMode;
            queue.ErrorEvent += (s, a) => ShowError(a.Description);
            queue.ErrorNoEvent += (s, a) => ShowError(string.Empty);
            queue.StopQueue += OnStopQueue;
            queue.ReSendRequests += OnReSendRequests;
            queue.RemoveQueue += OnRemoveQueue;

            // A background thread does not keep the process alive once the application ends, and
            // the PosId in its name identifies it in logs. It is recorded in printerThreads before
            // Start, so OnRemoveQueue and OnExit can find it.
            var thread = new Thread(queue.Printer.Process) { IsBackground = true, Name = "printer " + queue.PosId };
            printerThreads[queue] = thread;
            thread.Start();
        }

        /// <summary>
        /// Shows an error raised for the operator in the main window.
        /// </summary>
        public static void ShowError(string text)
        {
            // BeginInvoke queues the update on the UI dispatcher and returns at once, so register,
            // queue and pool threads never touch the window themselves. Current.MainWindow must be
            // the MainWindow set in OnStartup, or the cast throws.
            Current.Dispatcher.BeginInvoke(new Action(() => ((MainWindow)Current.MainWindow).ShowError(text)));
        }

        /// <summary>
        /// The queue stops taking tasks until its retry: its register shows why and stands stopped.
        /// </summary>
        private static void OnStopQueue(object sender, StopEvent e)
        {
            // The register first gets error mode with the stop description, then Stop status.
            // OnReSendRequests later clears the error mode.
            var printer = ((Queue)sender).Printer;
            printer.OnGetMode(sender, new ModeArgs { HaveError = true, Description = e.Description });
            printer.Status = PrinterStatus.Stop;
            ShowError(e.Description);
        }

        /// <summary>
        /// Resending clears the error mode set by OnStopQueue. The register's Status is not changed
        /// here.
        /// </summary>
        private static void OnReSendRequests(object sender, EventArgs e)
        {
            ((Queue)sender).Printer.OnGetMode(sender, new ModeArgs { HaveError = false });
        }

        /// <summary>
        /// Removes a register: its loop and websocket stop, it is deactivated on the server, its
        /// rows, scheduled job and RPC subscription go, and its driver is released.
        /// </summary>
        private static async void OnRemoveQueue(object sender, EventArgs e)
        {
            var queue = (Queue)sender;
            var printer = queue.Printer;
            try
            {
                // The thread is taken out of printerThreads first, so OnExit will not try to stop
                // it again.
                if (printerThreads.TryRemove(queue, out var thread))
                    thread.Abort();
                // StopAsync and Deactivate share one try block. If StopAsync throws, Deactivate is
                // skipped, and either failure is only logged before the local cleanup goes on.
                await queue.StopAsync();
                await ServerRequest.Deactivate(queue.PosId, queue.SecretKey);
            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка при удалении ККМ {queue.PosId}: {ex.Message}");
            }

            // Local cleanup runs whatever happened above. It removes the queue and register rows,
            // deletes the close-session job keyed by PosId, drops the RPC subscriptions, releases
            // the driver and finally removes the row from the grid.
            DataBase.RemoveQueue(queue.PosId);
            DataBase.RemovePrinter(printer.DeviceFiscNumber);
            // The key must match the one the close-session job was scheduled under. Wait blocks
            // until the scheduler has handled the deletion.
            Scheduler.DeleteJob(new JobKey("close-session-" + queue.PosId + "-job", "group1")).Wait();
            RpcServer.RpcCommand -= queue.OnRpcEvent;
            printer.CommandResponce -= RpcServer.OnResult;
            printer.ReleaseDevice();
            Queues.Remove(queue);
        }

        private static void OnFiscalaseCheck(object sender, FiscalEvent e)
        {
            // Marks the check with this id as fiscalized in the database.
            DataBase.SetFiscal(e.CheckId);
        }

        private static void OnDeviceSettingsChanged(object sender, DeviceSettingsChangedEventArgs e)
        {
            // Stores the register's new driver settings under its serial number.
            DataBase.UpdateDeviceSettings(e.SerialNumber, e.DeviceSettings);
        }

        /// <summary>
        /// 1C DeviceTest: the register named by TargetPos reports whether it is ready.
        /// </summary>
        private static void OnRpcTestDeviceCommand(object sender, RpcEventArgs e)
        {
            // IsReady refreshes the register's state. WaitingForOperator then chooses between an
            // error object with the register's code and text and a plain OK.
            AnswerRpc(e.TargetPos, printer =>
            {
                printer.IsReady();
                return printer.WaitingForOperator
                    ? (object)new { Code = printer.ErrorCode, Message = printer.Error }
                    : new { Result = "OK" };
            });
        }

        /// <summary>
        /// 1C PrintCheckCopy: the register named by TargetPos reprints the document by its number.
        /// </summary>
        private static void OnRpcReprintCheckCommand(object sender, RpcEventArgs e)
        {
            AnswerRpc(e.TargetPos, printer =>
            {
                // e.Data must hold the document number as an integer string, or int.Parse throws.
                printer.ReprintCheckByNumber(int.Parse(e.Data));
                return new { Result = "OK" };
            });
        }

        /// <summary>
        /// Runs a 1C call on the register of the given PosId off the RPC thread and answers it.
        /// </summary>
        private static void AnswerRpc(string posId, Func<IKkm, object> call)
        {
            // The device call runs on a pool thread so the RPC thread is not held by the device,
            // and the reply is sent from that pool thread.
            Task.Run(() =>
            {
                // The register is found by PosId in the shared Queues collection. With no match,
                // the answer is the NonTargetKkm error and the call is not made.
                var printer = Queues.FirstOrDefault(q => q.PosId == posId)?.Printer;
                object result;
                try
                {
                    result = printer == null
                        ? new { Code = (int)KkmCustomError.NonTargetKkm, Message = "ККМ не найдена: " + posId }
                        : call(printer);
                }
                catch (KKMException ex)
                {
                    // A device error becomes an error object with the exception's code and text,
                    // so the caller still gets a reply.
                    result = new { Code = ex.ErrorCode, Message = ex.ErrorDecription };
                }
                // OnResult gets null as the sender when no register matched the PosId.
                RpcServer.OnResult(printer, new RpcEventResultArgs { Data = result });
            });
        }

        private void OnRpcThreadException(object sender, ErrorArgs e)
        {
            // RPC thread errors are both logged and shown to the operator.
            Logger.Error("Ошибка RPC сервера: " + e.Description);
            ShowError("Ошибка RPC сервера: " + e.Description);
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // Queues is null when startup ended before creating it.
            if (Queues != null)
                foreach (var queue in Queues)
                {
                    // Each loop thread is aborted before its queue stops. Task.Run with Wait runs
                    // StopAsync off the UI thread's context, so blocking on it here cannot wait on
                    // the UI thread itself.
                    if (printerThreads.TryRemove(queue, out var thread))
                        thread.Abort();
                    Task.Run(() => queue.StopAsync()).Wait();
                }
            // The null checks cover an exit before OnStartup created the server or the scheduler.
            RpcServer?.Stop();
            Scheduler?.Shutdown().Wait();
            Logger.Info("WinPos stopped");
        }
    }
}
