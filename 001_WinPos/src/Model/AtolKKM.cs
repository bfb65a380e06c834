using System;
using System.ComponentModel;
using System.Linq;
using Atol.Drivers10.Fptr;
using log4net;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using static Atol.Drivers10.Fptr.Constants;

namespace WinPos.Model
{
    /// <summary>
    /// Представление ККМ АТОЛ (драйвер АТОЛ 10)
    /// </summary>
    public partial class AtolKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        #region DRIVER_CONSTANTS

        /// <summary>
        /// Версия драйвера ККТ АТОЛ. Драйверы до 10.10.2.0 включительно служат только платформе 2.5, которая больше не поддерживается
        /// </summary>
        private const string DriverMinVersion = "10.10.3.0";

        #endregion DRIVER_CONSTANTS

        #region PRIVATE_FIELDS

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string deviceModel;

        private string devicePort;

        private string deviceFiscNumber;

        private string error;

        private int errorCode;

        private KkmSessionStatus sessionStatus;

        private PrinterStatus status;

        private bool useElectronicSessionDocuments;

        private bool raiseErrorOnInvalidMarking;

        private Cashier sessionCashier;

        private bool shiftIsOpenFrom1C;

        private string ffdVersion;

        private string organizationName;

        private string organizationAddress;

        private string firmware;

        /// <summary>
        /// Номер отдела
        /// </summary>
        private int? department;

        /// <summary>
        /// Закрывать смену при достижении количества чеков
        /// </summary>
        private bool isCountCheckToCloseShift;

        /// <summary>
        /// Количество чеков для закрытия смены
        /// </summary>
        private int countCheckToCloseShift;

        /// <summary>
        /// Разбивать позиции, если сумма теневого итога по позиции отличается от фискальной суммы
        /// </summary>
        private bool splitPositionWhenAmountIsDifferent;

        /// <summary>
        /// Текущая команда
        /// </summary>
        private Command command;

        /// <summary>
        /// Получена команда
        /// </summary>
        private bool haveCommand;

        /// <summary>
        /// Ожидание закрытия смены
        /// </summary>
        private bool waitForSessionClosing;

        /// <summary>
        /// Объект драйвера ККТ
        /// </summary>
        private IFptr driver;

        /// <summary>
        /// Текущий чек
        /// </summary>
        private Check check;

        /// <summary>
        /// ККМ готова к работе
        /// </summary>
        private bool readyToWork;

        /// <summary>
        /// Ожидание задачи
        /// </summary>
        private bool waitingForTask;

        /// <summary>
        /// Адрес электронной почты отправителя чека
        /// </summary>
        private string emailSenderOfReceipt;

        /// <summary>
        /// Смена открыта
        /// </summary>
        private bool sessionOpened;

        /// <summary>
        /// Ошибки связи с ККТ
        /// </summary>
        private int[] connectionErrors = new int[]
        {
            LIBFPTR_ERROR_CONNECTION_DISABLED,
            LIBFPTR_ERROR_NO_CONNECTION,
            LIBFPTR_ERROR_PORT_BUSY,
            LIBFPTR_ERROR_PORT_NOT_AVAILABLE,
            LIBFPTR_ERROR_CONNECTION_LOST
        };

        /// <summary>
        /// Ошибки ФН, после которых работать с ККТ дальше нельзя: очередь останавливается
        /// </summary>
        private int[] criticalFNKKTErrors = new int[]
        {
            LIBFPTR_ERROR_FN_EXCHANGE,
            LIBFPTR_ERROR_FN_INVALID_STATE,
            LIBFPTR_ERROR_FN_FAULT,
            LIBFPTR_ERROR_FN_CRYPTO_FAULT,
            LIBFPTR_ERROR_FN_EXPIRED,
            LIBFPTR_ERROR_FN_OVERFLOW,
            LIBFPTR_ERROR_FN_TIMEOUT,
            LIBFPTR_ERROR_FN_NOT_FOUND
        };

        /// <summary>
        /// Результат обработки кода маркировки
        /// </summary>
        private ProcessingKMResult processingKMResult = new ProcessingKMResult();

