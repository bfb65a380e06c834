/*
 * Drives a fiscal cash register through the KKTDrvLib driver object: each device helper sets the
 * driver's password and input properties, runs one driver command, then calls ProcessError, which
 * returns, waits for printing to end, or throws KKMException. Higher-level steps are built from
 * these helpers. Session checks close and reopen shifts. Report builders read the last fiscal
 * document and the shift counters back into a CheckResponce or an anonymous result. Tag setters
 * write cashier, agent, supplier and e-mail data into the document being formed. The device
 * methods share one driver instance, so its output properties are valid only until the next
 * command overwrites them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using KKTDrvLib;
using log4net;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Выплата наличных денежных средств из кассы с указанием суммы выплаты
        /// </summary>
        /// <param name="summ">Сумма выплаты</param>
        private void CashOut(Decimal summ)
        {
            LoggerHelper("Регистрация выплаты");
            LoggerHelper($"\tСумма выплаты: {summ}");

            // The payout runs under the sysadmin password, and ProcessError throws on a device
            // error, so the closing log line is reached only when the device accepted the payout.
            driver.Password = SysadminPassword;
            driver.Summ1 = summ;

            driver.CashOutcome();
            this.ProcessError();
            
            LoggerHelper("Выплата выполнена");
        }

        /// <summary>
        /// Получить количество чеков за смену
        /// </summary>
        /// <returns>Кол-во чеков</returns>
        private int GetCountCheckPerShift()
        {
            LoggerHelper("Получить количество чеков за смену");

            driver.Password = SysadminPassword;
            driver.FNGetCurrentSessionParams();

            // ReceiptNumber is read only after ProcessError, so a failed session query throws
            // instead of returning a stale count.
            this.ProcessError();
            int checkPerShift = driver.ReceiptNumber;
            LoggerHelper($"\tКол-во чеков: {checkPerShift}");

            return checkPerShift;
        }

        /// <summary>
        /// Проверка кассообвротов
        /// </summary>
        private void CheckCashChange()
        {
            LoggerHelper("Проверка статуса кассовой смены");

            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            
            this.ProcessError();
            // ECRMode can be trusted here because ProcessError above has already thrown if the
            // status query failed.
            int ecrMode = driver.ECRMode;

            /* Режим кассы
             * 2 - Открытая смена, 24 часа не кончились
             * 3 - Открытая смена, 24 часа кончились
             */
            switch (ecrMode)
            {
                case (int)ShtrihKkmMode.OPEN_SESSION:
                    // A shift still inside its 24 hours is rotated only when count-based closing
                    // is on and the receipts already issued reach the threshold. For example, a
                    // threshold of 500 with 500 receipts closes the shift and reopens it. The &
                    // operator does not short-circuit, so the receipt count is read from the
                    // device even when the flag is off.
                    if (this.IsCountCheckToCloseShift & this.GetCountCheckPerShift() >= this.CountCheckToCloseShift)
                    {
                        // This throws before anything is closed when the shift belongs to 1C, so
                        // the device is left as it was.
                        this.CheckShiftIsOpenFrom1C();

                        this.CloseSession();

                        // The reopened shift takes the cashier of the current check if there is
                        // one. CloseSession has just cleared SessionCashier, so without a check
                        // cashier the new shift opens with no cashier tags.
                        if (this.check != null && this.check.Cashier != null)
                        {
                            this.SessionCashier = this.check.Cashier;
                        }

                        this.OpenSession();
                    }
                    // An open shift that has not expired never reaches the OpenSession at the end,
                    // whether or not it was rotated.
                    return;
                // An expired shift is closed here, and the break lets control fall through to the
                // shared reopen below.
                case (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED:
                    LoggerHelper("\tСмена превысила 24 часа");

                    this.CheckShiftIsOpenFrom1C();

                    this.CloseSession();
                    break;
            }

            // Reached for the expired case and for every other mode, such as a closed shift, so
            // each of these paths ends with a new shift being opened.
            if (this.check != null && this.check.Cashier != null)
            {
                this.SessionCashier = this.check.Cashier;
            }

            this.OpenSession();
        }

        /// <summary>
        /// Проверка, открыта ли смена средствами 1С
        /// </summary>
        private void CheckShiftIsOpenFrom1C()
        {
            // This guards both automatic closes in CheckCashChange. When the shift was opened from
            // 1C, the closing wait flag is cleared and ShiftIsOpenFrom1CError is thrown, so the
            // caller's close and reopen never run.
            if (this.ShiftIsOpenFrom1C)
            {
                this.waitForSessionClosing = false;

                LoggerHelper("\tСмена открыта через 1С");

                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.ShiftIsOpenFrom1CError);
            }
        }

        /// <summary>
        /// Получение данных чека
        /// </summary>
        /// <param name="responce"></param>
        private void GetCheckResponseData(ref CheckResponce responce)
        {
            // Up to four attempts are made. Only KKMException leads to another attempt, including
            // the one thrown below for a rejected document type. Any other exception leaves the
            // method at once.
            int tryCount = 4;
            for (int i = 0; i < tryCount; i++)
            {
                try
                {
                    LoggerHelper("Начало работы с ФН");

                    driver.Password = SysadminPassword;
                    // The FN status reports the number of the last fiscal document, which is then
                    // looked up to fill the response.
                    driver.FNGetStatus();

                    this.ProcessError();

                    int documentNumber = driver.DocumentNumber;
                    LoggerHelper($"\tНомер документа для поиска: {driver.DocumentNumber}");

                    driver.Password = SysadminPassword;
                    // The number read from the status is written back as the search key for
                    // FNFindDocument.
                    driver.DocumentNumber = documentNumber;

                    LoggerHelper("Получение данных документа из ФН");
                    driver.FNFindDocument();

                    this.ProcessError();

                    // Only these document types are accepted. Any other type is reported as not
                    // delivered, and the catch below turns that into another attempt.
                    int[] allowDocTypes = { 3, 4, 31 };
                    if (!allowDocTypes.Contains(driver.DocumentType))
                    {
                        LoggerHelper($"Invalid document type: document type = {driver.DocumentType}", true);
                        throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.DocumentNotDeliveredToOFD);
                    }

                    // The sum, fiscal sign and document number come from the document just found.
                    responce.Sum = driver.Summ1;
                    responce.FiscalId = driver.FiscalSignAsString;
                    responce.DocumentNumber = driver.DocumentNumber.ToString();

                    var date = driver.Date;
                    var time = driver.Time;
                    // Date and time come from separate driver properties. The date part of one and
                    // the time-of-day part of the other are joined into the yyyy-MM-ddTHH:mm:ss
                    // text.
                    responce.Time = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second).ToString("yyyy-MM-ddTHH:mm:ss");

                    LoggerHelper($"\tНомер чека: {responce.DocumentNumber}");
                    LoggerHelper($"\tФискальный признак: {responce.FiscalId}");
                    LoggerHelper($"\tДата и время формирования документа: {responce.Time}");

                    LoggerHelper("Получение данных смены из ФН");
                    driver.Password = SysadminPassword;
                    // This second query overwrites the driver outputs with shift data, so the
                    // document fields must be copied before it runs.
                    driver.FNGetCurrentSessionParams();

                    this.ProcessError();
                    responce.Session = driver.SessionNumber.ToString();
                    responce.SessionCheck = driver.ReceiptNumber.ToString();

                    LoggerHelper($"\tНомер смены: {responce.Session}");
                    LoggerHelper($"\tНомер чека в смене: {responce.SessionCheck}");

                    // Casher is filled only when the current check has a non-empty cashier name;
                    // otherwise it keeps whatever the caller set.
                    if (this.check != null && this.check.Cashier != null && !string.IsNullOrEmpty(this.check.Cashier.Name))
                    {
                        responce.Casher = this.check.Cashier.Name;
                    }

                    responce.OfdUrl = this.ofdUrl;
                }
                catch (KKMException)
                {
                    // Fields already copied during a failed attempt stay in the response until the
                    // next attempt overwrites them.
                    DravaNoKKM.Logger.Error("Ошибка получения данных: Данные не доставлены");

                    continue;
                }

                // Reached only when an attempt finishes without an exception.
                return;
            }

            // All four attempts failed with KKMException.
            throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.DocumentNotDeliveredToOFD);
        }

        /// <summary>
        /// Генерация отчета о задаче
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorDesc"></param>
        private void GenerateResponce(int errorCode = 0, string errorDesc = null)
        {
            LoggerHelper("Создание отчета о задаче");

            // The device identity fields are copied from this object's properties. check.Id
            // requires the current check to be set.
            var responce =
                new CheckResponce
                {
                    Id = check.Id,
                    Inn = this.INN,
                    SerialNumber = this.SerialNumber,
                    RegNumber = this.DeviceRegNumber,
                    DriveId = this.DeviceFiscNumber,
                    Organisation = this.OrganizationName,
                    OrganisationAddress = this.OrganizationAddress
                };

            // A non-zero code means the task failed, so no document data is read from the device.
            if (errorCode != 0)
            {
                // Codes of -10000 and below are mapped through the KkmCustomError enum, and the
                // enum's description replaces any errorDesc passed in. Other codes keep the
                // caller's text; for example, code 50 with text X gives "X (50)".
                if (errorCode <= -10000)
                {
                    errorDesc = ((KkmCustomError)errorCode).ToDescription();
                }

                responce.ErrorDescription = $"{errorDesc} ({errorCode})";

                // On this path the response is passed to the event args' constructor and is also
                // assigned to their Data property.
                CheckResponce?.Invoke(this, new ServerCheckResponceEventArgs(responce) { Data = responce });
            }
            else
            {
                try
                {
                    // A zero code means the check is treated as fiscalized, so the document and
                    // shift data are read back before the event is raised.
                    this.GetCheckResponseData(ref responce);

                    LoggerHelper("Отчет о задаче сформирован");

                    this.CheckResponce?.Invoke(this, new ServerCheckResponceEventArgs(responce));
                }
                catch (Exception ex)
                {
                    var mess = string.Empty;
                    // The type is compared exactly. Only a plain KKMException adds its description
                    // and code to the text; any other exception, subclasses included, adds only
                    // its Message.
                    if (ex.GetType() == typeof(KKMException))
                    {
                        responce.ErrorDescription = mess = $"Чек фискализирован, возникла ошибка при создании отчета. Ошибка:{((KKMException)ex).ErrorDecription}({((KKMException)ex).ErrorCode})";
                    }
                    else
                    {
                        responce.ErrorDescription = mess = "Чек фискализирован, возникла ошибка при создании отчета. Ошибка:" + ex.Message;
                    }

                    LoggerHelper(mess, true);

                    // The event is still raised with ErrorDescription set, so listeners get a
                    // response for the task even when reading it back failed.
                    this.CheckResponce?.Invoke(this, new ServerCheckResponceEventArgs(responce));
                }
            }
        }

        /// <summary>
        /// Обработка телефонов (Т1073,1074,1075)
        /// </summary>
        /// <param name="phones"></param>
        private void SetPhoneInChildTag(int tag, List<string> phones)
        {
            // A single entry holding a comma-separated string is split in place, which changes the
            // caller's list. For example, one entry "a,b" becomes two entries, "a" and "b". Split
            // does not trim, so a space after a comma stays in the number.
            if (phones.Count == 1)
            {
                if (phones.ElementAt(0).Contains(","))
                {
                    var phonesStr = phones.ElementAt(0).Split(',');
                    phones.Clear();

                    foreach (var item in phonesStr)
                    {
                        phones.Add(item);
                    }
                }
            }

            foreach (var item in phones)
            {
                LoggerHelper("\t" + item);

                // Passing true sends each number through FNAddTag, which adds it to the composite
                // tag the caller opened with FNBeginSTLVTag.
                this.SetTagValue(tag, item, true);
            }
        }

        /// <summary>
        /// Обработка телефонов (Т1073,1074,1075) не в дочернем теге
        /// </summary>
        /// <param name="phones"></param>
        private void SetPhoneInTag(int tag, List<string> phones)
        {
            foreach (var item in phones)
            {
                LoggerHelper("\t" + item);

                // Each number is sent as its own document-level tag through FNSendTag, and the
                // list is used as given, with no comma splitting.
                this.SetTagValue(tag, item);
            }
        }

        /// <summary>
        /// Формат строки для вывода первой суммы со скидкой
        /// </summary>
        /// <param name="value">Сумму</param>
        /// <returns>Отформатированная строка</returns>
        private string DiscountLine(decimal value)
        {
            ReflectionHelper();

            string leftPart = "Скидка: ";
            string rightPart = " руб.";
            string stringValue = value.ToString();

            // Spaces fill the middle so the amount and currency end at the right edge of the line.
            // For example, a 32-character line with "150.00" gives 32 - 8 - 6 - 5 = 13 spaces.
            // value.ToString follows the current culture, so the decimal separator can differ.
            int fillLength = this.GetLineLength() - leftPart.Length - stringValue.Length - rightPart.Length;
            string middlePart = new string(' ', fillLength);

            return string.Concat(leftPart, middlePart, stringValue, rightPart);
        }

        /// <summary>
        /// Генерация отчета о чеке
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorDesc"></param>
        /// <returns></returns>
        private object GenerateResponceCheck(int errorCode = 0, string errorDesc = null)
        {
            ReflectionHelper();
            LoggerHelper("Создание отчета о чеке");
            
            // A failure code returns an object holding only errorDescription, built as in
            // GenerateResponce, and the device is not queried.
            if (errorCode != 0)
            {
                if (errorCode <= -10000)
                {
                    errorDesc = ((KkmCustomError)errorCode).ToDescription();
                }

                return new
                {
                    errorDescription = $"{errorDesc} ({errorCode})"
                };
            }
            
            object result;

            try
            {
                var responce = new CheckResponce();
                // A blank response is enough here because only the document and shift fields are
                // used.
                GetCheckResponseData(ref responce);

                // DocumentNumber and Session are strings built from driver integers and parsed
                // back here. A parse failure is caught below like a device error.
                result = new
                {
                    numberFN = int.Parse(responce.DocumentNumber),
                    sessionNumber = int.Parse(responce.Session),
                    docFiscalSign = responce.FiscalId,
                    fnsWebSite = KkmConstants.AddressSiteInspections
                };
                
            }
            catch (Exception ex)
            {
                errorDesc = "Чек фискализирован, возникла ошибка при создании отчета. Ошибка: ";

                // Every failure here still returns an object holding only errorDescription, so
                // callers tell success from failure by which property the result has.
                if (ex.GetType() == typeof(KKMException))
                {
                    errorDesc = $"{errorDesc}{((KKMException)ex).ErrorDecription}({((KKMException)ex).ErrorCode})";
                }
                else
                {
                    errorDesc += ex.Message;
                }

                LoggerHelper(errorDesc, true);

                result = new
                {
                    errorDescription = errorDesc
                };

                return result;
            }

            return result;
        }

        /// <summary>
        /// Печать X-отчета 
        /// </summary>
        private void PrintReportWithoutCleaning()
        {
            // The device state is checked by CheckCurrentStateAndCancelCheck before the report
            // command is sent.
            CheckCurrentStateAndCancelCheck();

            driver.Password = SysadminPassword;
            driver.PrintReportWithoutCleaning();

            ProcessError();

            LoggerHelper("Отчет напечатан");
        }

        private void ReflectionHelper()
        {
        }

        /// <summary>
        /// Записать данные в лог
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="isError">Если ошибка - true</param>
        private void LoggerHelper(string data, bool isError = false)
        {
            // Messages go to the static Logger that every instance shares; isError selects the
            // Error level, and Info is used otherwise.
            if (isError)
            {
                DravaNoKKM.Logger.Error(data);
            }
            else
            {
                DravaNoKKM.Logger.Info(data);
            }
        }

        /// <summary>
        /// Получить задачу из команды
        /// </summary>
        /// <param name="command">Команда</param>
        /// <returns>Задача</returns>
        private Check CommandCashierToCheckCashier(Command command)
        {
            // Builds a Check that carries only the command's cashier name and INN, so the
            // command's cashier can be passed to methods that take a Check, such as SetCashier.
            return new Check() { Cashier = new Cashier { Name = command.Cashier, Inn = command.CashierVATIN } };
        }

        private void InvokeSessionStatusEvent()
        {
            // Raises the event with the current SessionStatus; OpenSession and CloseSession set
            // the status before calling this.
            this.SessionStatusChanged?.Invoke(this, new SessionStatusEventArgs { Status = this.SessionStatus });
        }

        /// <summary>
        /// Получить версию прошивки
        /// </summary>
        /// <returns>Версия</returns>
        private string GetFirmware()
        {
            // The firmware version is one of the outputs of the full status query and is returned
            // as the driver reports it.
            driver.GetECRStatus();
            return driver.ECRSoftVersion;
        }

        /// <summary>
        /// Внесение наличных в кассу, если нужно
        /// </summary>
        /// <param name="checkIncomeValue"></param>
        private void CashIncomeIfNeed(decimal checkIncomeValue)
        {
            ReflectionHelper();

            LoggerHelper("Проверка наличности в кассе");

            driver.Password = SysadminPassword;
            driver.RegisterNumber = CashboxCashSumRegisterNumber;

            // GetCashReg's return value is checked directly instead of through ProcessError. A
            // failed read is logged and the deposit is skipped, with no exception.
            int result = driver.GetCashReg();

            if (result != 0)
            {
                LoggerHelper("Не удалось получить значение денежного регистра 241 (Наличность в кассе)", true);
                return;
            }

            // Only the shortfall is deposited. For example, a check needing 1000 with 300 in the
            // drawer deposits 700; with 1000 or more in the drawer, nothing is deposited.
            decimal cashIncomeValue = checkIncomeValue - driver.ContentsOfCashRegister;

            if (cashIncomeValue > 0)
            {
                this.CashIn(cashIncomeValue);
            }
        }

        /// <summary>
        /// Установка номера отдела (направления)
        /// Применяется, если отдел не указан в конкретной позиции товара (услуги).
        /// Если не указан здесь и в позиции, то будет использоваться отдел, указанный в команде.
        /// В случае указания номера отдела, который нет в ККТ, возникнет ошибка.
        /// В случае использования драйвера ККТ Штрих, при печати команда игнорируется.
        /// </summary>
        /// <param name="position"></param>
        private void SetPositionDepartment(Position position)
        {
            // The value starts as the configured Department, or 0 when none is set.
            int departmentNumber = this.Department.HasValue ? this.Department.Value : 0;

            // Отправляется всегда, т.к. в Штрихе отдел:int варьируется от 1 до 15, а в РР Электро от 0 до 16.

            if (this.command != null)
            {
                // While a command is being processed, the position's own department replaces the
                // configured one, and a non-positive value becomes 0. The configured Department is
                // not used in that case.
                departmentNumber = position.Department > 0 ? position.Department : 0;
            }
                
            LoggerHelper($"\tОтдел: {departmentNumber}");
            // The department is written on every call, including 0, so a value left over from the
            // previous position does not carry over.
            driver.Department = departmentNumber;
        }

        /// <summary>
        /// Обработка ошибок
        /// </summary>
        private void ProcessError()
        {
            // The Status, Error and ErrorCode notifications are raised on every call, before the
            // result is checked, so bound views refresh even on success.
            RaisePropertyChanged("Status");
            RaisePropertyChanged("Error");
            RaisePropertyChanged("ErrorCode");

            // Zero means success. Because driver commands in this class are followed by this call,
            // code after it can assume the command worked.
            if (driver.ResultCode == 0)
                return;

            // For result code 80, the device is polled every 100 ms until its submode is no longer
            // PRINT, and the method then returns without an exception. Polling continues for as
            // long as the device stays in that submode.
            if (driver.ResultCode == 80)
            {
                while (true)
                {
                    driver.GetShortECRStatus();

                    if (driver.ECRAdvancedMode != (int)ShtrihKkmAdvancedMode.PRINT)
                        return;

                    Thread.Sleep(100);
                }
            }
            else
            {
                // Any other code sets the printer status to Error, stores the driver's description
                // and throws a KKMException that carries the code and text.
                Status = PrinterStatus.Error;
                Error = driver.ResultCodeDescription;
                throw new KKMException(driver.ResultCode, driver.ResultCodeDescription);
            }
        }

        /// <summary>
        /// Проверка состояния фискального регистратора
        /// </summary>
        /// <returns></returns>
        private bool CheckCoverOpenedAndPaperPresent()
        {
            // One short status query supplies both the lid sensor and the submode.
            driver.GetShortECRStatus();
            this.ProcessError();

            bool kktCoverOpened = driver.LidPositionSensor;
            bool noPaper = new[] { (int)ShtrihKkmAdvancedMode.NO_PAPER_PASSIVE, (int)ShtrihKkmAdvancedMode.NO_PAPER_ACTIVE }.Contains(driver.ECRAdvancedMode);

            // Returns true only when the lid is closed and the submode is neither of the two
            // no-paper states.
            return !kktCoverOpened && !noPaper;
        }

        private void ReadTable(int tableNumber, int fieldNumber)
        {
            ReflectionHelper();

            driver.Password = SysadminPassword;
            driver.TableNumber = tableNumber;
            // Only row 1 is read, so callers choose just the table and the field.
            driver.RowNumber = 1;
            driver.FieldNumber = fieldNumber;
            driver.ReadTable();

            this.ProcessError();
        }

        /// <summary>
        /// Считать таблицу
        /// </summary>
        /// <param name="tableNumber">Номер таблицы</param>
        /// <param name="fieldNumber">Номер поля</param>
        /// <returns>Табличное значение</returns>
        private string ReadTableData(int tableNumber, int fieldNumber)
        {
            ReadTable(tableNumber, fieldNumber);
            
            // The string and integer readers share ReadTable and differ only in which driver
            // output they return.
            return driver.ValueOfFieldString;
        }

        /// <summary>
        /// Считать таблицу
        /// </summary>
        /// <param name="tableNumber">Номер таблицы</param>
        /// <param name="fieldNumber">Номер поля</param>
        /// <returns>Табличное значение</returns>
        private int ReadTableDataInt(int tableNumber, int fieldNumber)
        {
            ReadTable(tableNumber, fieldNumber);

            return driver.ValueOfFieldInteger;
        }

        /// <summary>
        /// Записать таблицу
        /// </summary>
        /// <param name="tableNumber">Номер таблицы</param>
        /// <param name="fieldNumber">Номер поля</param>
        /// <param name="value">Новое значение</param>
        private void WriteTableDataInt(int tableNumber, int fieldNumber, int value)
        {
            driver.Password = SysadminPassword;
            driver.TableNumber = tableNumber;
            // Writes to row 1 only, the same row ReadTable reads.
            driver.RowNumber = 1;
            driver.FieldNumber = fieldNumber;
            driver.ValueOfFieldInteger = value;
            driver.WriteTable();

            this.ProcessError();
        }

        /// <summary>
        /// Получает режим налогообложения 
        /// </summary>
        /// <param name="workModeRawData"></param>
        /// <param name="dataEncryption"></param>
        /// <param name="offlineMode"></param>
        /// <param name="automaticMode"></param>
        /// <param name="serviceSign"></param>
        /// <param name="bsoSign"></param>
        /// <param name="calcOnlineSign"></param>
        /// <param name="isCateringServices"></param>
        /// <param name="isWholesaleTrade"></param>
        private void GetWorkModeInfo(int workModeRawData, ref bool dataEncryption, ref bool offlineMode, ref bool automaticMode, ref bool serviceSign, ref bool bsoSign,
                                     ref bool calcOnlineSign, ref bool isCateringServices, ref bool isWholesaleTrade)
        {
            // The int becomes a single byte through its decimal text, so values outside 0 to 255
            // make byte.Parse throw. BitArray index 0 is the least significant bit. A set bit
            // makes its flag true, and a clear bit leaves the caller's value unchanged; for
            // example, 10 sets offlineMode and serviceSign.
            var bit = new BitArray(new byte[] { byte.Parse(workModeRawData.ToString()) });
            
            if (bit.Get(0))
            {
                // Сохранение шифруется
                dataEncryption = true;
            }
            
            if (bit.Get(1))
            {
                // Автономный режим
                offlineMode = true;
            }

            if (bit.Get(2))
            {
                // Автоматический режим 
                automaticMode = true;
            }

            if (bit.Get(3))
            {
                // Применение в сфере услуг
                serviceSign = true;
            }
            
            if (bit.Get(4))
            {
                // Применяется только для ВСО 
                bsoSign = true;
            }

            if (bit.Get(5))
            {
                // У оператора фискальных данных
                calcOnlineSign = true;
            }

            if (bit.Get(6))
            {
                // Услуги общественного питания
                isCateringServices = true;
            }

            if (bit.Get(7))
            {
                // Оптовая торговля
                isWholesaleTrade = true;
            }
        }

        /// <summary>
        /// Получает расширенный режим работы
        /// </summary>
        /// <param name="workModeExRawData"></param>
        /// <param name="saleExcisableGoods"></param>
        /// <param name="signOfGambling"></param>
        /// <param name="signOfLottery"></param>
        /// <param name="printerAutomatic"></param>
        /// <param name="isMarking"></param>
        /// <param name="isPawnshop"></param>
        /// <param name="isAsssurance"></param>
        /// <param name="isVendingMachine"></param>
        private void GetWorkModeInfoEx(int workModeExRawData, ref bool saleExcisableGoods, ref bool signOfGambling, ref bool signOfLottery, ref bool printerAutomatic, ref bool isMarking,
                                       ref bool isPawnshop, ref bool isAsssurance, ref bool isVendingMachine)
        {
            // The decoding is the same as in GetWorkModeInfo; for example, 17 sets
            // saleExcisableGoods and isMarking.
            var bit = new BitArray(new byte[] { byte.Parse(workModeExRawData.ToString()) });
            
            if (bit.Get(0))
            {
                // Подакцизные товары
                saleExcisableGoods = true;
            }

            if (bit.Get(1))
            {
                // Признак проведения азартных игр
                signOfGambling = true;
            }

            if (bit.Get(2))
            {
                // Признак проведения лотереи
                signOfLottery = true;
            }

            if (bit.Get(3))
            {
                // Печать в автоматическом режиме 
                printerAutomatic = true;
            }

            if (bit.Get(4))
            {
                // Применение маркировки
                isMarking = true;
            }

            if (bit.Get(5))
            {
                 // Ломбард
                isPawnshop = true;
            }

            if (bit.Get(6))
            {
                // Страховая деятельность
                isAsssurance = true;
            }

            if (bit.Get(7))
            {
                // Автоматическое устройство для расчётов
                isVendingMachine = true;
            }
        }

        /// <summary>
        /// Парсинг варианта системы налогообложения
        /// </summary>
        /// <param name="taxVariantRawData">Сырые данные</param>
        /// <returns>Варианты налогообложения</returns>
        private string ParseTaxVariant(string taxVariantRawData)
        {
            // Returns the indices of the set bits as a comma-separated list, lowest first. For
            // example, "5" gives "0,2" and "0" gives an empty string. Bits 6 and 7 are not
            // reported, and text that is not a number from 0 to 255 makes byte.Parse throw.
            var bit = new BitArray(new byte[] { byte.Parse(taxVariantRawData) });
            var bitNumbers = new List<string>();

            // ОСНО
            if (bit.Get(0))
            {
                bitNumbers.Add("0");
            }

            // УСН доход
            if (bit.Get(1))
            {
                bitNumbers.Add("1");
            }

            // УСН доход-расход
            if (bit.Get(2))
            {
                bitNumbers.Add("2");
            }

            // ЕНВД
            if (bit.Get(3))
            {
                bitNumbers.Add("3");
            }

            // ЕСН
            if (bit.Get(4))
            {
                bitNumbers.Add("4");
            }

            // ПСН
            if (bit.Get(5))
            {
                bitNumbers.Add("5");
            }

            return string.Join(",", bitNumbers.ToArray());
        }

        /// <summary>
        /// Парсинг агента
        /// </summary>
        /// <param name="agentRawData">Сырые данные</param>
        /// <returns>Агент</returns>
        private string ParseAgent(string agentRawData)
        {
            // Uses the same scheme as ParseTaxVariant but covers bits 0 to 6. For example, "96"
            // gives "5,6", and bit 7 is not reported.
            var bit = new BitArray(new byte[] { byte.Parse(agentRawData) });
            var bitNumbers = new List<string>();

            // Банковский платежный агент
            if (bit.Get(0))
            {
                bitNumbers.Add("0");
            }

            // Банковский платежный субагент
            if (bit.Get(1))
            {
                bitNumbers.Add("1");
            }

            // Платежный агент
            if (bit.Get(2))
            {
                bitNumbers.Add("2");
            }

            // Платежный субагент
            if (bit.Get(3))
            {
                bitNumbers.Add("3");
            }

            // Поверенный
            if (bit.Get(4))
            {
                bitNumbers.Add("4");
            }

            // Комиссионер
            if (bit.Get(5))
            {
                bitNumbers.Add("5");
            }

            // Агент
            if (bit.Get(6))
            {
                bitNumbers.Add("6");
            }

            return string.Join(",", bitNumbers.ToArray());
        }

        /// <summary>
        /// Всегда печатать отчёты в эл. формате.
        /// При взаимодействии с ИСП, для печати смен и совершения операций.
        /// Нюанс присутствует при работе сразу с несколькими ОФД и оператором ККТ.
        /// </summary>
        private void SetPrintDocumentModeElectronic()
        {
            ReflectionHelper();

            // The ReadTableDataInt inside this log message is the real read of field 42. It leaves
            // the value in driver.ValueOfFieldInteger, which the check below uses, so removing
            // this log line would change the behaviour.
            LoggerHelper($"Т17П42: {ReadTableDataInt(TableRegionalSettings, 42)}");

            // A non-zero field 42 leaves field 7 untouched; the read of field 7 here only logs its
            // current value.
            if (driver.ValueOfFieldInteger != 0)
            {
                LoggerHelper($"Т17П7: {ReadTableDataInt(TableRegionalSettings, 7)}, флаг электронного документа игнорируется");
                return;
            }

            // Field 7 is set to 1 only when field 42 was zero.
            WriteTableDataInt(TableRegionalSettings, 7, 1);
        }

        /// <summary>
        /// Ожидание на печати
        /// </summary>
        private void WaitingAdvancedMode()
        {
            // Polls the short status every 100 ms while the device is in either printing submode;
            // any other submode ends the wait.
            while (true)
            {
                driver.GetShortECRStatus();
                int ecrAdvancedMode = driver.ECRAdvancedMode;
                
                LoggerHelper($"\tПодрежим: {driver.ECRAdvancedMode} - {driver.ECRAdvancedModeDescription}");

                //  Если инфляр перед отправкой в ОФД не распечатался из-за отсутствия бумаги, необходимо вызвать драйверную команду Продолжить печать
                if (ecrAdvancedMode == (int)ShtrihKkmAdvancedMode.AFTER_NO_PAPER_ACTIVE)
                {
                    LoggerHelper("Выполняем команду \"Продолжить печать\" ");
                    // The submode compared below is the one read before ContinuePrint, and it is
                    // not a printing submode, so the loop ends in the same pass right after this
                    // command.
                    driver.ContinuePrint();
                }

                if (ecrAdvancedMode != (int)ShtrihKkmAdvancedMode.PRINT && ecrAdvancedMode != (int)ShtrihKkmAdvancedMode.PRINT_LONG)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Получение флагов предупреждения ФН
        /// </summary>
        /// <param name="urgentReplacementFN">Срочная замена ФН</param>
        /// <param name="resourcesExhaustionFN">Исчерпание ресурса ФН</param>
        /// <param name="memoryOverflowFN">ФН переполнен</param>
        /// <param name="odfTimeout">Таймаут ожидания ответа от ОФД</param>
        private void GetFNWarningFlags(ref bool urgentReplacementFN, ref bool resourcesExhaustionFN, ref bool memoryOverflowFN, ref bool odfTimeout)
        {

            driver.Password = SysadminPassword;
            driver.FNGetStatus();

            this.ProcessError();

            var flag = driver.FNWarningFlags;
            // The low three bits of the warning flags map to the first three outputs. A set bit
            // makes its output true, a clear bit leaves the caller's value, and higher bits are
            // ignored. For example, 5 sets urgentReplacementFN and memoryOverflowFN.
            var bit = new BitArray(new byte[] { byte.Parse(flag.ToString()) });

            // Если True – необходима срочная замена ФН (closeFN = 1)
            if (bit.Get(0))
            {
                urgentReplacementFN = true;
            }

            // Если True - Исчерпан ресурс ФН (resourcesExhaustionFN = 2)
            if (bit.Get(1))
            {
                resourcesExhaustionFN = true;
            }

            // Если True - Память ФН переполнена (memoryOverflowFN = 3)
            if (bit.Get(2))
            {
                memoryOverflowFN = true;
            }

            // Отдельного флага для ОФД нет
            odfTimeout = false;
        }

        /// <summary>
        /// Получение операционного регистра
        /// </summary>
        /// <param name="registerNumber">Регистры</param>
        /// <returns></returns>
        private int GetOperationRegister(int registerNumber)
        {
            driver.Password = SysadminPassword;
            driver.RegisterNumber = registerNumber;
            driver.GetOperationReg();

            ProcessError();

            // Operation registers come back as int, while GetCashRegister returns a cash register
            // as a decimal.
            return driver.ContentsOfOperationRegister;
        }

        /// <summary>
        /// Получение денежного регистра
        /// </summary>
        /// <param name="registerNumber">Регистры</param>
        /// <returns></returns>
        private decimal GetCashRegister(int registerNumber)
        {
            driver.Password = SysadminPassword;
            driver.RegisterNumber = registerNumber;
            driver.GetCashReg();

            // Unlike the read in CashIncomeIfNeed, a failed register read here throws through
            // ProcessError.
            ProcessError();

            return driver.ContentsOfCashRegister;
        }

        /// <summary>
        /// Получение инфляра о неотправленных в ОФД документах
        /// </summary>
        /// <param name="backlogDocumentsCounter">Счётчик</param>
        /// <param name="backlogDocumentFirstNumber">Первый номер</param>
        /// <param name="backlogDocumentFirstDateTime">Первая дата и время</param>
        private void GetBacklogDocumentsInfo(ref int backlogDocumentsCounter, ref int? backlogDocumentFirstNumber, ref DateTime? backlogDocumentFirstDateTime)
        {
            driver.Password = SysadminPassword;
            driver.FNGetInfoExchangeStatus();

            this.ProcessError();

            backlogDocumentsCounter = driver.MessageCount;

            // The first document's number and time are written only when documents are waiting;
            // with a count of zero, the caller's values stay as they were passed.
            if (backlogDocumentsCounter > 0)
            {
                backlogDocumentFirstNumber = driver.DocumentNumber;
                // Date and time are joined from separate driver properties, as in
                // GetCheckResponseData.
                backlogDocumentFirstDateTime = new DateTime(driver.Date.Year, driver.Date.Month, driver.Date.Day, driver.Time.Hour, driver.Time.Minute, driver.Time.Second);
            }
        }

        /// <summary>
        /// Получение версии ФФД
        /// </summary>
        /// <returns>Версия ФФД</returns>
        private string GetFFDVersion()
        {
            this.ReflectionHelper();
            
            driver.Password = SysadminPassword;
            driver.TableNumber = TableRegionalSettings;
            driver.FieldNumber = TableRegionalSettings;
            // The field's structure is read first to learn whether it holds text or a number. The
            // same constant is used as both the table number and the field number.
            driver.GetFieldStruct();

            bool isString = driver.FieldType;

            LoggerHelper($"Получить версию ФФД");

            string ffdVersionRawData;

            // FieldType true means a string field. Both branches produce text, so one mapping
            // below handles both.
            switch (isString)
            {
                case false:
                    ffdVersionRawData = this.ReadTableDataInt(TableRegionalSettings, TableRegionalSettings).ToString();
                    break;
                default:
                    ffdVersionRawData = this.ReadTableData(TableRegionalSettings, TableRegionalSettings);
                    break;
            }

            string result = string.Empty;

            // Any raw value other than "2", "3" or "4" throws NotImplementedException.
            switch (ffdVersionRawData)
            {
                case "2":
                    result = "1.0.5";
                    break;
                case "3":
                    result = "1.1";
                    break;
                case "4":
                    result = "1.2";
                    break;
                default:
                    throw new NotImplementedException("Unknown value readed for ffd version");
            }

            LoggerHelper($"Версия ФФД {result}");

            return result;
        }

        /// <summary>
        /// Получить ИНН ККМ
        /// </summary>
        /// <returns>ИНН ККМ</returns>
        private string GetKKMINN()
        {
            LoggerHelper($"Получение ИНН");

            driver.Password = SysadminPassword;
            driver.FNGetFiscalizationResult();

            this.ProcessError();

            // The INN comes from the fiscalization result and has surrounding whitespace trimmed.
            return driver.INN.Trim();
        }

        /// <summary>
        /// Получить серийный номер ККМ
        /// </summary>
        /// <returns>Серийный номер</returns>
        private string GetSerialNumber()
        {
            LoggerHelper($"Получение заводского номера ККТ");

            // This and the other identity getters each read one field of TableFiscalStorage
            // through ReadTableData, which throws on a driver error.
            return this.ReadTableData(TableFiscalStorage, 1);
        }

        /// <summary>
        /// Получить регистрационный номер ККМ
        /// </summary>
        /// <returns>Регистрационный номер</returns>
        private string GetDeviceRegistrationNumber()
        {
            LoggerHelper($"Получение регистрационного номера ККТ");

            return this.ReadTableData(TableFiscalStorage, 3);
        }

        /// <summary>
        /// Получить фискальный номер ККМ
        /// </summary>
        /// <returns>Фискальный номер</returns>
        private string GetDeviceFiscalNumber()
        {
            LoggerHelper($"Получение номера фискального накопителя");

            return this.ReadTableData(TableFiscalStorage, 4);
        }

        /// <summary>
        /// Получить дату регистрации
        /// </summary>
        /// <returns>Дата регистрации</returns>
        private string GetRegistrationDate()
        {
            LoggerHelper($"Получение даты регистрации ККМ");

            driver.Password = SysadminPassword;
            driver.FNGetFiscalizationResult();

            this.ProcessError();

            // Date and time are separate driver outputs and are joined into yyyy-MM-ddTHH:mm:ss
            // text.
            return $"{driver.Date:yyyy-MM-dd}T{driver.Time:HH:mm:ss}";
        }

        /// <summary>
        /// Получить дату окончания регистрации
        /// </summary>
        /// <returns>Дата окончания регистрации</returns>
        private string GetExpireDate()
        {
            LoggerHelper($"Получение даты окончания регистрации ККМ");

            driver.Password = SysadminPassword;
            driver.FNGetExpirationTime();

            this.ProcessError();

            // Uses the same format as GetRegistrationDate, taken from the FN expiration query.
            return $"{driver.Date:yyyy-MM-dd}T{driver.Time:HH:mm:ss}";
        }

        /// <summary>
        /// Получить адрес ОФД
        /// </summary>
        /// <returns>Адрес</returns>
        private string GetOFDURL()
        {
            LoggerHelper($"Получение URL ОФД");

            return this.ReadTableData(TableFiscalStorage, 11);
        }

        /// <summary>
        /// Получить название организации
        /// </summary>
        /// <returns>Название организации</returns>
        private string GetOrganizationName()
        {
            LoggerHelper($"Получение названия организации");

            return this.ReadTableData(TableFiscalStorage, 7);
        }

        /// <summary>
        /// Получить адрес организации
        /// </summary>
        /// <returns>Адрес организации</returns>
        private string GetOrganizationAddress()
        {
            LoggerHelper($"Получение адреса организации");

            return this.ReadTableData(TableFiscalStorage, 9);
        }

        /// <summary>
        /// Получить адрес электронной почты отправителя чека
        /// </summary>
        /// <returns>Адрес электронной почты</returns>
        private string GetSenderEmailOfReceipt()
        {
            LoggerHelper($"Получение адреса электронной почты отправителя чека");

            return this.ReadTableData(TableFiscalStorage, 15);
        }

        /// <summary>
        /// Получить длинну строки из ККМ
        /// </summary>
        /// <returns>Длинна строки</returns>
        private int GetLineLength()
        {
            driver.Password = SysadminPassword;
            // The font number is read from field 3 of the font table and selected before the
            // metrics are requested.
            driver.FontType = this.ReadTableDataInt(TableControlFonts, 3);
            driver.GetFontMetrics();

            this.ProcessError();

            // Characters per line come from integer division; for example, a width of 576 with
            // 12-wide characters gives 48.
            return driver.PrintWidth / driver.CharWidth;
        }

        /// <summary>
        /// Открытие смены
        /// </summary>
        private void OpenSession()
        {
            this.ReflectionHelper();

            LoggerHelper("\tОткрытие смены");

            driver.Password = SysadminPassword;
            
            // The electronic-document flag is handled before the shift-opening document begins.
            if (this.UseElectronicSessionDocuments)
            {
                this.SetPrintDocumentModeElectronic();
            }

            driver.FNBeginOpenSession();

            this.ProcessError();

            // Cashier tags are sent between FNBeginOpenSession and FNOpenSession, so they go into
            // the opening document. A null SessionCashier sends no tags.
            this.SetCashier(new Check { Cashier = this.SessionCashier });

            driver.FNOpenSession();
            this.ProcessError();

            // The method waits for printing and runs the post-operation check before it marks the
            // shift open and notifies listeners.
            this.WaitingAdvancedMode();
            this.AfterFnOperationStateCheck();

            this.sessionOpened = true;
            this.SessionStatus = KkmSessionStatus.Opened;
            this.InvokeSessionStatusEvent();
            // The event carries the cashier the shift was opened with.
            this.SessionCashierChanged?.Invoke(this, this.SessionCashier);

            LoggerHelper("\tСмена открыта");
        }

        /// <summary>
        /// Закрытие смены
        /// </summary>
        private void CloseSession()
        {
            this.ReflectionHelper();

            LoggerHelper("\tЗакрытие смены");

            if (this.UseElectronicSessionDocuments)
            {
                this.SetPrintDocumentModeElectronic();
            }

            driver.Password = SysadminPassword;
            driver.FNBeginCloseSession();

            this.ProcessError();

            // As in OpenSession, cashier tags are sent between the begin and close commands, so
            // the closing document carries the shift's cashier.
            this.SetCashier(new Check { Cashier = this.SessionCashier });

            driver.FNCloseSession();

            this.WaitingAdvancedMode();
            this.AfterFnOperationStateCheck();

            this.sessionOpened = false;
            this.SessionStatus = KkmSessionStatus.Closed;
            // The cashier is cleared after closing, so SessionCashierChanged is raised with null
            // and the next OpenSession needs a cashier set again.
            this.SessionCashier = null;
            this.InvokeSessionStatusEvent();
            this.SessionCashierChanged?.Invoke(this, this.SessionCashier);

            LoggerHelper("\tСмена закрыта");
        }

        /// <summary>
        /// Установка тега операции
        /// </summary>
        /// <param name="tagNumber">Номер тега</param>
        /// <param name="tagValue">Значение тега</param>
        /// <param name="forcedType">Принудительное указание типа для обработки null формируемого конвертером</param>
        private void SetOperationTagValue(int tagNumber, object tagValue, Type forcedType = null)
        {
            driver.Password = SysadminPassword;
            driver.TagNumber = tagNumber;

            // The tag's driver type follows the value's runtime type unless forcedType is given. A
            // null value with no forcedType throws at GetType. With forcedType, Convert turns null
            // into 0, an empty string or DateTime.MinValue.
            Type type = forcedType;
            if (forcedType == null)
            {
                type = tagValue.GetType();
            }

            if (type == typeof(byte))
            {
                driver.TagType = TagTypeByte;
                driver.TagValueInt = Convert.ToInt32(tagValue);
            }
            if (type == typeof(int))
            {
                driver.TagType = TagTypeUint32;
                driver.TagValueInt = Convert.ToInt32(tagValue);
            }
            if (type == typeof(string))
            {
                driver.TagType = TagTypeString;
                driver.TagValueStr = Convert.ToString(tagValue);
            }
            if (type == typeof(DateTime))
            {
                driver.TagType = TagTypeUnixTime;
                driver.TagValueDateTime = Convert.ToDateTime(tagValue);
            }

            // Sent with FNSendTagOperation, the per-operation counterpart of the FNSendTag used by
            // SetTagValue.
            driver.FNSendTagOperation();
            this.ProcessError();
        }


        /// <summary>
        /// Установка тега документа
        /// </summary>
        /// <param name="tagNumber">Номер тега</param>
        /// <param name="tagValue">Значение тега</param>
        /// <param name="tagSTLV"></param>
        /// <param name="forcedType">Принудительное указание типа для обработки null формируемого конвертером</param>
        private void SetTagValue(int tagNumber, object tagValue, bool tagSTLV = false, Type forcedType = null)
        {
            driver.Password = SysadminPassword;
            driver.TagNumber = tagNumber;

            // The type selection and null handling match SetOperationTagValue.
            Type type = forcedType;
            if (forcedType == null)
            {
                type = tagValue.GetType();
            }

            if (type == typeof(byte))
            {
                driver.TagType = TagTypeByte;
                driver.TagValueInt = Convert.ToInt32(tagValue);
            }
            if (type == typeof(int))
            {
                driver.TagType = TagTypeUint32;
                driver.TagValueInt = Convert.ToInt32(tagValue);
            }
            if (type == typeof(string))
            {
                driver.TagType = TagTypeString;
                driver.TagValueStr = Convert.ToString(tagValue);
            }
            if (type == typeof(DateTime))
            {
                driver.TagType = TagTypeUnixTime;
                driver.TagValueDateTime = Convert.ToDateTime(tagValue);
            }

            // With tagSTLV, the tag is added to a composite tag opened earlier with
            // FNBeginSTLVTag; otherwise it is sent on its own.
            if (tagSTLV)
            {
                driver.FNAddTag();
            }
            else
            {
                driver.FNSendTag();
            }

            this.ProcessError();
        }

        /// <summary>
        /// Регистрация кассира
        /// </summary>
        /// <param name="check"></param>
        private void SetCashier(Check check)
        {
            // A check with no cashier writes nothing. The name and INN are each sent, to tags 1021
            // and 1203, only when they are not blank.
            if (check.Cashier == null)
                return;

            LoggerHelper("Регистрация кассира");

            if (string.IsNullOrWhiteSpace(check.Cashier.Name) == false)
            {
                LoggerHelper("\tКассир: " + check.Cashier.Name);
                this.SetTagValue(1021, check.Cashier.Name);
            }

            if (string.IsNullOrWhiteSpace(check.Cashier.Inn) == false)
            {
                LoggerHelper("\tИНН кассира: " + check.Cashier.Inn);
                this.SetTagValue(1203, check.Cashier.Inn);
            }
        }

        /// <summary>
        /// Установка информации об агенте
        /// </summary>
        /// <param name="agentInfo">Данные агента</param>
        /// <param name="isPaymentSubject"></param>
        private void SetAgentInfo(AgentInfo agentInfo, bool isPaymentSubject = true)
        {
            if (agentInfo != null)
            {
                // Nothing is written, not even the composite tag, unless at least one of the three
                // agent parts is present.
                if (agentInfo.PayingAgent != null || agentInfo.ReceivePaymentsOperator != null || agentInfo.MoneyTransferOperator != null)
                {
                    LoggerHelper("Данные агента");

                    // For a payment subject, every agent tag is collected inside composite tag
                    // 1223, which is opened here and sent after the last child. Otherwise each tag
                    // goes straight to the document.
                    if (isPaymentSubject)
                    {
                        driver.TagNumber = 1223;
                        driver.FNBeginSTLVTag();
                        this.ProcessError();
                    }

                    if (agentInfo.PayingAgent != null)
                    {
                        LoggerHelper("Запись атрибутов платежного агента");

                        if (string.IsNullOrEmpty(agentInfo.PayingAgent.Operation) == false)
                        {
                            LoggerHelper("\tОперация банковского платежного агента: " + agentInfo.PayingAgent.Operation);
                            // isPaymentSubject also serves as the tagSTLV flag, so child tags go
                            // into the composite only when one was opened above.
                            this.SetTagValue(1044, agentInfo.PayingAgent.Operation, isPaymentSubject);
                        }

                        if (agentInfo.PayingAgent.Phones != null)
                        {
                            LoggerHelper("Телефоны платежного агента:");

                            if (isPaymentSubject)
                            {
                                this.SetPhoneInChildTag(1073, agentInfo.PayingAgent.Phones);
                            }
                            else
                            {
                                this.SetPhoneInTag(1073, agentInfo.PayingAgent.Phones);
                            }
                        }
                    }

                    if (agentInfo.ReceivePaymentsOperator != null)
                    {
                        LoggerHelper("Запись атрибутов оператора по приему платежей");

                        if (agentInfo.ReceivePaymentsOperator.Phones != null)
                        {
                            LoggerHelper("Телефоны оператора по приему платежей:");

                            if (isPaymentSubject)
                            {
                                this.SetPhoneInChildTag(1074, agentInfo.ReceivePaymentsOperator.Phones);
                            }
                            else
                            {
                                this.SetPhoneInTag(1074, agentInfo.ReceivePaymentsOperator.Phones);
                            }
                        }
                    }

                    if (agentInfo.MoneyTransferOperator != null)
                    {
                        LoggerHelper("Запись атрибутов оператора перевода");

                        if (agentInfo.MoneyTransferOperator.Phones != null)
                        {
                            LoggerHelper("Телефоны оператора перевода:");

                            if (isPaymentSubject)
                            {
                                this.SetPhoneInChildTag(1075, agentInfo.MoneyTransferOperator.Phones);
                            }
                            else
                            {
                                this.SetPhoneInTag(1075, agentInfo.MoneyTransferOperator.Phones);
                            }
                        }

                        if (string.IsNullOrEmpty(agentInfo.MoneyTransferOperator.Name) == false)
                        {
                            LoggerHelper("\tНаименование оператора перевода: " + agentInfo.MoneyTransferOperator.Name);
                            this.SetTagValue(1026, agentInfo.MoneyTransferOperator.Name, isPaymentSubject);
                        }

                        if (string.IsNullOrEmpty(agentInfo.MoneyTransferOperator.Address) == false)
                        {
                            LoggerHelper("\tАдрес оператора перевода: " + agentInfo.MoneyTransferOperator.Address);
                            this.SetTagValue(1005, agentInfo.MoneyTransferOperator.Address, isPaymentSubject);
                        }

                        if (string.IsNullOrEmpty(agentInfo.MoneyTransferOperator.Inn) == false)
                        {
                            LoggerHelper("\tИНН оператора перевода: " + agentInfo.MoneyTransferOperator.Inn);
                            this.SetTagValue(1016, agentInfo.MoneyTransferOperator.Inn, isPaymentSubject);
                        }
                    }

                    LoggerHelper("Данные агента установлены");

                    // The composite is closed only when it was opened above, which keeps the begin
                    // and send calls paired.
                    if (isPaymentSubject)
                    {
                        driver.FNSendSTLVTagOperation();
                        this.ProcessError();
                    }
                }
            }
        }

        /// <summary>
        /// Установка информации о поставщике
        /// </summary>
        /// <param name="supplierInfo">Информация о поставщике</param>
        private void SetSupplierInfo(SupplierInfo supplierInfo)
        {
            LoggerHelper("Данные поставщика");

            // Supplier data is always wrapped in composite tag 1224, with phones in child tag 1171
            // and the name in 1225. supplierInfo must not be null, because its fields are read
            // without a check.
            driver.TagNumber = 1224;
            driver.FNBeginSTLVTag();
            this.ProcessError();

            if (supplierInfo.Phones != null)
            {
                LoggerHelper("\tТелефоны поставщика:");

                this.SetPhoneInChildTag(1171, supplierInfo.Phones);
            }

            if (string.IsNullOrEmpty(supplierInfo.Name) == false)
            {
                LoggerHelper("\tНаименование поставщика: " + supplierInfo.Name);
                this.SetTagValue(1225, supplierInfo.Name, true);
            }

            // The finished composite is sent after all of its children.
            driver.FNSendSTLVTagOperation();
            this.ProcessError();

            LoggerHelper("Данные поставщика установлены");
        }

        /// <summary>
        /// Установка адреса электронной почты отправителя чека
        /// С помощью тега 1117
        /// </summary>
        /// <param name="check">Чек</param>
        private void SetSenderEmail(Check check)
        {
            // Checks with these four advance-related intents get no sender e-mail tag.
            if (new[] { Intent.RegisterAdvanceReceived, Intent.RegisterAdvanceReceivedCorrection, Intent.UseAdvance, Intent.UseAdvanceCorrection }.Contains(check.Intent))
            {
                return;
            }

            if (check.Client == null)
            {
                return;
            }

            try
            {
                // The returned contact is not used. The call only acts as a test: if it throws
                // KKMException, tag 1117 is skipped.
                check.Client.GetUserPhoneOrEmail();
            }
            catch (KKMException)
            {
                return;
            }

            LoggerHelper($"Адреса электронной почты отправителя чека, тег 1117: {this.emailSenderOfReceipt}");

            // The sender address is the one stored on this object, not one taken from the client.
            this.SetTagValue(1117, this.emailSenderOfReceipt);
        }
    }
}
