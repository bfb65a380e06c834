/*
 * Answers remote commands on an ATOL register through its driver object. ProcessCommand picks a
 * handler by the current command's method name, and every branch answers through the
 * CommandResponce event, on success or failure. Handlers query the device with QueryData for
 * register state and FnQueryData for fiscal storage data, then read the values with
 * driver.getParam* calls right after the query that filled them. Errors thrown as KKMException
 * become replies with their code and text, and any other exception is logged and answered with the
 * UnknownError code.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using static Atol.Drivers10.Fptr.Constants;

namespace WinPos.Model
{
    public partial class AtolKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        #region RPC: ПАРАМЕТРЫ ККТ

        /// <summary>
        /// RPC: получить параметры ККТ
        /// </summary>
        private object RPC_GetDataKKT()
        {
            LoggerHelper("RPC: Получить параметры ККТ: СТАРТ");

            // The status query fills the serial number, firmware version and the fiscal, paper,
            // cover and printer-error flags, which are read right after it and before the next
            // query.
            QueryData(LIBFPTR_DT_STATUS);
            string serialNumber = driver.getParamString(LIBFPTR_PARAM_SERIAL_NUMBER);
            string ecrSoftVersion = driver.getParamString(LIBFPTR_PARAM_UNIT_VERSION);
            bool fiscalMode = driver.getParamBool(LIBFPTR_PARAM_FISCAL);
            bool checkPaperPresent = driver.getParamBool(LIBFPTR_PARAM_RECEIPT_PAPER_PRESENT);
            bool coverStatus = driver.getParamBool(LIBFPTR_PARAM_COVER_OPENED);
            bool isPrinterError = driver.getParamBool(LIBFPTR_PARAM_PRINTER_ERROR);

            // Any shift state other than Closed, expired included, is reported as opened.
            bool isSessionOpened = GetShiftState() != KkmSessionStatus.Closed;

            // Registration data: the tags of the last registration report.
            FnQueryData(LIBFPTR_FNDT_REG_INFO);
            // The registration number and INN are trimmed of surrounding spaces. Names, addresses
            // and the other registration tags are passed as read.
            string kKTRegistrationNumber = driver.getParamString(1037).Trim();
            string kKTINN = driver.getParamString(1018).Trim();
            string organizationName = driver.getParamString(1048);
            string organizationAddress = driver.getParamString(1009);
            string taxVariant = ParseTaxVariant(driver.getParamInt(1062));
            string agentModes = ParseAgent(driver.getParamInt(1057));
            bool isOfflineMode = driver.getParamBool(1002);
            bool iIsInternetMode = driver.getParamBool(1108);
            bool iIsServiceMode = driver.getParamBool(1109);
            string ofdName = driver.getParamString(1046);
            string ofdInn = driver.getParamString(1017);
            string fnsWebSite = driver.getParamString(1060);
            string senderEmail = driver.getParamString(1117);

            // CurrentTime in the reply is the date of the last registration report, not the device
            // clock. DocumentNumber is that report's number.
            FnQueryData(LIBFPTR_FNDT_LAST_REGISTRATION);
            string documentNumber = driver.getParamInt(LIBFPTR_PARAM_DOCUMENT_NUMBER).ToString();
            string date = driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");

            string kKMSerialNumber = GetDeviceFiscalNumber();
            string fFDVer = GetFFDVersion();

            // Only the backlog count is used here: any unsent document sets IsWarningNotSent. In
            // the reply, the OFD name and INN go in TAPPSerialNumber and FLASHSerialNumber, the
            // tax-service site in S4 and the sender email in S5. The FFD version fills KKMVersion,
            // KKTVersion and FFDVersion.
            int backlogDocumentsCounter = 0;
            int? backlogDocumentFirstNumber = null;
            DateTime? backlogDocumentFirstDateTime = null;
            GetBacklogDocumentsInfo(ref backlogDocumentsCounter, ref backlogDocumentFirstNumber, ref backlogDocumentFirstDateTime);

            // Flags the device has no counterpart for are sent as false.
            var result = new { KKTRegistrationNumber = kKTRegistrationNumber, SerialNumber = serialNumber, EcrSoftVersion = ecrSoftVersion, FiscalMode = fiscalMode, IsStorageMode = false, KKMVersion = fFDVer, KKTVersion = fFDVer, KKMSerialNumber = kKMSerialNumber, DocumentNumber = documentNumber, CurrentTime = date, OrganizationName = organizationName, KKTINN = kKTINN, OrganizationAddress = organizationAddress, FFDVersion = fFDVer, TaxVariant = taxVariant, IsSessionOpened = isSessionOpened, CheckPaperPresent = checkPaperPresent, CoverStatus = coverStatus, IsOfflineMode = isOfflineMode, IIsInternetMode = iIsInternetMode, IsServiceMode = iIsServiceMode, AgentModes = agentModes, IsPrinterError = isPrinterError, BarcodeTruncated = false, ReportPrintingCompleted = false, WarningDifferences = false, S6 = string.Empty, TAPPSerialNumber = ofdName, FLASHSerialNumber = ofdInn, BlockOverflowActivatorClosed = false, IsServiceDocumentMode = false, ItsWarningMarkingCode = false, IsWarningNotSent = backlogDocumentsCounter > 0, IsWarningSenderEmailIsNecessary = false, IsWarningPaymentsOutrunCalculations = false, S4 = fnsWebSite, S5 = senderEmail };
            LoggerHelper("RPC: Получить параметры ККТ: СТОП");
            return result;
        }

        #endregion

        #region RPC: СМЕНА

        /// <summary>
        /// RPC: открытие смены. Открытая смена сначала закрывается
        /// </summary>
        private object RPC_OpenSession(Command command)
        {
            LoggerHelper("RPC: Открытие смены");
            // Any receipt still open is dealt with first. WhetherSessionOpened then refreshes
            // sessionOpened, which the next check reads.
            CheckCurrentStateAndCancelCheck();
            WhetherSessionOpened();

            // An open shift, expired or not, is closed with CloseSession's defaults, so the
            // command's PrintRequired does not apply to that closing.
            if (sessionOpened)
            {
                CloseSession();
            }

            // SessionCashier is set from the command before OpenSession runs, and PrintRequired is
            // passed on to it.
            SessionCashier = CommandCashierToCheckCashier(command).Cashier;
            OpenSession(command.PrintRequired);

            // State is read again after opening. ShiftIsOpenFrom1CChanged then tells the
            // subscribed queue that the shift was opened by a remote command.
            WhetherSessionOpened();
            ShiftIsOpenFrom1C = true;
            ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);

            // The shift number is read after opening, so it is the new shift's number.
            QueryData(LIBFPTR_DT_SHIFT_STATE);
            var sessionNumber = driver.getParamInt(LIBFPTR_PARAM_SHIFT_NUMBER);
            LoggerHelper("Смена открыта");
            LoggerHelper($"\tномер смены: {sessionNumber}");

            dynamic result = new ExpandoObject();
            result.SessionNumber = sessionNumber;
            result.DocumentNumber = GetLastDocumentNumber();

            bool urgentReplacementFN = false;
            bool memoryOverflowFN = false;
            bool resourcesExhaustionFN = false;
            bool ofdTimeout = false;
            // The arguments follow GetFNWarningFlags's order, with resource exhaustion before
            // memory overflow. The expiry date is added to the same flags object.
            GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref ofdTimeout);
            dynamic fnWarningFlags = new ExpandoObject();
            fnWarningFlags.UrgentReplacementFN = urgentReplacementFN;
            fnWarningFlags.MemoryOverflowFN = memoryOverflowFN;
            fnWarningFlags.ResourcesExhaustionFN = resourcesExhaustionFN;
            fnWarningFlags.OFDtimeout = ofdTimeout;
            fnWarningFlags.FNValidityDate = GetExpireDate();
            result.OutputParameters = fnWarningFlags;
            return result;
        }

        /// <summary>
        /// RPC: закрытие смены. Закрытую смену закрыть нельзя: команда помечается ошибкой
        /// </summary>
        private dynamic RPC_CloseSession(Command command)
        {
            LoggerHelper("RPC: Закрытие смены");

            CheckCurrentStateAndCancelCheck();
            WhetherSessionOpened();

            // A closed shift is reported twice: the command is marked as an error through
            // CheckMark with its id, and the thrown exception becomes an error reply in
            // ProcessCommand.
            if (!sessionOpened)
            {
                CheckMark?.Invoke(this, new CheckMarkEventArgs() { Mark = Mark.Error, Id = command.Id });

                throw new KKMException(-32001, "Смена закрыта - операция невозможна");
            }

            // The number and the receipts of the shift are read before it is closed.
            FnQueryData(LIBFPTR_FNDT_SHIFT);
            var sessionNumber = driver.getParamInt(LIBFPTR_PARAM_SHIFT_NUMBER);
            var receiptsCount = driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER);

            // The command's cashier is set before CloseSession, which also receives the command's
            // PrintRequired.
            SessionCashier = CommandCashierToCheckCashier(command).Cashier;
            CloseSession(command.PrintRequired);

            ShiftIsOpenFrom1C = false;
            ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);

            LoggerHelper("Смена закрыта");
            LoggerHelper($"\tномер смены: {sessionNumber}");

            // State is read again after closing, so sessionOpened follows the device for later
            // commands.
            WhetherSessionOpened();

            // The settlements data is read after the close and then extended. It gets the shift
            // number read before closing, the last document number, the storage expiry date, and
            // the receipt count of the closed shift as DocumentsCounter.
            dynamic result = GetReportCurrentStatusOfSettlementsData();
            result.SessionNumber = sessionNumber;
            result.DocumentNumber = GetLastDocumentNumber();
            result.OutputParameters.FNValidityDate = GetExpireDate();
            result.OutputParameters.DocumentsCounter = receiptsCount;

            return result;
        }

        /// <summary>
        /// Номер последнего фискального документа
        /// </summary>
        private uint GetLastDocumentNumber()
        {
            FnQueryData(LIBFPTR_FNDT_LAST_DOCUMENT);
            return driver.getParamInt(LIBFPTR_PARAM_DOCUMENT_NUMBER);
        }

        /// <summary>
        /// Чек, который несет только кассира команды
        /// </summary>
        private Check CommandCashierToCheckCashier(Command command)
        {
            // Only Cashier is filled, and callers read nothing else from this check.
            return new Check() { Cashier = new Cashier { Name = command.Cashier, Inn = command.CashierVATIN } };
        }

        #endregion

        #region RPC: ДОКУМЕНТЫ

        /// <summary>
        /// RPC: печать текстового документа
        /// </summary>
        private void RPC_PrintTextDocument(Check check)
        {
            CheckCurrentStateAndCancelCheck();

            LoggerHelper("RPC: Печать текстового документа");

            driver.beginNonfiscalDocument();
            ProcessError();

            foreach (var printPosition in check.PrintPositions)
            {
                // A position typed TextString prints its text. Any other type is treated as a
                // barcode, so its Barcode must not be null.
                if (printPosition.Type == "TextString")
                {
                    LoggerHelper("\t" + printPosition.Texts);
                    driver.setParam(LIBFPTR_PARAM_TEXT, printPosition.Texts);
                    driver.printText();
                }
                else
                {
                    LoggerHelper("\t" + printPosition.Barcode.BarcodeData);

                    uint barcodeType;
                    // Only these four type names are mapped, matched exactly with case.
                    switch (printPosition.Barcode.BarcodeType)
                    {
                        case "EAN8":
                            barcodeType = LIBFPTR_BT_EAN_8;
                            break;
                        case "EAN13":
                            barcodeType = LIBFPTR_BT_EAN_13;
                            break;
                        case "CODE39":
                            barcodeType = LIBFPTR_BT_CODE_39;
                            break;
                        case "QR":
                            barcodeType = LIBFPTR_BT_QR;
                            break;
                        default:
                            // An unknown type prints an error line, so the document still finishes.
                            driver.setParam(LIBFPTR_PARAM_TEXT, "Ошибка печати штрихкода: не поддерживаемый тип");
                            driver.printText();
                            ProcessError();
                            continue;
                    }

                    driver.setParam(LIBFPTR_PARAM_BARCODE, printPosition.Barcode.BarcodeData);
                    driver.setParam(LIBFPTR_PARAM_BARCODE_TYPE, barcodeType);
                    driver.setParam(LIBFPTR_PARAM_ALIGNMENT, LIBFPTR_ALIGNMENT_CENTER);
                    driver.printBarcode();
                }

                // Printing stops at the first failing position.
                ProcessError();
            }

            // The document is closed only after every position has printed.
            driver.endNonfiscalDocument();
            ProcessError();

            LoggerHelper("Текстовый документ распечатан");
        }

        /// <summary>
        /// RPC: внесение/выемка наличных
        /// </summary>
        private void RPC_CashInOutcome(Check check)
        {
            CheckCurrentStateAndCancelCheck();

            LoggerHelper("RPC: Печать чека внесения/выемки");

            // The electronic flag is set before CashInOut so it applies to this document. With
            // Print true, the flag is not set.
            if (!check.Print)
            {
                driver.setParam(LIBFPTR_PARAM_DOCUMENT_ELECTRONICALLY, true);
            }

            // Only the first position's Total is passed, its sign tells cash-in from cash-out.
            CashInOut(check.Positions[0].Total);

            LoggerHelper("Печать чека внесения/выемки завершена");
        }

        /// <summary>
        /// RPC: печать отчета без гашения (Х-отчет)
        /// </summary>
        private void RPC_PrintXReport()
        {
            LoggerHelper("RPC: Печать отчета без гашения (Х-отчет)");
            PrintReportWithoutCleaning();
        }

        /// <summary>
        /// RPC: печать отчета о текущем состоянии расчетов
        /// </summary>
        private void RPC_PrintReportCurrentStatusOfSettlementsData(Command command)
        {
            LoggerHelper("RPC: Печать отчета о текущем состоянии расчетов");

            // With PrintRequired false, the electronic flag is set before the report type and
            // report call so it applies to this report.
            if (!command.PrintRequired)
            {
                driver.setParam(LIBFPTR_PARAM_REPORT_ELECTRONICALLY, true);
            }

            driver.setParam(LIBFPTR_PARAM_REPORT_TYPE, LIBFPTR_RT_OFD_EXCHANGE_STATUS);
            driver.report();
            ProcessError();
            CheckDocumentClosed();

            LoggerHelper("Отчет напечатан");
        }

        private void RPC_OpenCashDrawer()
        {
            LoggerHelper("RPC: Открыть денежный ящик");
            driver.openDrawer();
            ProcessError();
        }

        #endregion

        #region RPC: СОСТОЯНИЕ

        /// <summary>
        /// RPC: получение текущего статуса. Состояние смены: 1 - закрыта, 2 - открыта, 3 - истекла
        /// </summary>
        private dynamic RPC_GetCurrentStatus()
        {
            // Any open receipt is dealt with before the status is read.
            CheckCurrentStateAndCancelCheck();

            // The receipt and shift numbers come from one status query and are read before the
            // backlog query below.
            QueryData(LIBFPTR_DT_STATUS);
            var checkNumber = driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER);
            var sessionNumber = driver.getParamInt(LIBFPTR_PARAM_SHIFT_NUMBER);

            dynamic commandResult = new ExpandoObject();
            commandResult.CheckNumber = checkNumber;
            commandResult.SessionNumber = sessionNumber;
            // The shift state is sent as a number through ToRpcShiftState.
            commandResult.SessionState = ToRpcShiftState(ReadShiftState());

            int backlogDocumentCounter = 0;
            int? backlogDocumentFirstNumber = null;
            DateTime? backlogDocumentFirstDateTime = null;
            GetBacklogDocumentsInfo(ref backlogDocumentCounter, ref backlogDocumentFirstNumber, ref backlogDocumentFirstDateTime);

            dynamic statusParameters = new ExpandoObject();
            statusParameters.BacklogDocumentCounter = backlogDocumentCounter;

            // The first backlog number and time are added only when documents wait, so the reply
            // has those members only then. The .Value read relies on GetBacklogDocumentsInfo
            // setting the time whenever the count is positive.
            if (backlogDocumentCounter > 0)
            {
                statusParameters.BacklogDocumentFirstNumber = backlogDocumentFirstNumber;
                statusParameters.BacklogDocumentFirstDateTime = backlogDocumentFirstDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss");
            }

            commandResult.StatusParameters = statusParameters;
            return commandResult;
        }

        private static int ToRpcShiftState(KkmSessionStatus status)
        {
            // Any status other than Opened or Expired, Closed included, is reported as a closed
            // shift.
            switch (status)
            {
                case KkmSessionStatus.Opened:
                    return (int)RpcShiftStateEnum.OPEN_SESSION;
                case KkmSessionStatus.Expired:
                    return (int)RpcShiftStateEnum.SESSION_EXPIRED;
                default:
                    return (int)RpcShiftStateEnum.CLOSED_SESSION;
            }
        }

        /// <summary>
        /// Данные отчета о текущем состоянии расчетов: чеки и документы смены, флаги ФН, неотправленные документы
        /// </summary>
        private object GetReportCurrentStatusOfSettlementsData()
        {
            // The receipt count comes from the storage's shift data and the documents count from a
            // second query; each is read right after its own query.
            FnQueryData(LIBFPTR_FNDT_SHIFT);
            var receiptNumber = driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER);
            FnQueryData(LIBFPTR_FNDT_DOCUMENTS_COUNT_IN_SHIFT);
            var numberOfDocuments = driver.getParamInt(LIBFPTR_PARAM_DOCUMENTS_COUNT);

            bool urgentReplacementFN = false;
            bool memoryOverflowFN = false;
            bool resourcesExhaustionFN = false;
            bool oFDTimeout = false;
            GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref oFDTimeout);

            int backlogDocumentsCounterLocal = 0;
            int? backlogDocumentFirstNumber = null;
            DateTime? backlogDocumentFirstDateTime = null;
            GetBacklogDocumentsInfo(ref backlogDocumentsCounterLocal, ref backlogDocumentFirstNumber, ref backlogDocumentFirstDateTime);

            dynamic response = new ExpandoObject();
            dynamic outputParameters = new ExpandoObject();
            outputParameters.NumberOfChecks = receiptNumber;
            outputParameters.NumberOfDocuments = numberOfDocuments;
            outputParameters.BacklogDocumentsCounter = backlogDocumentsCounterLocal;
            // As in the status reply, the first backlog number and time are present only when the
            // count is positive.
            if (backlogDocumentsCounterLocal > 0)
            {
                outputParameters.BacklogDocumentFirstNumber = backlogDocumentFirstNumber;
                outputParameters.BacklogDocumentFirstDateTime = backlogDocumentFirstDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss");
            }

            outputParameters.UrgentReplacementFN = urgentReplacementFN;
            outputParameters.MemoryOverflowFN = memoryOverflowFN;
            outputParameters.ResourcesExhaustionFN = resourcesExhaustionFN;
            // ResourcesFN is always sent as 0, since no device value is read for it.
            outputParameters.ResourcesFN = 0;
            outputParameters.OFDTimeout = oFDTimeout;
            response.OutputParameters = outputParameters;
            return response;
        }

        private int RPC_GetLineLength()
        {
            LoggerHelper("RPC: Получить ширину строки");
            int lineLength = GetLineLength();
            LoggerHelper($"\tширина строки: {lineLength}");
            return lineLength;
        }

        /// <summary>
        /// Two results come back through ref. First the last document's date and time are read,
        /// then the shift's receipt count; each is read before the next query.
        /// </summary>
        private void RPC_GetDocumentOutputParametersAdditionals(ref int checkNumber, ref string dateTime)
        {
            FnQueryData(LIBFPTR_FNDT_LAST_DOCUMENT);
            dateTime = driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");
            FnQueryData(LIBFPTR_FNDT_SHIFT);
            checkNumber = (int)driver.getParamInt(LIBFPTR_PARAM_RECEIPT_NUMBER);
        }

        private void RPC_GetOutputParametersAdditionalsStateInfo(ref int shiftState, ref string dateTime)
        {
            // ShiftDateTime in the reply is the last document's time, not the time the shift
            // opened.
            shiftState = ToRpcShiftState(GetShiftState());
            FnQueryData(LIBFPTR_FNDT_LAST_DOCUMENT);
            dateTime = driver.getParamDateTime(LIBFPTR_PARAM_DATE_TIME).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        private decimal RPC_GetCashBalance()
        {
            QueryData(LIBFPTR_DT_CASH_SUM);
            // The driver's double is converted to decimal, which keeps up to 15 significant
            // digits.
            return (decimal)driver.getParamDouble(LIBFPTR_PARAM_SUM);
        }

        /// <summary>
        /// Счетчики по типу чека: необнуляемая сумма и количество чеков за смену. Коррекции не считаются
        /// </summary>
        private OperationCounters GetOperationCounters(int receiptType)
        {
            var counters = new OperationCounters();

            // The receipt type is set before each of the two queries, and both use the same type.
            driver.setParam(LIBFPTR_PARAM_RECEIPT_TYPE, (uint)receiptType);
            QueryData(LIBFPTR_DT_NON_NULLABLE_SUM);
            counters.TotalChecksAmount = (decimal)driver.getParamDouble(LIBFPTR_PARAM_SUM);

            driver.setParam(LIBFPTR_PARAM_RECEIPT_TYPE, (uint)receiptType);
            QueryData(LIBFPTR_DT_RECEIPT_COUNT);
            counters.CheckCount = (int)driver.getParamInt(LIBFPTR_PARAM_DOCUMENTS_COUNT);

            counters.CorrectionCheckCount = 0;
            counters.TotalCorrectionChecksAmount = 0m;
            return counters;
        }

        #endregion

        #region RPC: МАРКИРОВКА

        private object RPC_RequestKM(RequestMarkingCodeParams requestKM)
        {
            LoggerHelper("RPC: Запрос КМ");
            LoggerHelper("\tGUID: " + requestKM.GUID);
            // With no measure given, the quantity is checked with Measure(0).
            Measure measure = requestKM.MeasureOfQuantity != null ? new Measure(requestKM.MeasureOfQuantity) : new Measure(0);
            // The code as received goes through MarkCode's GetMarkingCode before validation.
            var markingCode = new MarkCode { Unknown = requestKM.MarkingCode }.GetMarkingCode();

            // FractionalQuantity and NotSendToServer are passed through as received. The device's
            // answer decides the result saved below.
            var validationResult = CheckMarkingCode((PlaningMarkingStatus)requestKM.PlannedStatus, (decimal)requestKM.Quantity, measure, markingCode, requestKM.FractionalQuantity, requestKM.NotSendToServer);

            // Kept for GetProcessingKMResult; each request overwrites the previous one. A code
            // that was not sent to the server has to be handed over later.
            processingKMResult.GUID = requestKM.GUID;
            processingKMResult.Result = validationResult == KMStatusInfo.Ok;
            processingKMResult.ResultCode = (int)validationResult;
            processingKMResult.StatusInfo = (int)validationResult;
            // HandleCode comes from the driver's request-sent flag left by the check: 0 when set,
            // 4 when not.
            processingKMResult.HandleCode = driver.getParamBool(LIBFPTR_PARAM_IS_REQUEST_SENT) ? 0 : 4;

            // The reply only echoes which optional inputs were given. The check result itself is
            // fetched later through GetProcessingKMResult.
            return new
            {
                FractionalQuantityUsed = requestKM.FractionalQuantity != null,
                NotSendToServerUsed = requestKM.NotSendToServer
            };
        }

        private void RPC_ConfirmKM(ConfirmMarkingCodeParams inputParams)
        {
            LoggerHelper("RPC: Подтвердить выбытие КМ");
            LoggerHelper("\tGUID: " + inputParams.GUID);
            // Any confirmation type other than Confirm declines the code.
            if (inputParams.ConfirmationType == ConfirmationKMType.Confirm)
            {
                driver.acceptMarkingCode();
                LoggerHelper("\tКМ будет реализована в составе документа о реализации маркированного товара.");
            }
            else
            {
                driver.declineMarkingCode();
                LoggerHelper("\tКМ не будет реализована. НЕ войдет в документ о реализации маркированного товара.");
            }

            // One error check covers either driver call.
            ProcessError();
        }

        #endregion

        #region КОМАНДЫ

        /// <summary>
        /// Dispatches the current remote command by method name and answers through
        /// CommandResponce; an error becomes a reply with its code and description.
        /// </summary>
        private void ProcessCommand()
        {
            try
            {
                // Method names are matched exactly, case included. An unknown name is answered
                // with code -32000 and no exception.
                switch (command.Method)
                {
                    case "GetDataKKT":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = RPC_GetDataKKT()
                        });
                        break;
                    case "OpenShift":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = RPC_OpenSession(command)
                        });
                        break;
                    case "CloseShift":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = RPC_CloseSession(command)
                        });
                        break;
                    case "ProcessCheck":
                    case "ProcessCorrectionCheck":
                        {
                            // Check and correction check share one path. The command data becomes
                            // a Check, FormatPositions splits positions so each price times
                            // quantity equals its total, and the check is processed. A nonzero
                            // result is turned into an exception so the catch below answers it.
                            int rpcResult = ProcessCheck(CheckFormatter.FormatPositions(StructureConverter.GetCheckFromCommand(command.Data)), false, false);
                            if (rpcResult != 0)
                            {
                                // The program's own codes carry their own text; a driver code
                                // goes with the text ProcessError left in Error.
                                if (rpcResult <= -10000)
                                {
                                    throw KKMException.KKMExceptionExtension.FromCode(rpcResult);
                                }

                                throw new KKMException(rpcResult, Error);
                            }

                            // Only a zero result reaches this reply, which GenerateResponceCheck
                            // builds.
                            CommandResponce?.Invoke(this, new RpcEventResultArgs
                            {
                                Data = GenerateResponceCheck()
                            });
                            break;
                        }
                    case "PrintTextDocument":
                        RPC_PrintTextDocument(StructureConverter.GetCheckFromCommand(command.Data));
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "CashInOutcome":
                        RPC_CashInOutcome(StructureConverter.GetCheckFromCommand(command.Data));
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "PrintXReport":
                        RPC_PrintXReport();
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "GetCurrentStatus":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = RPC_GetCurrentStatus()
                        });
                        break;
                    case "ReportCurrentStatusOfSettlements":
                        // The report is made first, then the settlements data is read fresh for
                        // the reply.
                        RPC_PrintReportCurrentStatusOfSettlementsData(command);
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = GetReportCurrentStatusOfSettlementsData()
                        });
                        break;
                    case "OpenCashDrawer":
                        RPC_OpenCashDrawer();
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "GetLineLength":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { LineLength = RPC_GetLineLength() }
                        });
                        break;
                    case "OpenSessionRegistrationKM":
                        // The driver keeps no registration session: the command only answers OK.
                        LoggerHelper("RPC: Открыть сессию регистрации КМ");
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "CloseSessionRegistrationKM":
                        LoggerHelper("RPC: Закрыть сессию регистрации КМ");
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "RequestKM":
                        // The handler's echo is wrapped as RequestKMResult, while the check result
                        // waits in processingKMResult.
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { RequestKMResult = RPC_RequestKM(StructureConverter.GetRequestKMFromCommand(command.Data)) }
                        });
                        break;
                    case "GetProcessingKMResult":
                        LoggerHelper("RPC: Получить результаты запроса КМ");
                        // Returns what the last RequestKM stored; a second request overwrites the
                        // first.
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { ProcessingCode = 0, ProcessingKMResult = processingKMResult }
                        });
                        break;
                    case "ConfirmKM":
                        RPC_ConfirmKM(StructureConverter.GetConfirmMarkingCodeParamsFromCommand(command.Data));
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Result = "OK" }
                        });
                        break;
                    case "GetDocumentOutputParametersAdditionals":
                        {
                            int checkNumber = 0;
                            string dateTime = string.Empty;
                            RPC_GetDocumentOutputParametersAdditionals(ref checkNumber, ref dateTime);
                            CommandResponce?.Invoke(this, new RpcEventResultArgs
                            {
                                Data = new { CheckNumber = checkNumber, DateTime = dateTime }
                            });
                            break;
                        }
                    case "GetOutputParametersAdditionalsStateInfo":
                        {
                            int state = 0;
                            string dateTime = string.Empty;
                            RPC_GetOutputParametersAdditionalsStateInfo(ref state, ref dateTime);
                            CommandResponce?.Invoke(this, new RpcEventResultArgs
                            {
                                Data = new { ShiftState = state, ShiftDateTime = dateTime }
                            });
                            break;
                        }
                    case "GetOutputParametersAdditionalsCashBalance":
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { CashBalance = RPC_GetCashBalance() }
                        });
                        break;
                    case "GetOutputParametersAdditionalsOperationCounters":
                        // The four counter calls run one after another on the same driver, each
                        // setting its own receipt type before querying.
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new
                            {
                                CountersType1 = GetOperationCounters(LIBFPTR_RT_SELL).ToObject(),
                                CountersType2 = GetOperationCounters(LIBFPTR_RT_SELL_RETURN).ToObject(),
                                CountersType3 = GetOperationCounters(LIBFPTR_RT_BUY).ToObject(),
                                CountersType4 = GetOperationCounters(LIBFPTR_RT_BUY_RETURN).ToObject()
                            }
                        });
                        break;
                    default:
                        CommandResponce?.Invoke(this, new RpcEventResultArgs
                        {
                            Data = new { Message = "Unsupported method", Code = -32000 }
                        });
                        break;
                }
            }
            catch (KKMException ex)
            {
                // A KKMException keeps its own code and text in the reply, and nothing is logged
                // in this branch.
                CommandResponce?.Invoke(this, new RpcEventResultArgs
                {
                    Data = new { Message = ex.ErrorDecription, Code = ex.ErrorCode }
                });
            }
            catch (Exception ex)
            {
                // Any other failure is answered too: the 1C call waits for a reply, and the task
                // loop goes on.
                LoggerHelper(ex.Message, true);
                CommandResponce?.Invoke(this, new RpcEventResultArgs
                {
                    Data = new { Message = ex.Message, Code = (int)KkmCustomError.UnknownError }
                });
            }
        }

        #endregion
    }
}