        #endregion PRIVATE_FIELDS

        #region PROPERTIES

        public static string KKMDriverMinVersion => DriverMinVersion;

        /// <summary>
        /// Модель принтера
        /// </summary>
        public string DeviceModel
        {
            get
            {
                return deviceModel;
            }

            set
            {
                if (value != null)
                {
                    deviceModel = value;
                    RaisePropertyChanged("DeviceModel");
                }
            }
        }

        /// <summary>
        /// Порт принтера
        /// </summary>
        public string DevicePort
        {
            get
            {
                return devicePort;
            }

            set
            {
                if (value != null)
                {
                    devicePort = value;
                    RaisePropertyChanged("DevicePort");
                }
            }
        }

        /// <summary>
        /// Заводской номер ФН
        /// </summary>
        public string DeviceFiscNumber
        {
            get
            {
                return deviceFiscNumber;
            }

            set
            {
                if (value != null)
                {
                    deviceFiscNumber = value;
                    RaisePropertyChanged("DeviceFiscNumber");
                }
            }
        }

        /// <summary>
        /// Регистрационный номер принтера
        /// </summary>
        public string DeviceRegNumber { get; set; }

        /// <summary>
        /// Заводской номер принтера
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Настройки драйвера (текст настроек АТОЛ)
        /// </summary>
        public string DeviceSettings { get; set; }

        /// <summary>
        /// ИИН владельца ККМ
        /// </summary>
        public string INN { get; set; }

