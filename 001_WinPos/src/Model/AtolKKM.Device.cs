/*
 * Wraps an Atol fiscal register driver for AtolKKM: it reads the state of the device, the fiscal
 * storage and the shift, opens and closes shifts, makes sure printed documents are closed, and
 * builds reports after a receipt. Queries and commands use the shared driver in a fixed order.
 * Parameters are set first, then the command runs, then ProcessError turns a nonzero driver error
 * into a KKMException, and only then are the result parameters read. CheckCashChange decides
 * between CloseSession and OpenSession, and both log the cashier in through SetCashier and then
 * confirm the document with CheckDocumentClosed. Shift state is kept in sessionOpened,
 * SessionStatus and SessionCashier and is announced through SessionStatusChanged and
 * SessionCashierChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using static Atol.Drivers10.Fptr.Constants;

namespace WinPos.Model
{
    public partial class AtolKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        #region ДРАЙВЕР

        /// <summary>
        /// Обработка ошибок: ошибка последнего вызова драйвера становится KKMException
        /// </summary>
        private void ProcessError()
        {
            // The three notifications are raised on every call, even when the driver reports
            // success, so bound views re-read Status, Error and ErrorCode after each driver
            // exchange.
            RaisePropertyChanged("Status");
            RaisePropertyChanged("Error");
            RaisePropertyChanged("ErrorCode");

            var resultCode = driver.errorCode();
            // A zero code means the last driver call succeeded, and the method returns without
            // changing Status or Error.
            if (resultCode == 0)
            {
                return;
            }

            // Status and Error are set before throwing so bound views show the failure.
            Status = PrinterStatus.Error;
            Error = driver.errorDescription();
            throw new KKMException(resultCode, Error);
        }

        /// <summary>
        /// Запрос данных ККТ
        /// </summary>
        /// <param name="dataType">Тип запрашиваемых данных (LIBFPTR_DT_*)</param>
        private void QueryData(int dataType)
        {
            // The data type must be set before queryData because the driver takes it from the
            // pending parameters. ProcessError then throws on failure, so callers read result
            // parameters only after a successful query.
            driver.setParam(LIBFPTR_PARAM_DATA_TYPE, (uint)dataType);
            driver.queryData();
            ProcessError();
        }

        /// <summary>
        /// Запрос данных ФН
        /// </summary>
        /// <param name="dataType">Тип запрашиваемых данных (LIBFPTR_FNDT_*)</param>
        private void FnQueryData(int dataType)
        {
            // This is the fiscal-storage version of QueryData. It uses the FN data-type parameter
            // and fnQueryData, and callers read the result parameters afterwards in the same way.
            driver.setParam(LIBFPTR_PARAM_FN_DATA_TYPE, (uint)dataType);
            driver.fnQueryData();
            ProcessError();
        }

        /// <summary>
        /// Записать данные в лог
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="isError">Если ошибка - true</param>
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

        #endregion ДРАЙВЕР

        #region СОСТОЯНИЕ ККТ

        /// <summary>
        /// Получить состояние смены
        /// </summary>
        private KkmSessionStatus GetShiftState()
        {
            QueryData(LIBFPTR_DT_SHIFT_STATE);
            return ReadShiftState();
        }

        /// <summary>
        /// Состояние смены из последнего ответа драйвера
        /// </summary>
        private KkmSessionStatus ReadShiftState()
        {
            // Any shift state other than opened or expired, including an unexpected value, is
            // treated as Closed.
            switch (driver.getParamInt(LIBFPTR_PARAM_SHIFT_STATE))
            {
                case LIBFPTR_SS_OPENED:
                    return KkmSessionStatus.Opened;
                case LIBFPTR_SS_EXPIRED:
                    return KkmSessionStatus.Expired;
                default:
                    return KkmSessionStatus.Closed;
            }
        }

        /// <summary>
        /// Проверка, открыта ли смена
        /// </summary>
        private void WhetherSessionOpened()
        {
            LoggerHelper("Получить параметры текущей смены");
            SessionStatus = GetShiftState();
            // An expired shift counts as opened here, because it still has to be closed before a
            // new one can start.
            sessionOpened = SessionStatus != KkmSessionStatus.Closed;
            LoggerHelper("\tСостояние смены: " + SessionStatus.ToDescription());

            // The event fires on every check, even when the state has not changed.
            InvokeSessionStatusEvent();
        }

        private void InvokeSessionStatusEvent()
        {
            SessionStatusChanged?.Invoke(this, new SessionStatusEventArgs { Status = SessionStatus });
        }

        /// <summary>
        /// Проверка состояния фискального регистратора
        /// </summary>
        /// <returns>false, если открыта крышка или нет бумаги</returns>
        private bool CheckCoverOpenedAndPaperPresent()
        {
            QueryData(LIBFPTR_DT_STATUS);
            // Returns true only when the cover is closed and receipt paper is present. Either
            // failed condition gives false.
            return !driver.getParamBool(LIBFPTR_PARAM_COVER_OPENED) && driver.getParamBool(LIBFPTR_PARAM_RECEIPT_PAPER_PRESENT);
        }

        /// <summary>
        /// Порт подключения из настроек драйвера: USB, COMn или TCPадрес:порт
        /// </summary>
        private string GetDevicePort()
        {
            int port;
            // If the stored port setting does not parse, port stays 0 and the switch decides on
            // that value.
            int.TryParse(driver.getSingleSetting(LIBFPTR_SETTING_PORT), out port);
            switch (port)
            {
                case LIBFPTR_PORT_COM:
                    // AtolLogicDevice writes the stored port name back as ComFile, so "COM" leads it.
                    var comFile = driver.getSingleSetting(LIBFPTR_SETTING_COM_FILE);
                    return comFile.StartsWith("COM") ? comFile : $"COM{comFile}";
                case LIBFPTR_PORT_USB:
                    return "USB";
                case LIBFPTR_PORT_TCPIP:
                    // The result is "TCP" followed by the address, a colon and the port number,
                    // with no separator after "TCP".
                    return $"TCP{driver.getSingleSetting(LIBFPTR_SETTING_IPADDRESS)}:{driver.getSingleSetting(LIBFPTR_SETTING_IPPORT)}";
                default:
                    // The error is logged before the exception is thrown, so the log shows the
                    // unsupported connection even if the caller swallows the exception.
                    LoggerHelper($"\tККТ подключена через не поддерживаемый способ", true);
                    throw new NotSupportedException("ККТ подключена через не поддерживаемый способ");
            }
        }

        /// <summary>
        /// Получить заводской номер ККТ
        /// </summary>
        private string GetSerialNumber()
        {
            LoggerHelper("Получение заводского номера ККТ");
            QueryData(LIBFPTR_DT_SERIAL_NUMBER);
            return driver.getParamString(LIBFPTR_PARAM_SERIAL_NUMBER);
        }

        /// <summary>
        /// Получить номер фискального накопителя
        /// </summary>
        private string GetDeviceFiscalNumber()
        {
            LoggerHelper("Получение номера фискального накопителя");
            FnQueryData(LIBFPTR_FNDT_FN_INFO);
            // After the FN info query, the serial-number parameter holds the fiscal storage's own
            // number, not the register's.
            return driver.getParamString(LIBFPTR_PARAM_SERIAL_NUMBER);
        }

        /// <summary>
        /// Получить версию прошивки
        /// </summary>
        private string GetFirmware()
        {
            QueryData(LIBFPTR_DT_STATUS);
            return driver.getParamString(LIBFPTR_PARAM_UNIT_VERSION);
        }

        /// <summary>
        /// Получение версии ФФД
        /// </summary>
        private string GetFFDVersion()
        {
            LoggerHelper("Получить версию ФФД");
            FnQueryData(LIBFPTR_FNDT_FFD_VERSIONS);

            string result;
            // Only the four known FFD codes map to version strings. Any other code throws
            // UnknownFFDVersion before the success log line is written.
            switch (driver.getParamInt(LIBFPTR_PARAM_FFD_VERSION))
            {
                case LIBFPTR_FFD_1_0:
                    result = "1.0";
                    break;
                case LIBFPTR_FFD_1_0_5:
                    result = "1.0.5";
                    break;
                case LIBFPTR_FFD_1_1:
                    result = "1.1";
                    break;
                case LIBFPTR_FFD_1_2:
                    result = "1.2";
                    break;
                default:
                    throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.UnknownFFDVersion);
            }

            LoggerHelper($"Версия ФФД {result}");
            return result;
        }

        /// <summary>
        /// Получение флагов предупреждения ФН
        /// </summary>
        /// <returns>Флаги: 1 - срочная замена, 2 - исчерпание ресурса, 4 - переполнение памяти, 8 - таймаут ОФД</returns>
        private int GetFNWarningFlags(ref bool urgentReplacementFN, ref bool resourcesExhaustionFN, ref bool memoryOverflowFN, ref bool ofdTimeout)
        {
            // One FN info query fills all four flags. Each ref argument is overwritten, and the
            // same values are packed into the returned bit mask.
            FnQueryData(LIBFPTR_FNDT_FN_INFO);
            urgentReplacementFN = driver.getParamBool(LIBFPTR_PARAM_FN_NEED_REPLACEMENT);
            resourcesExhaustionFN = driver.getParamBool(LIBFPTR_PARAM_FN_RESOURCE_EXHAUSTED);
            memoryOverflowFN = driver.getParamBool(LIBFPTR_PARAM_FN_MEMORY_OVERFLOW);
            ofdTimeout = driver.getParamBool(LIBFPTR_PARAM_FN_OFD_TIMEOUT);

            // Example: when memory overflow and OFD timeout are both set and the other two flags
            // are clear, the result is 4 | 8 = 12.
            return (urgentReplacementFN ? 1 : 0) | (resourcesExhaustionFN ? 2 : 0) | (memoryOverflowFN ? 4 : 0) | (ofdTimeout ? 8 : 0);
        }

        /// <summary>
        /// Получить дату регистрации
        /// </summary>
        private string GetRegistrationDate()
        {
            LoggerHelper("Получение даты регистрации ККМ");
            FnQueryData(LIBFPTR_FNDT_LAST_REGISTRATION);
            // The date is formatted as year-month-day, the letter T, then 24-hour time, with no
            // time zone.
            return driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Получить дату окончания срока действия ФН
        /// </summary>
        private string GetExpireDate()
        {
            LoggerHelper("Получение даты окончания регистрации ККМ");
            FnQueryData(LIBFPTR_FNDT_VALIDITY);
            return driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Получение информации о неотправленных в ОФД документах
        /// </summary>
        private void GetBacklogDocumentsInfo(ref int backlogDocumentsCounter, ref int? backlogDocumentFirstNumber, ref DateTime? backlogDocumentFirstDateTime)
        {
            FnQueryData(LIBFPTR_FNDT_OFD_EXCHANGE_STATUS);
            // The count comes from the OFD exchange status and is cast from the driver's unsigned
            // value to int.
            backlogDocumentsCounter = (int)driver.getParamInt(LIBFPTR_PARAM_DOCUMENTS_COUNT);

            // When nothing is waiting to be sent, the number and date of the first document are
            // left as the caller passed them in.
            if (backlogDocumentsCounter > 0)
            {
                backlogDocumentFirstNumber = (int)driver.getParamInt(LIBFPTR_PARAM_DOCUMENT_NUMBER);
                backlogDocumentFirstDateTime = driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME);
            }
        }

        /// <summary>
        /// Получить длину строки из ККМ
        /// </summary>
        private int GetLineLength()
        {
            QueryData(LIBFPTR_DT_RECEIPT_LINE_LENGTH);
            // The line length is the number of characters per receipt line that the register
            // reports.
            return (int)driver.getParamInt(LIBFPTR_PARAM_RECEIPT_LINE_LENGTH);
        }

        /// <summary>
        /// Получить количество чеков за смену
        /// </summary>
        private int GetCountCheckPerShift()
        {
            LoggerHelper("Получить количество чеков за смену");
            FnQueryData(LIBFPTR_FNDT_SHIFT);
            int checkPerShift = (int)driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER);
            LoggerHelper($"\tКол-во чеков: {checkPerShift}");

            return checkPerShift;
        }

        /// <summary>
        /// Парсинг вариантов системы налогообложения (тег 1062)
        /// </summary>
        /// <returns>Номера установленных битов через запятую, например "0,2"</returns>
        private string ParseTaxVariant(uint taxVariantRawData)
        {
            // Only bits 0 to 5 are read, so a set bit 6 or higher is ignored. For example, a raw
            // value of 64 gives an empty string.
            return ParseBits(taxVariantRawData, 6);
        }

        /// <summary>
        /// Парсинг признаков агента (тег 1057)
        /// </summary>
        private string ParseAgent(uint agentRawData)
        {
            // Bits 0 to 6 are read. For example, a raw value of 65 (bits 0 and 6) gives "0,6".
            return ParseBits(agentRawData, 7);
        }

        private string ParseBits(uint rawData, int count)
        {
            // BitArray built from an int array numbers bits from the least significant bit, so
            // index i matches bit i of rawData.
            var bit = new BitArray(new[] { (int)rawData });
            var bitNumbers = new List<string>();
            for (int i = 0; i < count; i++)
            {
                if (bit.Get(i))
                {
                    bitNumbers.Add(i.ToString());
                }
            }

            // When no bit in the range is set, the result is an empty string.
            return string.Join(",", bitNumbers.ToArray());
        }

        #endregion СОСТОЯНИЕ ККТ

        #region СМЕНА

        /// <summary>
        /// Проверка, открыта ли смена средствами 1С
        /// </summary>
        private void CheckShiftIsOpenFrom1C()
        {
            // The flag is cleared before throwing, so a pending close request does not stay armed
            // when the shift belongs to 1C.
            if (ShiftIsOpenFrom1C)
            {
                waitForSessionClosing = false;

                LoggerHelper("\tСмена открыта через 1С");

                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.ShiftIsOpenFrom1CError);
            }
        }

        /// <summary>
        /// Проверка смены перед чеком: открыть закрытую, переоткрыть истекшую или набравшую заданное количество чеков
        /// </summary>
        private void CheckCashChange()
        {
            LoggerHelper("Проверка статуса кассовой смены");

            // Closed falls past the switch straight to opening a new shift. Expired closes first
            // and then also falls through to opening.
            switch (GetShiftState())
            {
                case KkmSessionStatus.Opened:
                    // Example: with CountCheckToCloseShift set to 100 and 100 receipts already in
                    // the shift, the shift is closed and a new one is opened before the next
                    // receipt.
                    if (IsCountCheckToCloseShift && GetCountCheckPerShift() >= CountCheckToCloseShift)
                    {
                        // This check runs before the close, so a shift opened from 1C is never
                        // closed here. The exception leaves the shift as it was.
                        CheckShiftIsOpenFrom1C();

                        CloseSession();

                        // The cashier of the current check becomes the session cashier, so the new
                        // shift is opened under that person. When there is no check or no cashier,
                        // the previous session cashier is kept.
                        if (check != null && check.Cashier != null)
                        {
                            SessionCashier = check.Cashier;
                        }

                        OpenSession();
                    }

                    // An opened shift under the receipt limit is left untouched, and no new shift
                    // is opened.
                    return;
                case KkmSessionStatus.Expired:
                    LoggerHelper("\tСмена превысила 24 часа");

                    CheckShiftIsOpenFrom1C();

                    CloseSession();
                    break;
            }

            if (check != null && check.Cashier != null)
            {
                SessionCashier = check.Cashier;
            }

            OpenSession();
        }

        /// <summary>
        /// Регистрация кассира
        /// </summary>
        private void SetCashier(Check check)
        {
            // Without a cashier, or with both name and INN blank, no operator login is sent and
            // the driver keeps its current operator.
            if (check.Cashier == null)
            {
                return;
            }

            bool hasName = !string.IsNullOrWhiteSpace(check.Cashier.Name);
            bool hasInn = !string.IsNullOrWhiteSpace(check.Cashier.Inn);
            if (!hasName && !hasInn)
            {
                return;
            }

            LoggerHelper("Регистрация кассира");

            if (hasName)
            {
                LoggerHelper("\tКассир: " + check.Cashier.Name);
                // The name goes into tag 1021 and the INN into tag 1203. Blank values are not set.
                driver.setParam(1021, check.Cashier.Name);
            }

            if (hasInn)
            {
                LoggerHelper("\tИНН кассира: " + check.Cashier.Inn);
                driver.setParam(1203, check.Cashier.Inn);
            }

            // operatorLogin uses the tag values set just above, so it must come after them.
            driver.operatorLogin();
            ProcessError();
        }

        /// <summary>
        /// Открытие смены
        /// </summary>
        /// <param name="printRequired">Печатать отчет об открытии смены</param>
        private void OpenSession(bool printRequired = true)
        {
            LoggerHelper("\tОткрытие смены");

            // The cashier is registered first: the driver resets its parameters after each call.
            SetCashier(new Check { Cashier = SessionCashier });

            // When electronic session documents are configured or no print is asked for, the
            // opening report is produced electronically.
            if (UseElectronicSessionDocuments || !printRequired)
            {
                driver.setParam(LIBFPTR_PARAM_REPORT_ELECTRONICALLY, true);
            }

            driver.openShift();
            ProcessError();
            // Opening the shift is also a document, so its closing is checked. This can throw
            // before the local shift state is updated.
            CheckDocumentClosed();

            // The local state and both events change only after the driver and the document check
            // have succeeded.
            sessionOpened = true;
            SessionStatus = KkmSessionStatus.Opened;
            InvokeSessionStatusEvent();
            SessionCashierChanged?.Invoke(this, SessionCashier);

            LoggerHelper("\tСмена открыта");
        }

        /// <summary>
        /// Закрытие смены
        /// </summary>
        /// <param name="printRequired">Печатать отчет о закрытии смены</param>
        private void CloseSession(bool printRequired = true)
        {
            LoggerHelper("\tЗакрытие смены");

            SetCashier(new Check { Cashier = SessionCashier });

            if (UseElectronicSessionDocuments || !printRequired)
            {
                driver.setParam(LIBFPTR_PARAM_REPORT_ELECTRONICALLY, true);
            }

            // The close-shift report type must be set before report() runs. The electronic flag
            // above is set in the same batch of parameters.
            driver.setParam(LIBFPTR_PARAM_REPORT_TYPE, LIBFPTR_RT_CLOSE_SHIFT);
            driver.report();
            ProcessError();
            CheckDocumentClosed();

            // The session cashier is cleared when the shift closes, so SessionCashierChanged
            // reports null.
            sessionOpened = false;
            SessionStatus = KkmSessionStatus.Closed;
            SessionCashier = null;
            InvokeSessionStatusEvent();
            SessionCashierChanged?.Invoke(this, SessionCashier);

            LoggerHelper("\tСмена закрыта");
        }

        /// <summary>
        /// Проверка закрытия документа. Незакрытый чек отменяется, недопечатанный документ допечатывается
        /// </summary>
        /// <param name="isReceipt">Проверяется чек</param>
        private void CheckDocumentClosed(bool isReceipt = false)
        {
            // The state is asked up to four times, one second apart, before the error is raised.
            for (int i = 0; driver.checkDocumentClosed() != 0; i++)
            {
                LoggerHelper($"Не удалось проверить состояние документа: {driver.errorDescription()} ({driver.errorCode()})", true);
                if (i == 3)
                {
                    // On the fourth failed check, ProcessError raises the driver's error as a
                    // KKMException, which ends the loop.
                    ProcessError();
                }

                System.Threading.Thread.Sleep(1000);
            }

            // When the document is not closed, an open receipt is cancelled and reported as
            // DocumentHasBeenCancelled. Any other document gives DocumentNotClosed.
            if (!driver.getParamBool(LIBFPTR_PARAM_DOCUMENT_CLOSED))
            {
                LoggerHelper("Документ не закрыт", true);
                if (isReceipt)
                {
                    driver.cancelReceipt();
                    ProcessError();
                    throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.DocumentHasBeenCancelled);
                }

                throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.DocumentNotClosed);
            }

            // The document is already fiscalised, so a failed reprint only asks for the operator.
            if (!driver.getParamBool(LIBFPTR_PARAM_DOCUMENT_PRINTED))
            {
                LoggerHelper("Выполняем команду \"Продолжить печать\" ");
                if (driver.continuePrint() != 0)
                {
                    LoggerHelper($"Документ не допечатан: {driver.errorDescription()} ({driver.errorCode()})", true);
                    // WaitingForOperator is only set here, never cleared. The method returns
                    // normally after a failed reprint.
                    WaitingForOperator = true;
                }
            }
        }

        /// <summary>
        /// Печать X-отчета
        /// </summary>
        private void PrintReportWithoutCleaning()
        {
            CheckCurrentStateAndCancelCheck();

            // The X report prints shift totals and leaves the shift open. The report type has to
            // be set before report() runs.
            driver.setParam(LIBFPTR_PARAM_REPORT_TYPE, LIBFPTR_RT_X);
            driver.report();
            ProcessError();

            LoggerHelper("Отчет напечатан");
        }

        #endregion СМЕНА

        #region ОТЧЕТ О ЧЕКЕ

        /// <summary>
        /// Получение данных последнего чека из ФН
        /// </summary>
        private void GetCheckResponseData(ref CheckResponce responce)
        {
            // The fiscal storage is read up to four times; only KKMException leads to another try.
            int tryCount = 4;
            for (int i = 0; i < tryCount; i++)
            {
                try
                {
                    LoggerHelper("Получение данных документа из ФН");
                    // The last receipt is read first for its sum, fiscal sign, document number and
                    // time. The shift query then adds the shift number and the receipt number
                    // within the shift.
                    FnQueryData(LIBFPTR_FNDT_LAST_RECEIPT);

                    responce.Sum = (decimal)driver.getParamDouble(LIBFPTR_PARAM_RECEIPT_SUM);
                    responce.FiscalId = driver.getParamString(LIBFPTR_PARAM_FISCAL_SIGN);
                    responce.DocumentNumber = driver.getParamInt(LIBFPTR_PARAM_DOCUMENT_NUMBER).ToString();
                    responce.Time = driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");

                    LoggerHelper($"\tНомер чека: {responce.DocumentNumber}");
                    LoggerHelper($"\tФискальный признак: {responce.FiscalId}");
                    LoggerHelper($"\tДата и время формирования документа: {responce.Time}");

                    LoggerHelper("Получение данных смены из ФН");
                    FnQueryData(LIBFPTR_FNDT_SHIFT);
                    responce.Session = driver.getParamInt(LIBFPTR_PARAM_SHIFT_NUMBER).ToString();
                    responce.SessionCheck = driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER).ToString();

                    LoggerHelper($"\tНомер смены: {responce.Session}");
                    LoggerHelper($"\tНомер чека в смене: {responce.SessionCheck}");

                    // The cashier name is taken from the current check, not from the fiscal
                    // storage, and is only set when it is not empty.
                    if (check != null && check.Cashier != null && !string.IsNullOrEmpty(check.Cashier.Name))
                    {
                        responce.Casher = check.Cashier.Name;
                    }
                }
                catch (KKMException)
                {
                    Logger.Error("Ошибка получения данных документа из ФН");

                    continue;
                }

                // The method returns as soon as one attempt completes both queries.
                return;
            }

            // All four attempts threw KKMException.
            throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.FiscalCheckDataError);
        }

        /// <summary>
        /// Генерация отчета о задаче
        /// </summary>
        private void GenerateResponce(int errorCode = 0, string errorDesc = null)
        {
            LoggerHelper("Создание отчета о задаче");

            // The identity fields come from values the class already holds. check must be set,
            // because its Id is read without a null check.
            var responce =
                new CheckResponce
                {
                    Id = check.Id,
                    Inn = INN,
                    SerialNumber = SerialNumber,
                    RegNumber = DeviceRegNumber,
                    DriveId = DeviceFiscNumber,
                    Organisation = OrganizationName,
                    OrganisationAddress = OrganizationAddress
                };

            if (errorCode != 0)
            {
                // Codes of -10000 or lower are this program's own KkmCustomError values. For
                // these, the enum description replaces the errorDesc passed in.
                if (errorCode <= -10000)
                {
                    errorDesc = ((KkmCustomError)errorCode).ToDescription();
                }

                // Example: code -10001 with description "X" gives "X (-10001)". The fiscal storage
                // is not queried on this path.
                responce.ErrorDescription = $"{errorDesc} ({errorCode})";

                CheckResponce?.Invoke(this, new ServerCheckResponceEventArgs(responce));
            }
            else
            {
                try
                {
                    // Any exception other than KKMException from the fiscal storage read escapes,
                    // and the CheckResponce event is then not raised.
                    GetCheckResponseData(ref responce);

                    LoggerHelper("Отчет о задаче сформирован");
                }
                catch (KKMException ex)
                {
                    // The check is fiscalised anyway, so the report goes out with the error text.
                    responce.ErrorDescription = $"Чек фискализирован, возникла ошибка при создании отчета. Ошибка:{ex.ErrorDecription}({ex.ErrorCode})";
                    LoggerHelper(responce.ErrorDescription, true);
                }

                CheckResponce?.Invoke(this, new ServerCheckResponceEventArgs(responce));
            }
        }

        /// <summary>
        /// Генерация отчета о чеке для 1С
        /// </summary>
        private object GenerateResponceCheck()
        {
            LoggerHelper("Создание отчета о чеке");

            try
            {
                var responce = new CheckResponce();
                GetCheckResponseData(ref responce);

                // int.Parse cannot fail here, because both strings were produced from the driver's
                // integers by GetCheckResponseData.
                return new
                {
                    numberFN = int.Parse(responce.DocumentNumber),
                    sessionNumber = int.Parse(responce.Session),
                    docFiscalSign = responce.FiscalId,
                    fnsWebSite = KkmConstants.AddressSiteInspections
                };
            }
            catch (KKMException ex)
            {
                // Only the error text goes back to 1C. The other fields are left out, although the
                // receipt is already fiscalised.
                var errorDesc = $"Чек фискализирован, возникла ошибка при создании отчета. Ошибка: {ex.ErrorDecription}({ex.ErrorCode})";
                LoggerHelper(errorDesc, true);

                return new
                {
                    errorDescription = errorDesc
                };
            }
        }

        #endregion ОТЧЕТ О ЧЕКЕ
    }
}
