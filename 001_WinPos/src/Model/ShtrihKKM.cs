using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    /// <summary>
    /// Представление ККМ Штрих
    /// </summary>
    internal partial class ShtrihKKM : IKkm, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region OLD_KKM_TABLES

        /// <summary>
        /// Таблица типа и режима работы кассы
        /// </summary>
        private const int TableCashTypeAndMode = 1;

        #endregion OLD_KKM_TABLES

        #region DRIVER_CONSTANTS

        /// <summary>
        /// Пароль Администратора Штрих-М
        /// </summary>
        private const int SysadminPassword = 30;

        /// <summary>
        /// Таблица настроек реквизитов чека Штрих-М
        /// </summary>
        private const int TableRegionalSettings = 17;

        /// <summary>
        /// Таблица параметров функционирования ФН Штрих-М
        /// </summary>
        private const int TableFiscalStorage = 18;

        /// <summary>
        /// Таблица состояния фискализации Штрих-М
        /// </summary>
        private const int TableFiscalization = 25;

        /// <summary>
        /// Версия драйвера ККТ для Штрих
        /// </summary>
        private const string DriverMinVersion = "6.19.0.35";

        /// <summary>
        /// Номер регистра наличности в кассе
        /// </summary>
        private const int CashboxCashSumRegisterNumber = 241;

        /// <summary>
        /// Фискальный режим ФН
        /// </summary>
        private const int FNStateFiscalMode = 3;

        #endregion DRIVER_CONSTANTS

        #region PRIVATE_FIELDS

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

        /// <summary>
        /// Словарь налога и его суммы
        /// </summary>
        private Dictionary<int, decimal> taxValueSumDicttionary = new Dictionary<int, decimal>()
        {
            { (int)TaxType.WithoutTax,      decimal.Zero },
            { (int)TaxType.Tax0,            decimal.Zero },
            { (int)TaxType.Tax10,           decimal.Zero },
            { (int)TaxType.Tax010110,       decimal.Zero },
            { (int)TaxType.Tax18,           decimal.Zero },
            { (int)TaxType.Tax20,           decimal.Zero },
            { (int)TaxType.Tax118,          decimal.Zero },
            { (int)TaxType.Tax120,          decimal.Zero },
            { (int)TaxType.Tax01818,        decimal.Zero },
            { (int)TaxType.Tax01820,        decimal.Zero },
            { (int)TaxType.Tax11818,        decimal.Zero },
            { (int)TaxType.Tax11820,        decimal.Zero }
        };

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
        private DrvFRLib.DrvFR driver;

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
        /// Рассчитываемое начисление налогов
        /// </summary>
        private bool useCalculatedTax;

        /// <summary>
        /// Адрес ОФД
        /// </summary>
        private string ofdUrl;

        /// <summary>
        /// Адрес электронной почты отправителя чека
        /// </summary>
        private string emailSenderOfReceipt;

        /// <summary>
        /// Смена открыта
        /// </summary>
        private bool sessionOpened;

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
                // A null is ignored and keeps the previous value. The same applies to DevicePort
                // and DeviceFiscNumber.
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
        /// Заводской номер принтера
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
        /// Длоный номер принтера
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Настройки логического устройства драйвера в формате json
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
        /// Текущее состояние памяти ФН: 0 – ОК; 1 – осталось меньше 123 часов; 2 – осталось меньше 30 часов; 3 – сообщение в ОФД передать невозможно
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
        /// Была ли открыта смена более 24 часов назад. 24 часа отсчитываются от даты открытия текущей смены
        /// </summary>
        public bool SessionExceedLimit { get; set; }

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
        public KkmTypeEnum Type { get; set; }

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
        /// Генерировать ошибку при не валидной марке, вывести страницу-заглушку или продолжить без марки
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
                // The change is logged even when the value is null. This setter raises neither
                // PropertyChanged nor SessionCashierChanged.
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
        /// Версия ФФД поддерживаемая ФН
        /// </summary>
        public string FfdVersion
        {
            get
            {
                // The FFD version is read from the device once, then cached. An empty result is
                // read again on the next access.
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
                // The getter reads from the device and raises PropertyChanged only when the cache
                // is empty.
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

        #endregion PROPERTIES

        #region HANDLERS

        private async void ReadProperties(object obj)
        {
            ReflectionHelper();
            driver.Password = SysadminPassword;
            if (obj == null)
            {
                // When no argument is passed, the properties dialog runs on a pool thread so the
                // caller's thread is not blocked. When an argument is passed, the dialog is shown
                // synchronously.
                await System.Threading.Tasks.Task.Run(() => driver.ShowProperties());
            }
            else
            {
                driver.ShowProperties();
            }

            try
            {
                var jsonObj = string.Empty;
                GetPrinterInfo();

                driver.GetCountLD();

                // The loop runs while i <= LDCount, so it visits LDCount + 1 indices, starting at
                // 0. For example, with LDCount = 2 it reads devices 0, 1 and 2.
                for (int i = 0; i <= driver.LDCount; i++)
                {
                    ShtrihLogicDevice ld = new ShtrihLogicDevice();

                    driver.LDNumber = i;
                    driver.GetParamLD();
                    ld.ConnectionType = driver.LDConnectionType;
                    ld.ProtocolType = driver.LDProtocolType;
                    ld.ModelIndex = driver.ModelIndex;
                    ld.LDTimeout = driver.LDTimeout;
                    ld.ComNumber = driver.LDComNumber;
                    ld.BaudRate = driver.LDBaudrate;
                    ld.TCPPort = driver.LDTCPPort;
                    ld.IPAddress = driver.LDIPAddress;
                    ld.UseIPAddress = driver.LDUseIPAddress;
                    ld.EscapeIP = driver.LDEscapeIP;
                    ld.EscapePort = driver.LDEscapePort;
                    ld.EscapeTimeout = driver.LDEscapeTimeout;
                    ld.ComputerName = driver.LDComputerName;
                    ld.SysAdminPassword = driver.LDSysAdminPassword;
                    ld.LogOn = driver.LogOn;
                    ld.LogPath = driver.ComLogFile;

                    driver.Password = SysadminPassword;
                    if (driver.Connected)
                    {
                        driver.ReadSerialNumber();
                        ProcessError();
                        var serialNumber = driver.SerialNumber;

                        // Only the first connected device whose serial number matches is kept.
                        // When SerialNumber is not known yet, the first connected device is taken.
                        // If no device qualifies, jsonObj stays empty.
                        if (string.IsNullOrWhiteSpace(SerialNumber) || SerialNumber == serialNumber)
                        {
                            jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(ld);
                            break;
                        }
                    }
                }

                // Listeners are notified only when the serialized settings differ from the stored
                // ones. An empty result also counts as a change whenever settings had been stored
                // before.
                if (!String.Equals(DeviceSettings, jsonObj))
                {
                    DeviceSettingsChanged?.Invoke(this, new DeviceSettingsChangedEventArgs
                    {
                        DeviceSettings = jsonObj,
                        SerialNumber = SerialNumber
                    });
                }

                // This is assigned after the event, so a handler still sees the old DeviceSettings
                // and gets the new value through the event args.
                DeviceSettings = jsonObj;
            }
            catch (Helpers.KKMException)
            {
                // Если драйвер не может прочитать настройки из ККТ, и в этом случае ККТ вообще не работает надо останавливать очередь
                if (driver.ResultCode == -2)
                {
                    StopQueue?.Invoke(this, new StopEvent($"Нет связи", true));
                }

                LoggerHelper($"Ошибка чтении настроек: {driver.ResultCodeDescription} ({driver.ResultCode})", true);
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
        /// Событие, сигнализирующее о том, что документ распечатан(о том что документ можно фискализировать)
        /// </summary>
        public event EventHandler<FiscalEvent> FiscalaseCheck;

        /// <summary>
        /// Событие, сигнализирующее о том, что можно остановить очередь
        /// </summary>
        public event EventHandler<StopEvent> StopQueue;

        /// <summary>
        /// Событие, сигнализирующее о том, что настройки девйсов на рабочем месте изменились
        /// </summary>
        public event EventHandler<DeviceSettingsChangedEventArgs> DeviceSettingsChanged;

        /// <summary>
        /// Событие, сигнализирующее об изменении статуса смены
        /// </summary>
        public event EventHandler<SessionStatusEventArgs> SessionStatusChanged;

        /// <summary>
        /// Событие сигнализирующее о сменен кассира
        /// </summary>
        public event EventHandler<Cashier> SessionCashierChanged;

        /// <summary>
        /// Событие сигнализирующее об открытии смены из 1С
        /// </summary>
        public event EventHandler<bool> ShiftIsOpenFrom1CChanged;

        /// <summary>
        /// Вызывает при изменении свойства в объекте
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion EVENTS

        #region PUBLIC_METHODS

        /// <summary>
        /// Оповестить об изменении свойства
        /// </summary>
        /// <param name="prop">Имя свойства</param>
        public void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Получить чек
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="args">Аргументы события</param>
        public void OnCheckGet(object sender, PrinterChechResponceEventArgs args)
        {
            ReflectionHelper();
            // Clearing this releases the wait loop in Process, so check is assigned first.
            check = args.Check;
            waitingForTask = false;
        }

        /// <summary>
        /// Получить режим работы ККМ
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="args">Аргументы события</param>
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
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="args">Аргументы события</param>
        public void OnCommandGet(object sender, PrinterCommandEventArgs args)
        {
            this.command = args.Command;
            // haveCommand must be set before waitingForTask is cleared, or Process may treat the
            // task as a check.
            haveCommand = true;
            waitingForTask = false;
        }

        /// <summary>
        /// Код внутренних ошибок bcl.dll при работе с ККМ
        /// </summary>
        public int[] ConnectionErrors => connestionErrors;

        #endregion PUBLIC_METHODS

        #region PRIVATE_METHODS

        /// <summary>
        /// Initializing driver object
        /// </summary>
        private void InitDriver()
        {
            ReflectionHelper();
            LoggerHelper("Инициализация объекта драйвера");
            Type = KkmTypeEnum.SHTRIH;
            LoggerHelper($"\tТип драйвера: {Type}");

            LoggerHelper("\tСоздание объекта драйвера");
            driver = new DrvFRLib.DrvFR();
            LoggerHelper("\tОбъект драйвера создан");

            WaitingForOperator = false;
            readyToWork = false;
            Status = PrinterStatus.Init;
            LoggerHelper("\tСтатус: " + Status.ToRuString());

            ReadPropertiesCommad = new RelayCommand(ReadProperties);
        }

        #endregion PRIVATE_METHODS

        #region FIELDS

        /// <summary>
        /// Внутренние ошибки
        /// </summary>
        private int[] connestionErrors = new int[]
        {
            -8,  //Устройство не готово
            -6,  //Ошибка связи
            -5,  //Ошибка при записи байта в последовательный порт
            -4,  //Переполнение по время ожидания ответа
            -3,  //Таймаут чтения байта из порта
            -2,  //Устройство не найдено
            -1   //Неправильный номер логического устройства
        };

        /// <summary>
        /// Код ошибок ФН ККТ которые больше нельзя игнорировать. Если попалась какая-то из этих ошибок, то надо закрывать ККТ.
        /// </summary>
        private int[] criticalFNKKTErrors = new int[]
        {
            3, //Неизвестная ошибка - смотреть Доп. Описание для получения дополнительной информации.
            4, //Подана команда, не соответствующая текущему режиму работы ФН.
            5, //Неверный формат или параметр команды.
            17, //Переполнение ФН (заполнен фискальный накопитель).
            18, //Неверная дата и время.
            20, //Данные отсутствуют в буфере документа(фискальном накопителе).
            47, //Отказ ФН (неподдающаяся декодированию ошибка, если при этом ФН.- СОФД и неизвестная ошибка, то этот признак может свидетельствовать о некорректной работе ФН).
            48, //Некорректный параметр при данной настройке принтера.
            56, //Сообщение на подпись слишком длинное (фискальный признак).
            57, //Обратитесь в поддержку. Обратитесь в поддержку.
            92, //Таймаут ответа ФН.
            106, //Ошибка связи с ФН (неподдающаяся декодированию ошибка, если при этом ФН.- СОФД, то этот признак может свидетельствовать об отсутствии связи с ФН).
            113, //Фискальный накопитель. Некорректный статус
            116, //Неверный тип или формат данных.
            117, //Превышение разрешенного количества команд для работы в некорректном постфискальном режиме.
            119, //Криптопроцессор вернул ошибку - подробнее в возвращаемом коде CH_rc ("Фискальный накопитель. Ошибка криптографии на чипе" в геттере ErrorDescription)
            120, //Переполнение памяти батареи.
            123, //Окончание смены. Осталось менее 24 часов.
            194, //Время передачи данных превысило интервал ожидания
            200, //Достигнуто максимальное количество чеков коррекции
        };

        /// <summary>
        /// Результат обработки кода маркировки
        /// </summary>
        private WinPos.Model.Entities.ProcessingKMResult processingKMResult = new WinPos.Model.Entities.ProcessingKMResult();

        #endregion FIELDS

        #region CONSTRUCTORS

        /// <summary>
        /// Конструктор только для работы в ту отладке/тестах
        /// </summary>
        public ShtrihKKM()
        {
            ReflectionHelper();
            LoggerHelper("Создание новой ККМ");
            InitDriver();
        }

        /// <summary>
        /// Создает объект драйвера из файла параметров
        /// </summary>
        /// <param name="logicDeviceSettings">Настройки драйвера</param>
        /// <param name="sessionCashier">Кассир, который открыл последнюю смену на ККМ</param>
        /// <param name="shiftIsOpenFrom1C">Была ли открыта последняя смены из 1С</param>
        public ShtrihKKM(string logicDeviceSettings, Cashier sessionCashier = null, bool shiftIsOpenFrom1C = false)
        {
            ReflectionHelper();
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
                // A device that is not fiscalized shows a modal message. Link errors stop the
                // queue. Either way the object stays alive with readyToWork false, so Process
                // later retries Init.
                if (e.ErrorCode == (int)KkmCustomError.KkkmNotFiscalised)
                {
                    MessageBox.Show("ККМ не фискализирована", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                if (connestionErrors.Contains(e.ErrorCode))
                {
                    StopQueue?.Invoke(this, new StopEvent($"{e.ErrorDecription}({e.ErrorCode})", true));
                }

                readyToWork = false;
                Status = PrinterStatus.Error;
                LoggerHelper($"Ошибка при создании объекта принтера: {e.ErrorDecription} ({e.ErrorCode})", true);
            }
        }

        #endregion CONSTRUCTORS

        #region DESTRUCTORS

        /// <summary>
        /// Деструктор
        /// </summary>
        ~ShtrihKKM()
        {
            // The finalizer calls ReleaseDevice directly, without disposedValue, so an object that
            // was not disposed disconnects the driver during finalization. A driver error there
            // must not end the process.
            try
            {
                ReleaseDevice();
            }
            catch (KKMException)
            {
            }
        }

        #endregion DESTRUCTORS

        #region DISPOSE

        private bool disposedValue = false;

        /// <summary>
        /// Чистит все ресурсы, используемые текущим бъектом
        /// </summary>
        /// <param name="disposing">освободить ресурсы</param>
        protected virtual void Dispose(bool disposing)
        {
            // Release runs at most once. Later Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ReleaseDevice();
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
            ReflectionHelper();
            LoggerHelper("Инициализация");
            LoggerHelper("Установка соединения с ККТ");
            driver.Password = SysadminPassword;
            driver.Connect();
            ProcessError();
            LoggerHelper("ККТ подключена");

            LoggerHelper("Запрос статуса устройства");
            driver.Password = SysadminPassword;
            driver.FNGetStatus();
            ProcessError();

            LoggerHelper("Проверка фискализации ККТ и ФН");
            // Any FN life state other than fiscal mode (3) is reported as "not fiscalized", and
            // initialisation stops before anything else.
            if (driver.FNLifeState != FNStateFiscalMode)
            {
                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.KkkmNotFiscalised);
            }

            // The cached firmware is cleared so the Firmware getter reads it again from the newly
            // connected device.
            firmware = string.Empty;

            WaitingForOperator = !CheckCoverOpenedAndPaperPresent();

            // An unfinished check left on the device is cancelled, so every session starts with no
            // open document.
            CheckCurrentStateAndCancelCheck();

            LoggerHelper("Инициализация завершена");
        }

        /// <summary>
        /// Отключить драйвер
        /// </summary>
        public void ReleaseDevice()
        {
            ReflectionHelper();
            driver.Disconnect();
            ProcessError();
        }

        /// <summary>
        /// Получить информацию о принтере
        /// </summary>
        public void GetPrinterInfo()
        {
            ReflectionHelper();
            LoggerHelper("Получение данных от ККМ");

            LoggerHelper("Получение модели и способа подключения");
            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            ProcessError();
            DeviceModel = driver.UDescription;
            int connectionType = driver.ConnectionType;

            string connectionName = string.Empty;
            // Only COM and TCP/IP links are supported. Any other type throws
            // NotSupportedException, which is not a KKMException, so callers catching only
            // KKMException will not handle it.
            switch (connectionType)
            {
                case (int)KKM_LINK.COM:
                    connectionName = nameof(KKM_LINK.COM);
                    DevicePort = $"{connectionName}{driver.ComNumber}";
                    break;

                case (int)KKM_LINK.TCPIP:
                    connectionName = "TCP";
                    DevicePort = $"{connectionName}{driver.IPAddress}:{driver.TCPPort}";
                    break;

                default:
                    LoggerHelper($"\tККТ подключена через не поддерживаемый способ", true);
                    throw new NotSupportedException("ККТ подключена через не поддерживаемый способ");
            }

            LoggerHelper("Получение статуса кассовой смены");
            var ecrMode = driver.ECRMode;
            // ECR mode CLOSED_SESSION is the mode in which no shift is open, so it maps to Closed. Modes
            // not listed leave SessionStatus unchanged, but the event is raised anyway.
            if (ecrMode == (int)ShtrihKkmMode.CLOSED_SESSION)
            {
                SessionStatus = KkmSessionStatus.Closed;
            }
            else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
            {
                SessionStatus = KkmSessionStatus.Expired;
            }
            else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION)
            {
                SessionStatus = KkmSessionStatus.Opened;
            }
            InvokeSessionStatusEvent();

            INN = GetKKMINN();
            SerialNumber = GetSerialNumber();
            DeviceRegNumber = GetDeviceRegistrationNumber();
            DeviceFiscNumber = GetDeviceFiscalNumber();
            ofdUrl = GetOFDURL();
            OrganizationAddress = GetOrganizationAddress();
            OrganizationName = GetOrganizationName();

            LoggerHelper("Получения данных о состоянии ФН");
            driver.Password = SysadminPassword;
            driver.FNGetStatus();
            ProcessError();
            FnMemoryCritical = driver.FNWarningFlags;
            RegDate = GetRegistrationDate();
            EndDate = GetExpireDate();

            emailSenderOfReceipt = GetSenderEmailOfReceipt();

            LoggerHelper("Получение данных от ККМ завершено");
            LoggerHelper("\tМодель: " + DeviceModel);
            // Reading Firmware queries the device when the cache is empty, as it is after Init.
            LoggerHelper("\tВерсия модуля: " + Firmware);

            LoggerHelper("Получение режима начисления налога");
            // Field 14 of table 1 holds the tax mode. Non-zero means calculated tax, and zero
            // means automatic.
            useCalculatedTax = Convert.ToBoolean(ReadTableDataInt(TableCashTypeAndMode, 14));
            LoggerHelper($"Начисление налогов: {(useCalculatedTax ? "рассчитываемое" : "автоматическое")}");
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

            // The counter and the first unsent document are filled in by ref. With no backlog no
            // date is returned, and the first unsent date is cleared.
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
            ReflectionHelper();
            string kkmError = null;
            Status = PrinterStatus.Init;
            int kkmErrorCode = 0;
            int resultCode = 0;
            readyToWork = true;

            // A print left stopped, for example after a paper change, is resumed before any task
            // is taken.
            driver.GetECRStatus();
            if (driver.ECRAdvancedMode == (int)ShtrihKkmAdvancedMode.AFTER_NO_PAPER_ACTIVE)
            {
                driver.ContinuePrint();
            }

            while (true)
            {
                if (readyToWork)
                {
                    waitingForTask = true;
                    Status = PrinterStatus.Waiting;
                    CheckRequest?.Invoke(this, null);
                    // This busy-waits until OnCheckGet or OnCommandGet clears waitingForTask. It
                    // also holds while CloseSessionKKM has set waitForSessionClosing, so a new
                    // task never starts in the middle of a shift close.
                    while (waitingForTask || waitForSessionClosing)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    // haveCommand decides the branch. Without a command, check is expected to have
                    // been set by OnCheckGet.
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
                            // Any exception, not only KKMException, is mapped to
                            // DriverCommonError. The loop therefore keeps running and still
                            // reports and deletes the task.
                            resultCode = ProcessCheck(check, true, true);
                            // FiscalaseCheck is raised only when ProcessCheck returns without
                            // throwing, and that includes a non-zero result code.
                            FiscalaseCheck?.Invoke(this, new FiscalEvent { CheckId = check.Id });
                        }
                        catch (Exception e)
                        {
                            resultCode = (int)KkmCustomError.DriverCommonError;
                            LoggerHelper(e.Message, true);
                        }

                        if (resultCode != 0)
                        {
                            kkmErrorCode = resultCode;
                            // Codes defined in KkmCustomError get their enum description. Any
                            // other code is taken to be a driver code, so the driver's last
                            // description is used.
                            if (System.Enum.IsDefined(typeof(KkmCustomError), resultCode))
                            {
                                kkmError = ((KkmCustomError)resultCode).ToDescription();
                            }
                            else
                            {
                                kkmError = driver.ResultCodeDescription;
                            }

                            GenerateResponce(kkmErrorCode, kkmError);
                            // The task is marked deleted on failure as well as on success, so a
                            // failed check is not retried from the queue.
                            CheckMark?.Invoke(this, new CheckMarkEventArgs
                            {
                                Mark = Mark.Delete,
                                Id = check.Id
                            });
                            // The queue is stopped on link errors and on the listed FN errors.
                            // Other failures only fail the current check.
                            if (connestionErrors.Contains(resultCode) || criticalFNKKTErrors.Contains(resultCode))
                            {
                                StopQueue?.Invoke(this, new StopEvent($"{driver.ResultCodeDescription}({driver.ResultCode})", true));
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

                    // Per-task state is reset so the next iteration does not reuse a stale check
                    // or command.
                    kkmError = null;
                    check = null;
                    kkmErrorCode = 0;
                    resultCode = 0;
                    haveCommand = false;
                    command = null;
                }
                else
                {
                    // The device is not ready, so it is re-initialised. On a KKMException the loop
                    // sleeps 10 s and tries again, indefinitely.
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
                        LoggerHelper("Ошибка при инициализации: " + e.ErrorDecription, true);
                        Status = PrinterStatus.Error;
                        Error = driver.ResultCodeDescription;
                        ErrorCode = driver.ResultCode;
                        readyToWork = false;

                        if (e.ErrorCode == (int)KkmCustomError.KkkmNotFiscalised)
                        {
                            Error = "ККМ не фискализирована";
                            ErrorCode = (int)KkmCustomError.KkkmNotFiscalised;
                            LoggerHelper($"Ошибка: {e.ErrorDecription} ({e.ErrorCode})", true);
                            MessageBox.Show("ККМ не фискализирована", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);

                            // The null check is redundant with ?. and has no effect on behaviour.
                            if (StopQueue != null)
                            {
                                StopQueue?.Invoke(this, new StopEvent($"{e.ErrorDecription}({e.ErrorCode})", true));
                            }
                        }

                        if (connestionErrors.Contains(e.ErrorCode) && StopQueue != null)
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
            ReflectionHelper();
            // This waits until the current print finishes, so the shift command does not overlap a
            // check that is being printed.
            while (status == PrinterStatus.Printing)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            try
            {
                LoggerHelper("Проверка состояние смены");
                driver.Password = SysadminPassword;
                driver.GetECRStatus();

                ProcessError();

                if (driver.ECRMode == (int)ShtrihKkmMode.OPEN_SESSION)
                {
                    LoggerHelper("\tСмена уже открыта");
                    // Opening is refused when a shift is already open or has passed 24 h. The
                    // message lands in Error, and nothing is thrown to the caller.
                    throw new Exception("Смена уже открыта");
                }
                else if (driver.ECRMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
                {
                    LoggerHelper("\tСмена превысила 24 часа");
                    throw new Exception("Смена превысила 24 часа. Для продолжения закройте смену");
                }

                OpenSession();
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
            ReflectionHelper();

            // Setting this before the wait keeps Process from picking up a new task while the
            // close is pending.
            waitForSessionClosing = true;
            while (status == PrinterStatus.Printing)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            try
            {
                LoggerHelper("Проверка состояние смены");
                driver.Password = SysadminPassword;
                driver.GetECRStatus();

                ProcessError();

                // Mode CLOSED_SESSION means no shift is open, so there is nothing to close. The flag is
                // cleared before the early return.
                if (driver.ECRMode == (int)ShtrihKkmMode.CLOSED_SESSION)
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
                LoggerHelper(e.ErrorDecription, true);
                if (e.ErrorCode == (int)KkmCustomError.ExpiredSessionMore24hours)
                {
                    Status = PrinterStatus.Error;
                    Error = e.ErrorDecription;
                    ErrorCode = e.ErrorCode;
                }

                if (e.ErrorCode == (int)KkmCustomError.ConnectionIsLost)
                {
                    StopQueue?.Invoke(this, new StopEvent($"{e.ErrorDecription}({e.ErrorCode})", true));
                }
            }

            // This is reached after success or after a caught KKMException. Any other exception
            // type leaves the flag set, which blocks the task loop.
            waitForSessionClosing = false;
        }

        /// <summary>
        /// Печать X-отчета
        /// </summary>
        public void PrintXReport()
        {
            ReflectionHelper();
            // The X-report prints totals without clearing them, unlike the shift-closing report.
            LoggerHelper("Печать Х-отчета");
            PrintReportWithoutCleaning();
        }

        /// <summary>
        /// Повторняя печать чека по номеру
        /// </summary>
        /// <param name="checkNumber">№ текщего фискального документа</param>
        public void ReprintCheckByNumber(int checkNumber)
        {
            ReflectionHelper();

            try
            {
                LoggerHelper("Печать фискального документа по номеру");
                LoggerHelper($"\tНомер документа: {checkNumber}");

                driver.Password = SysadminPassword;
                // The number is the FN document number. A failure is only logged and never reaches
                // the caller.
                driver.DocumentNumber = checkNumber;
                driver.FNPrintDocument();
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
        /// Внесение/выплати в кассу
        /// </summary>
        /// <param name="summ">сумма, знак указывает вносится или выплачивается</param>
        public void CashInOut(decimal summ)
        {
            ReflectionHelper();

            // A zero amount goes to CashOut with 0.
            if (summ > 0)
            {
                CashIn(summ);
            }
            else
            {
                // Math.Abs turns a negative amount into a positive payout. For example, -500
                // becomes CashOut(500).
                CashOut(Math.Abs(summ));
            }
        }

        /// <summary>
        /// Проверка состояния после выполнения команд, связанный с ФН. Проверка работы связи которая проверяется на наличии ошибки
        /// "Устройство не найдено“ В ЭТОТ ПРОМЕЖУТОК К ФН НУЖНО НЕ ОБРАЩАТЬСЯ Как только связь была восстановлена, ККТ уходит в единственный режим,
        /// поэтому нужно удостовериться, что, выключить долги ККТ, осуществить печать документа и организовать связь с ними уже на месте
        /// </summary>
        public void AfterFnOperationStateCheck()
        {
            // The loop allows up to 4 passes, i = 0..3. Each pass checks the last result and, on a
            // link error, re-initialises the device. Errors that are not link errors are rethrown
            // at once.
            for (int i = 0; i <= 3; i++)
            {
                try
                {
                    ProcessError();
                    break;
                }
                catch (KKMException ex)
                {
                    if (!connestionErrors.Contains(ex.ErrorCode))
                    {
                        // "throw ex" resets the exception's stack trace to this line.
                        throw ex;
                    }
                }

                try
                {
                    LoggerHelper("Попытка восстановить связь");
                    Status = PrinterStatus.Init;
                    Init();
                    GetPrinterInfo();
                    LoggerHelper("Связь восстановлена");

                    readyToWork = true;
                    // The status is set back to Printing because the caller is still in the middle
                    // of an FN operation.
                    Status = PrinterStatus.Printing; // Что бы highlight кнопок вернулся к состоянию Printing
                }
                catch (KKMException e)
                {
                    LoggerHelper("Ошибка при инициализации: " + e.ErrorDecription, true);
                    Status = PrinterStatus.Error;
                    Error = driver.ErrorDescription;
                    ErrorCode = driver.ErrorCode;
                    readyToWork = false;

                    // There is a 1 s pause between reconnection attempts. After the last pass the
                    // link error goes to the caller.
                    if (i == 3)
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }

                break;
            }
        }

        #endregion MAIN

        #region PRIVATE

        /// <summary>
        /// Проверить состояние ККМ и если нужно сбросить чек
        /// </summary>
        private void CheckCurrentStateAndCancelCheck()
        {
            LoggerHelper("Проверка статуса чека");
            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            ProcessError();
            int ecrAdvanceMode = driver.ECRAdvancedMode;
            int ecrMode = driver.ECRMode;

            // Подрежим
            LoggerHelper($"\tРежим ККМ: {ecrMode} ({driver.ECRModeDescription})");
            LoggerHelper($"\tПодрежим: {ecrAdvanceMode} ({driver.ECRAdvancedModeDescription})");
            if (ecrAdvanceMode == (int)ShtrihKkmAdvancedMode.AFTER_NO_PAPER_ACTIVE)
            {
                LoggerHelper("Выполняем команду \"Продолжить печать\" ");
                driver.ContinuePrint();
            }

            // This cancels a receipt left open, for example after a crash or a lost link. Without
            // it, the next check would fail.
            if (ecrMode == (int)ShtrihKkmMode.HAVE_OPEN_DOCUMENT) // Если чек не закрыт
            {
                driver.SysAdminCancelCheck();
                ProcessError();
            }
        }

        /// <summary>
        /// Проверка сменен ли открыта
        /// </summary>
        private void WhetherSessionOpened()
        {
            LoggerHelper("Получить параметры текущей смены");
            driver.Password = SysadminPassword;
            driver.FNGetCurrentSessionParams();
            ProcessError();
            // FNSessionState is non-zero while the FN reports an open shift.
            sessionOpened = Convert.ToBoolean(driver.FNSessionState);

            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            ProcessError();
            if (driver.ECRMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
            {
                SessionStatus = KkmSessionStatus.Expired;
            }
            else
            {
                // The FN session state value is cast straight to KkmSessionStatus, so the enum's
                // numeric values must match the driver's values.
                SessionStatus = (KkmSessionStatus)driver.FNSessionState;
            }

            LoggerHelper("\tСостояние смены: " + SessionStatus.ToDescription());

            InvokeSessionStatusEvent();
        }

        /// <summary>
        /// Установка настроек ККМ
        /// </summary>
        /// <param name="logicDeviceSettings">Настройки в формата json</param>
        private void SetSettings(string logicDeviceSettings)
        {
            ReflectionHelper();
            LoggerHelper("Устанавливаем настройки ККМ");
            // A fresh logical device number is requested, and the stored parameters are written to
            // it and made active. SetParamLD must come before SetActiveLD.
            ShtrihLogicDevice logicDevice = Newtonsoft.Json.JsonConvert.DeserializeObject<ShtrihLogicDevice>(logicDeviceSettings);

            // Поиск свободного индекса
            driver.GetFreeLDNumber();

            driver.LDConnectionType = logicDevice.ConnectionType;
            driver.LDProtocolType = logicDevice.ProtocolType;
            driver.ModelIndex = logicDevice.ModelIndex;
            driver.LDTimeout = logicDevice.LDTimeout;
            driver.LDComNumber = logicDevice.ComNumber;
            driver.LDBaudrate = logicDevice.BaudRate;
            driver.LDTCPPort = logicDevice.TCPPort;
            driver.LDIPAddress = logicDevice.IPAddress;
            driver.LDUseIPAddress = logicDevice.UseIPAddress;
            driver.LDEscapeIP = logicDevice.EscapeIP;
            driver.LDEscapePort = logicDevice.EscapePort;
            driver.LDEscapeTimeout = logicDevice.EscapeTimeout;
            driver.LDComputerName = logicDevice.ComputerName;
            driver.LDSysAdminPassword = logicDevice.SysAdminPassword;
            driver.LogOn = logicDevice.LogOn;
            driver.ComLogFile = logicDevice.LogPath;

            driver.SetParamLD();

            driver.SetActiveLD();
        }

        /// <summary>
        /// Внесение суммы в кассу
        /// </summary>
        /// <param name="summ">Сумма для внесения</param>
        private void CashIn(decimal summ)
        {
            LoggerHelper("Регистрация внесения");
            LoggerHelper($"\tСумма внесения: {summ}");
            driver.Password = SysadminPassword;
            driver.Summ1 = summ;
            driver.CashIncome();
            ProcessError();
            LoggerHelper("Внесение выполнено");
        }

        #endregion PRIVATE
    }
}