        /// <summary>
        /// Описание ошибки
        /// </summary>
        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                error = value;
                RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// Код ошибки
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return errorCode;
            }

            set
            {
                errorCode = value;
                RaisePropertyChanged("ErrorCode");
            }
        }

        /// <summary>
        /// Дата регистрации ККМ
        /// </summary>
        public string RegDate { get; set; }

        /// <summary>
        /// Дата окончания функионирования ФН
        /// </summary>
        public string EndDate { get; set; }

        /// <summary>
        /// Флаги предупреждений ФН: 1 - срочная замена, 2 - исчерпание ресурса, 4 - переполнение памяти, 8 - превышено время ожидания ответа ОФД
        /// </summary>
        public int FnMemoryCritical { get; set; }

        /// <summary>
        /// Статус кассовой смены
        /// </summary>
        public KkmSessionStatus SessionStatus
        {
            get
            {
                return sessionStatus;
            }

            set
            {
                sessionStatus = value;
                RaisePropertyChanged("SessionStatus");
            }
        }

        /// <summary>
        /// Счетчик фискальных документов не отправленных в ОФД
        /// </summary>
        public int BacklogDocumentsCounter { get; set; }

        /// <summary>
        /// Дата и время первого документа не отправленного в ОФД
        /// </summary>
        public string BacklogDocumentFirstDateTime { get; set; }

        /// <summary>
        /// Статус ККМ в текущий момент
        /// </summary>
        public PrinterStatus Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Ожидание оператора
        /// </summary>
        public bool WaitingForOperator { get; set; }

        /// <summary>
        /// Версия ККМ
        /// </summary>
        public KkmTypeEnum Type { get; private set; }

        /// <summary>
        /// Маркировать сессионные документы
        /// </summary>
        public bool UseElectronicSessionDocuments
        {
            get
            {
                return useElectronicSessionDocuments;
            }

            set
            {
                useElectronicSessionDocuments = value;
                RaisePropertyChanged("UseElectronicSessionDocuments");
            }
        }

        /// <summary>
        /// Генерировать ошибку при не валидной марке
        /// </summary>
        public bool RaiseErrorOnInvalidMarking
        {
            get
            {
                return raiseErrorOnInvalidMarking;
            }

            set
            {
                raiseErrorOnInvalidMarking = value;
                RaisePropertyChanged("RaiseErrorOnInvalidMarking");
            }
        }

        /// <summary>
        /// Комманда для чтения свойств ККМ
        /// </summary>
        public RelayCommand ReadPropertiesCommad { get; set; }

        /// <summary>
        /// Кассир который регистрирует операцию
        /// </summary>
        public Cashier SessionCashier
        {
            get
            {
                return sessionCashier;
            }

            set
            {
                LoggerHelper("Изменен кассир для текущей смены");
                if (value != null)
                {
                    LoggerHelper($"\tКассир: {value.Name}");
                    LoggerHelper($"\tИНН кассира: {value.Inn}");
                }

                sessionCashier = value;
            }
        }

        /// <summary>
        /// Была ли открыта смена в 1С
        /// </summary>
        public bool ShiftIsOpenFrom1C
        {
            get
            {
                return shiftIsOpenFrom1C;
            }

            set
            {
                LoggerHelper($"Смена открыта из 1С: {value}");
                shiftIsOpenFrom1C = value;
            }
        }

        /// <summary>
        /// Версия ФФД, на которой работает ККТ
        /// </summary>
        public string FfdVersion
        {
            get
            {
                if (string.IsNullOrEmpty(ffdVersion))
                {
                    ffdVersion = GetFFDVersion();
                }

                return ffdVersion;
            }
        }

        public string OrganizationName
        {
            get
            {
                return organizationName;
            }

            set
            {
                organizationName = value;
                RaisePropertyChanged("OrganizationName");
            }
        }

        public string OrganizationAddress
        {
            get
            {
                return organizationAddress;
            }

            set
            {
                organizationAddress = value;
                RaisePropertyChanged("OrganizationAddress");
            }
        }

        /// <summary>
        /// Версия прошивки
        /// </summary>
        public string Firmware
        {
            get
            {
                if (string.IsNullOrEmpty(firmware))
                {
                    firmware = GetFirmware();
                    RaisePropertyChanged("Firmware");
                }

                return firmware;
            }
        }

        /// <summary>
        /// Номер товарной группы
        /// </summary>
        public int? Department
        {
            get
            {
                return department;
            }

            set
            {
                department = value;
                RaisePropertyChanged("Department");
            }
        }

        /// <summary>
        /// Закрывать смену при достижении количества чеков
        /// </summary>
        public bool IsCountCheckToCloseShift
        {
            get
            {
                return isCountCheckToCloseShift;
            }

            set
            {
                isCountCheckToCloseShift = value;
                RaisePropertyChanged("IsCountCheckToCloseShift");
            }
        }

        /// <summary>
        /// Количество чеков для закрытия смены
        /// </summary>
        public int CountCheckToCloseShift
        {
            get
            {
                return countCheckToCloseShift;
            }

            set
            {
                countCheckToCloseShift = value;
                RaisePropertyChanged("CountCheckToCloseShift");
            }
        }

        /// <summary>
        /// Разбивать позиции, если сумма теневого итога по позиции отличается от фискальной суммы
        /// </summary>
        public bool SplitPositionWhenAmountIsDifferent
        {
            get
            {
                return splitPositionWhenAmountIsDifferent;
            }

            set
            {
                splitPositionWhenAmountIsDifferent = value;
                RaisePropertyChanged("SplitPositionWhenAmountIsDifferent");
            }
        }

        /// <summary>
        /// Коды ошибок связи с ККТ
        /// </summary>
        public int[] ConnectionErrors => connectionErrors;

        #endregion PROPERTIES

        #region HANDLERS

        /// <summary>
        /// Shows the driver's settings dialog, then connects and reads the device for the
        /// add-register dialog. Without an argument the dialog runs on a pool thread.
        /// </summary>
        private async void ReadProperties(object obj)
        {
            int dialogResult;
            if (obj == null)
            {
                dialogResult = await System.Threading.Tasks.Task.Run(() => driver.showProperties(LIBFPTR_GUI_PARENT_NATIVE, IntPtr.Zero));
            }
            else
            {
                dialogResult = driver.showProperties(LIBFPTR_GUI_PARENT_NATIVE, IntPtr.Zero);
            }

            // The dialog answers 0 when the operator confirmed the settings.
            if (dialogResult != 0)
            {
                LoggerHelper("Настройка драйвера отменена");
                return;
            }

            try
            {
                var settings = driver.getSettings();

                LoggerHelper("Установка соединения с ККТ");
                driver.open();
                ProcessError();

                GetPrinterInfo();

                if (!String.Equals(DeviceSettings, settings))
                {
                    DeviceSettingsChanged?.Invoke(this, new DeviceSettingsChangedEventArgs
                    {
                        DeviceSettings = settings,
                        SerialNumber = SerialNumber
                    });
                }

                DeviceSettings = settings;
            }
            catch (KKMException e)
            {
                if (connectionErrors.Contains(e.ErrorCode))
                {
                    StopQueue?.Invoke(this, new StopEvent($"Нет связи", true));
                }

                LoggerHelper($"Ошибка чтении настроек: {e.ErrorDecription} ({e.ErrorCode})", true);
            }
        }

        #endregion HANDLERS

        #region EVENTS

        /// <summary>
        /// Запрос на получение информации по чеку
        /// </summary>
        public event EventHandler CheckRequest;

        /// <summary>
        /// Ответ на запрос информации по чеку
        /// </summary>
        public event EventHandler<ServerCheckResponceEventArgs> CheckResponce;

        /// <summary>
        /// Ответ на запрос информации по комманде
        /// </summary>
        public event EventHandler<RpcEventResultArgs> CommandResponce;

        /// <summary>
        /// Пометить документ как обработанный
        /// </summary>
        public event EventHandler<CheckMarkEventArgs> CheckMark;

        /// <summary>
        /// Событие, сигнализирующее о том, что документ распечатан
        /// </summary>
        public event EventHandler<FiscalEvent> FiscalaseCheck;

        /// <summary>
        /// Событие, сигнализирующее о том, что можно остановить очередь
        /// </summary>
        public event EventHandler<StopEvent> StopQueue;

        /// <summary>
        /// Событие, сигнализирующее о том, что настройки устройства изменились
        /// </summary>
        public event EventHandler<DeviceSettingsChangedEventArgs> DeviceSettingsChanged;

        /// <summary>
        /// Событие, сигнализирующее об изменении статуса смены
        /// </summary>
        public event EventHandler<SessionStatusEventArgs> SessionStatusChanged;

        /// <summary>
        /// Событие сигнализирующее о смене кассира
        /// </summary>
        public event EventHandler<Cashier> SessionCashierChanged;

        /// <summary>
        /// Событие сигнализирующее об открытии смены из 1С
        /// </summary>
        public event EventHandler<bool> ShiftIsOpenFrom1CChanged;

        /// <summary>
        /// Вызывает при изменении свойства в объекте
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion EVENTS

        #region PUBLIC_METHODS

        /// <summary>
        /// Оповестить об изменении свойства
        /// </summary>
        /// <param name="prop">Имя свойства</param>
        public void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Получить чек
        /// </summary>
        public void OnCheckGet(object sender, PrinterChechResponceEventArgs args)
        {
            // The check is stored before the wait in Process is released.
            check = args.Check;
            waitingForTask = false;
        }

        /// <summary>
        /// Получить режим работы ККМ
        /// </summary>
        public void OnGetMode(object sender, ModeArgs args)
        {
            if (args.HaveError)
            {
                Error = args.Description;
                Status = PrinterStatus.Error;
            }
            else
            {
                Error = string.Empty;
                Status = PrinterStatus.Waiting;
            }
        }

        /// <summary>
        /// Получить комманду
        /// </summary>
        public void OnCommandGet(object sender, PrinterCommandEventArgs args)
        {
            command = args.Command;
            haveCommand = true;
            waitingForTask = false;
        }

        #endregion PUBLIC_METHODS

        #region CONSTRUCTORS

        /// <summary>
        /// Конструктор для окна добавления ККМ
        /// </summary>
        public AtolKKM()
        {
            LoggerHelper("Создание новой ККМ");
            InitDriver();
        }

        /// <summary>
        /// Создает объект драйвера по сохраненным настройкам
        /// </summary>
        /// <param name="logicDeviceSettings">Настройки драйвера</param>
        /// <param name="sessionCashier">Кассир, который открыл последнюю смену на ККМ</param>
        /// <param name="shiftIsOpenFrom1C">Была ли открыта последняя смены из 1С</param>
        public AtolKKM(string logicDeviceSettings, Cashier sessionCashier = null, bool shiftIsOpenFrom1C = false)
        {
            LoggerHelper("Создание ККМ");
            InitDriver();
            try
            {
                SetSettings(logicDeviceSettings);

                Init();
                GetPrinterInfo();

                readyToWork = true;
                Status = PrinterStatus.Waiting;

                if (sessionCashier != null)
                {
                    LoggerHelper("Открытие последней смены на ККМ произведено кассиром:");
                    SessionCashier = sessionCashier;
                }

                ShiftIsOpenFrom1C = shiftIsOpenFrom1C;
            }
            catch (KKMException e)
            {
                // The object stays alive with readyToWork false, so Process retries Init.
                readyToWork = false;
                Status = PrinterStatus.Error;
                Error = e.ErrorDecription;
                LoggerHelper($"Ошибка при создании объекта принтера: {e.ErrorDecription} ({e.ErrorCode})", true);
            }
        }

        #endregion CONSTRUCTORS

        #region DESTRUCTORS

        ~AtolKKM()
        {
            // A constructor that threw before the driver was made leaves nothing to release.
            if (driver != null)
            {
                ReleaseDevice();
            }
        }

        #endregion DESTRUCTORS

        #region DISPOSE

        private bool disposedValue = false;

        /// <summary>
        /// Чистит все ресурсы, используемые текущим объектом
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ReleaseDevice();
                    driver.destroy();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Чистит все ресурсы, используемые текущим объектом
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion DISPOSE

        #region MAIN

        /// <summary>
        /// Инициализация работы с устройством
        /// </summary>
        public void Init()
        {
            LoggerHelper("Инициализация");
            LoggerHelper("Установка соединения с ККТ");
            driver.open();
            ProcessError();
            LoggerHelper("ККТ подключена");

            LoggerHelper("Проверка платформы ККТ");
            driver.readModelFlags();
            ProcessError();
            if (!driver.getParamBool(LIBFPTR_PARAM_NEW_PLATFORM))
            {
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.UnsupportedPlatform);
            }

            LoggerHelper("Запрос статуса устройства");
            QueryData(LIBFPTR_DT_STATUS);

            if (!driver.getParamBool(LIBFPTR_PARAM_FN_PRESENT))
            {
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.NoFNException);
            }

            LoggerHelper("Проверка фискализации ККТ и ФН");
            if (!driver.getParamBool(LIBFPTR_PARAM_FISCAL) || !driver.getParamBool(LIBFPTR_PARAM_FN_FISCAL))
            {
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.KkkmNotFiscalised);
            }

            // The firmware is read again from the newly connected device.
            firmware = string.Empty;

            WaitingForOperator = !CheckCoverOpenedAndPaperPresent();

            CheckCurrentStateAndCancelCheck();

            LoggerHelper("Инициализация завершена");
        }

        /// <summary>
        /// Отключить драйвер
        /// </summary>
        public void ReleaseDevice()
        {
            // Also called from the finalizer, so a failure is only logged.
            if (driver.close() != 0)
            {
                LoggerHelper($"Ошибка отключения от ККТ: {driver.errorDescription()} ({driver.errorCode()})", true);
            }
        }

        /// <summary>
        /// Получить информацию о принтере
        /// </summary>
        public void GetPrinterInfo()
        {
            LoggerHelper("Получение данных от ККМ");

            LoggerHelper("Получение модели и способа подключения");
            // The model code of the settings is the one AtolLogicDevice writes back from the
            // stored model name, so the name comes from the same table.
            var logicDevice = AtolLogicDevice.Parce(driver.getSettings());
            DeviceModel = DeviceModelHelper.GetDeviceModel(logicDevice.Model);
            DevicePort = GetDevicePort();

            LoggerHelper("Получение статуса кассовой смены");
            SessionStatus = GetShiftState();
            InvokeSessionStatusEvent();

            SerialNumber = GetSerialNumber();

            LoggerHelper("Получение регистрационных данных");
            FnQueryData(LIBFPTR_FNDT_REG_INFO);
            INN = driver.getParamString(1018).Trim();
            DeviceRegNumber = driver.getParamString(1037).Trim();
            OrganizationName = driver.getParamString(1048);
            OrganizationAddress = driver.getParamString(1009);
            emailSenderOfReceipt = driver.getParamString(1117);

            LoggerHelper("Получения данных о состоянии ФН");
            DeviceFiscNumber = GetDeviceFiscalNumber();
            bool urgentReplacementFN = false;
            bool resourcesExhaustionFN = false;
            bool memoryOverflowFN = false;
            bool ofdTimeout = false;
            FnMemoryCritical = GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref ofdTimeout);
            RegDate = GetRegistrationDate();
            EndDate = GetExpireDate();

            LoggerHelper("Получение данных от ККМ завершено");
            LoggerHelper("\tМодель: " + DeviceModel);
            LoggerHelper("\tВерсия модуля: " + Firmware);
        }

        public void IsReady()
        {
            WaitingForOperator = !CheckCoverOpenedAndPaperPresent();
            if (WaitingForOperator)
            {
                Status = PrinterStatus.Error;
                Error = "Открыта крышка или закончилась бумага";
            }

            int counter = 0;
            int? documentNumber = null;
            DateTime? documentDate = null;

            GetBacklogDocumentsInfo(ref counter, ref documentNumber, ref documentDate);

            BacklogDocumentsCounter = counter;

            if (documentDate != null)
            {
                BacklogDocumentFirstDateTime = ((DateTime)documentDate).ToString("yyyy-MM-dd HH:mm");
            }
            else
            {
                BacklogDocumentFirstDateTime = null;
            }
        }

        /// <summary>
        /// Основной метод который выполняется в потоке, обрабатывает задачи на ККМ
        /// </summary>
        public void Process()
        {
            string kkmError = null;
            Status = PrinterStatus.Init;
            int resultCode = 0;

            while (true)
            {
                if (readyToWork)
                {
                    waitingForTask = true;
                    Status = PrinterStatus.Waiting;
                    CheckRequest?.Invoke(this, null);
                    while (waitingForTask || waitForSessionClosing)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    if (haveCommand)
                    {
                        ProcessCommand();
                    }
                    else
                    {
                        LoggerHelper($"Получена задача id {check.Id}");
                        Status = PrinterStatus.Printing;
                        try
                        {
                            resultCode = ProcessCheck(check, true, true);
                            FiscalaseCheck?.Invoke(this, new FiscalEvent { CheckId = check.Id });
                        }
                        catch (Exception e)
                        {
                            resultCode = (int)KkmCustomError.UnknownError;
                            LoggerHelper(e.Message, true);
                        }

                        if (resultCode != 0)
                        {
                            // Codes of KkmCustomError get their own text; any other code is the
                            // driver's, whose text ProcessError left in Error.
                            if (System.Enum.IsDefined(typeof(KkmCustomError), resultCode))
                            {
                                kkmError = ((KkmCustomError)resultCode).ToDescription();
                            }
                            else
                            {
                                kkmError = Error;
                            }

                            GenerateResponce(resultCode, kkmError);
                            CheckMark?.Invoke(this, new CheckMarkEventArgs
                            {
                                Mark = Mark.Delete,
                                Id = check.Id
                            });
                            if (connectionErrors.Contains(resultCode) || criticalFNKKTErrors.Contains(resultCode))
                            {
                                StopQueue?.Invoke(this, new StopEvent($"{kkmError}({resultCode})", true));
                            }
                        }
                        else
                        {
                            GenerateResponce(0, null);
                            CheckMark?.Invoke(this, new CheckMarkEventArgs
                            {
                                Mark = Mark.Delete,
                                Id = check.Id
                            });
                        }
                    }

                    kkmError = null;
                    check = null;
                    resultCode = 0;
                    haveCommand = false;
                    command = null;
                }
                else
                {
                    // The device is not ready, so it is re-initialised every 10 seconds.
                    try
                    {
                        LoggerHelper("ККМ не инициализирована в потоке задач");
                        Status = PrinterStatus.Init;
                        Init();
                        GetPrinterInfo();
                        LoggerHelper("ККМ инициализирована в потоке задач");

                        readyToWork = true;
                        Status = PrinterStatus.Waiting;
                    }
                    catch (KKMException e)
                    {
                        LoggerHelper($"Ошибка при инициализации: {e.ErrorDecription} ({e.ErrorCode})", true);
                        Status = PrinterStatus.Error;
                        Error = e.ErrorDecription;
                        ErrorCode = e.ErrorCode;
                        readyToWork = false;

                        if (e.ErrorCode == (int)KkmCustomError.KkkmNotFiscalised || connectionErrors.Contains(e.ErrorCode))
                        {
                            StopQueue?.Invoke(this, new StopEvent($"{e.ErrorDecription}({e.ErrorCode})", true));
                        }

                        System.Threading.Thread.Sleep(10000); // пытаться подключиться раз в 10 секунд
                    }
                }
            }
        }

        /// <summary>
        /// Открыть смену
        /// </summary>
        public async void OpenSessionKKM()
        {
            while (status == PrinterStatus.Printing)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            try
            {
                LoggerHelper("Проверка состояние смены");
                var shiftState = GetShiftState();

                if (shiftState == KkmSessionStatus.Opened)
                {
                    LoggerHelper("\tСмена уже открыта");
                    throw new Exception("Смена уже открыта");
                }
                else if (shiftState == KkmSessionStatus.Expired)
                {
                    LoggerHelper("\tСмена превысила 24 часа");
                    throw new Exception("Смена превысила 24 часа. Для продолжения закройте смену");
                }

                OpenSession();
            }
            catch (KKMException e)
            {
                LoggerHelper($"{e.ErrorDecription} ({e.ErrorCode})", true);
                Error = e.ErrorDecription;
            }
            catch (Exception e)
            {
                LoggerHelper(e.Message, true);
                Error = e.Message;
            }
        }

        /// <summary>
        /// Закрыть смену
        /// </summary>
        public async void CloseSessionKKM()
        {
            // Set before the wait, so Process takes no new task while the close is pending.
            waitForSessionClosing = true;
            while (status == PrinterStatus.Printing)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            try
            {
                LoggerHelper("Проверка состояние смены");
                if (GetShiftState() == KkmSessionStatus.Closed)
                {
                    LoggerHelper("\tНет смен для закрытия");
                    waitForSessionClosing = false;
                    return;
                }

                CheckShiftIsOpenFrom1C();
                CloseSession();
            }
            catch (KKMException e)
            {
                waitForSessionClosing = false;
                LoggerHelper($"{e.ErrorDecription} ({e.ErrorCode})", true);
                Status = PrinterStatus.Error;
                Error = e.ErrorDecription;
                ErrorCode = e.ErrorCode;

                if (connectionErrors.Contains(e.ErrorCode))
                {
                    StopQueue?.Invoke(this, new StopEvent($"{e.ErrorDecription}({e.ErrorCode})", true));
                }
            }

            waitForSessionClosing = false;
        }

        /// <summary>
        /// Печать X-отчета
        /// </summary>
        public void PrintXReport()
        {
            LoggerHelper("Печать Х-отчета");
            PrintReportWithoutCleaning();
        }

        /// <summary>
        /// Повторная печать документа из ФН по номеру
        /// </summary>
        /// <param name="checkNumber">Номер фискального документа</param>
        public void ReprintCheckByNumber(int checkNumber)
        {
            try
            {
                LoggerHelper("Печать фискального документа по номеру");
                LoggerHelper($"\tНомер документа: {checkNumber}");

                driver.setParam(LIBFPTR_PARAM_REPORT_TYPE, LIBFPTR_RT_FN_DOC_BY_NUMBER);
                driver.setParam(LIBFPTR_PARAM_DOCUMENT_NUMBER, (uint)checkNumber);
                driver.report();
                ProcessError();

                LoggerHelper("Фискальный документ распечатан");
            }
            catch (KKMException e)
            {
                LoggerHelper("Печать фискального документа по номеру: ОШИБКА", true);
                LoggerHelper($"\tКод ошибки: {e.ErrorCode}", true);
                LoggerHelper($"\tОписание ошибки: {e.ErrorDecription}", true);
            }
        }

        /// <summary>
        /// Внесение/выплата в кассу
        /// </summary>
        /// <param name="summ">сумма, знак указывает вносится или выплачивается</param>
        public void CashInOut(decimal summ)
        {
            if (summ > 0)
            {
                CashIn(summ);
            }
            else
            {
                CashOut(Math.Abs(summ));
            }
        }

        #endregion MAIN

        #region PRIVATE

        /// <summary>
        /// Initializing driver object
        /// </summary>
        private void InitDriver()
        {
            LoggerHelper("Инициализация объекта драйвера");
            Type = KkmTypeEnum.ATOL;
            LoggerHelper($"\tТип драйвера: {Type}");

            // The driver works through the UEM agent service; once it was found running, other
            // registers skip the check.
            if (!AtolAgentUEMService.ServiceStatusIsRunning)
            {
                AtolAgentUEMService.CheckStatusAgentUEMService();
            }

            LoggerHelper("\tСоздание объекта драйвера");
            driver = new Fptr();
            LoggerHelper("\tОбъект драйвера создан");

            WaitingForOperator = false;
            readyToWork = false;
            Status = PrinterStatus.Init;
            LoggerHelper("\tСтатус: " + Status.ToRuString());

            ReadPropertiesCommad = new RelayCommand(ReadProperties);
        }

        /// <summary>
        /// Установка настроек ККМ
        /// </summary>
        /// <param name="logicDeviceSettings">Текст настроек драйвера</param>
        private void SetSettings(string logicDeviceSettings)
        {
            LoggerHelper("Устанавливаем настройки ККМ");
            driver.setSettings(logicDeviceSettings);
            ProcessError();
            DeviceSettings = logicDeviceSettings;
        }

        /// <summary>
        /// Проверить состояние ККМ и если нужно отменить чек
        /// </summary>
        private void CheckCurrentStateAndCancelCheck()
        {
            LoggerHelper("Проверка статуса чека");
            QueryData(LIBFPTR_DT_RECEIPT_STATE);
            var receiptType = driver.getParamInt(LIBFPTR_PARAM_RECEIPT_TYPE);
            LoggerHelper($"\tТип открытого чека: {receiptType}");

            // A receipt left open, for example after a crash or a lost link, is cancelled so the
            // next document can be opened.
            if (receiptType != LIBFPTR_RT_CLOSED)
            {
                LoggerHelper("Отмена незакрытого чека");
                driver.cancelReceipt();
                ProcessError();
            }
        }

        /// <summary>
        /// Внесение суммы в кассу
        /// </summary>
        private void CashIn(decimal summ)
        {
            LoggerHelper("Регистрация внесения");
            LoggerHelper($"\tСумма внесения: {summ}");
            driver.setParam(LIBFPTR_PARAM_SUM, (double)summ);
            driver.cashIncome();
            ProcessError();
            LoggerHelper("Внесение выполнено");
        }

        /// <summary>
        /// Выплата наличных денежных средств из кассы
        /// </summary>
        private void CashOut(decimal summ)
        {
            LoggerHelper("Регистрация выплаты");
            LoggerHelper($"\tСумма выплаты: {summ}");
            driver.setParam(LIBFPTR_PARAM_SUM, (double)summ);
            driver.cashOutcome();
            ProcessError();
            LoggerHelper("Выплата выполнена");
        }

        #endregion PRIVATE
    }
}
