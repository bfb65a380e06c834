/*
 * Drives a fiscal register through the shared `driver` object. It reads the shift and backlog
 * status, collects device and registration data, prints FFD 1.2 receipts with marking-code checks,
 * and prints X-reports, free-form text documents and cash in/out slips. Every driver command is
 * followed by `ProcessError()`, which checks the result of the call before the next step runs.
 * `driver.Password` is switched to `SysadminPassword` for service and status commands and set back
 * to 1 for receipt operations. Because the driver keeps its properties between calls, each method
 * sets every input it relies on before issuing a command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using AustinHarris.JsonRpc;
using DrvFRLib;
using MiscUtil.Conversion;
using WinPos.Helpers;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    internal partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the JSON-RPC status object with `CheckNumber`, `SessionNumber`, `SessionState`
        /// and a nested `StatusParameters` holding the count of documents the fiscal storage still
        /// reports as unconfirmed. It has a side effect: if the short status shows an open
        /// document, that document is cancelled before the full status is read.
        /// </summary>
        private object GetCurrentStatus()
        {
            int sessionNumber = 0, checkNumber = 0;
            driver.Password = SysadminPassword;
            driver.GetShortECRStatus();
            ProcessError();
            // The short status is read first only to detect an open document. The full
            // `GetECRStatus` then runs after any cancel, so the reported mode reflects the state
            // after cancelling.
            if (driver.ECRMode == (int)ShtrihKkmMode.HAVE_OPEN_DOCUMENT)
            {
                driver.SysAdminCancelCheck();
                ProcessError();
            }
            driver.GetECRStatus();
            ProcessError();
            // Maps the register's mode onto the RPC shift-state enum. Any mode other than the
            // three session states, such as a mode that is still busy, raises a JSON-RPC error
            // -32000 instead of returning a value.
            var mode = driver.ECRMode switch {
                (int)ShtrihKkmMode.OPEN_SESSION => (int)RpcShiftStateEnum.OPEN_SESSION,
                (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED => (int)RpcShiftStateEnum.SESSION_EXPIRED,
                (int)ShtrihKkmMode.CLOSED_SESSION => (int)RpcShiftStateEnum.CLOSED_SESSION,
                _ => throw new JsonRpcException(-32000, "Не поддерживаемый режим ККТ", null),
            };
            // `OpenDocumentNumber` is read straight after `GetECRStatus`, before later commands
            // can overwrite the driver's fields.
            checkNumber = driver.OpenDocumentNumber;
            driver.FNGetCurrentSessionParams();
            ProcessError();
            sessionNumber = driver.SessionNumber;
            driver.FNGetUnconfirmedDocCount();
            ProcessError();
            var backlogDocumentCounter = driver.DocumentCount;
            dynamic result = new ExpandoObject();
            result.CheckNumber = checkNumber;
            result.SessionNumber = sessionNumber;
            result.SessionState = mode;
            dynamic status = new ExpandoObject();
            status.BacklogDocumentCounter = backlogDocumentCounter;
            // The first-backlog-document fields are added only when there are unconfirmed
            // documents. With a count of 0, `StatusParameters` carries just the counter.
            if (backlogDocumentCounter > 0)
            {
                driver.FNGetInfoExchangeStatus();
                ProcessError();
                var backlogDocumentFirstNumber = driver.DocumentNumber;
                // A month or day of 0 from the driver is replaced by 1, because `DateTime` rejects
                // 0 for either. For example, day 0 becomes the first of that month.
                var myDateTime = new DateTime(driver.Date.Year, driver.Date.Month == 0 ? 1 : driver.Date.Month,
                    driver.Date.Day == 0 ? 1 : driver.Date.Day, driver.Time.Hour,
                    driver.Time.Minute, driver.Time.Second);
                // Formatted as an ISO-like local timestamp with no zone suffix, for example
                // yyyy-MM-ddTHH:mm:ss.
                var backlogDocumentFirstDateTime = myDateTime.ToString("yyyy-MM-ddTHH:mm:ss");
                status.BacklogDocumentFirstNumber = backlogDocumentFirstNumber;
                status.BacklogDocumentFirstDateTime = backlogDocumentFirstDateTime;
            }
            result.StatusParameters = status;
            // Restores the ordinary password used by the receipt commands after the sysadmin
            // queries.
            driver.Password = 1;
            return result;
        }

        /// <summary>
        /// Collects registration, fiscal storage, tax and work-mode data into a single anonymous
        /// object whose upper-case property names form the RPC result. Every query runs under
        /// `SysadminPassword`, which is reset to 1 just before returning.
        /// </summary>
        private object GetDataKKT()
        {
            // Sixteen flags start false and are filled in through `ref` by `GetWorkModeInfo` and
            // `GetWorkModeInfoEx`. A flag the helpers do not set stays false in the result.
            var isWorkingMode1 = false;
            var isWorkingMode2 = false;
            var isWorkingMode3 = false;
            var isWorkingMode4 = false;
            var isWorkingMode5 = false;
            var isWorkingMode6 = false;
            var isWorkingModeEx1 = false;
            var isWorkingModeEx2 = false;
            var isWorkingModeEx3 = false;
            var isWorkingModeEx4 = false;
            var isWorkingModeEx5 = false;
            var isWorkingModeEx6 = false;
            var isWorkingModeEx7 = false;
            var isWorkingModeEx8 = false;
            var isWorkingModeEx9 = false;
            var isWorkingModeEx10 = false;
            ReflectionHelper();
            LoggerHelper("RPC: Получить параметры ККТ");
            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            ProcessError();
            var firmware = driver.ECRSoftVersion;

            // `GetKKMINN` may change the driver password itself, so the password is set again
            // before the next fiscal-storage query.
            var utn = GetKKMINN();

            driver.Password = SysadminPassword;
            driver.FNGetFiscalizationResult();
            ProcessError();
            // Registration number, date, time and document number all come from the single
            // `FNGetFiscalizationResult` call above. They must be read before any other command
            // replaces those driver fields.
            var regNumber = driver.KKTRegistrationNumber.Trim();
            var fiscalDateTime = driver.Date.ToString("yyyy-MM-dd") + "T" + driver.Time.ToString("HH:mm:ss");
            var fiscalDocumentNumber = driver.DocumentNumber.ToString();
            
            // `WorkMode` feeds the six basic flags plus `Ex9` and `Ex10`, while `WorkModeEx` below
            // feeds `Ex1` to `Ex8`. Both are read from the driver state left by the
            // fiscalization-result query.
            GetWorkModeInfo(driver.WorkMode,
                ref isWorkingMode1, ref isWorkingMode2, ref isWorkingMode3,
                ref isWorkingMode4, ref isWorkingMode5, ref isWorkingMode6,
                ref isWorkingModeEx9, ref isWorkingModeEx10);

            GetWorkModeInfoEx(driver.WorkModeEx,
                ref isWorkingModeEx1, ref isWorkingModeEx2, ref isWorkingModeEx3,
                ref isWorkingModeEx4, ref isWorkingModeEx5, ref isWorkingModeEx6,
                ref isWorkingModeEx7, ref isWorkingModeEx8);

            var ffdVersion = GetFFDVersion();

            // Fields are read by column number from the fiscal storage table. Only the
            // activation-date field is trimmed.
            var s_1117 = ReadTableData(TableFiscalStorage, 14);
            var s_1018 = ReadTableData(TableFiscalStorage, 10);
            var s_1019 = ReadTableData(TableFiscalStorage, 12).Trim();
            var s_1061 = ReadTableData(TableFiscalStorage, 13);
            var s_1073 = ReadTableData(TableFiscalStorage, 15);

            var taxVariantData = ReadTableData(TableFiscalStorage, 5);
            var taxVariant = ParseTaxVariant(taxVariantData);

            driver.Password = SysadminPassword;
            driver.FNGetSerial();
            ProcessError();
            // `FNGetSerial` and `ReadSerialNumber` both report through `driver.SerialNumber`. The
            // first value must be copied here before the second call overwrites it with the
            // factory serial.
            var serialNumber = driver.SerialNumber;
            driver.ReadSerialNumber();
            ProcessError();
            var factorySerialNumber = driver.SerialNumber;

            driver.FNGetStatus();
            ProcessError();
            // True only when the fiscal storage life state equals `FNStateFiscalMode`.
            var isInFiscalMemory = driver.FNLifeState == FNStateFiscalMode;

            // The payment-address field is optional. If reading it throws `KKMException`, it stays
            // an empty string and the rest of the data is still returned.
            var s_1060 = string.Empty;
            try
            {
                s_1060 = ReadTableData(TableFiscalization, 12);
            }
            catch (KKMException)
            { }

            // The agent field follows the same pattern: on `KKMException` it remains empty.
            // `taxVariantData` is reused here to hold the raw table value passed to `ParseAgent`.
            var s_1057 = string.Empty;
            try
            {
                taxVariantData = ReadTableData(TableFiscalStorage, 16);
                ProcessError();

                s_1057 = ParseAgent(taxVariantData);
            }
            catch (KKMException)
            { }

            var result = new { REGNUMBER = regNumber, FACTORYNUMBER = factorySerialNumber, FIRMWARE = firmware, ISINFISCALMEMORY = isInFiscalMemory, ISPRINTER = false, VERSIONKKT = ffdVersion, FFDVERSIONKKT = ffdVersion, FNSERIALNUMBER = serialNumber, FISCALDOCUMENTDATE = fiscalDateTime, FISCALDOCUMENTNUMBER = fiscalDocumentNumber, FISCALNUMBER = OrganizationName, UTN = utn, ADDRESS = OrganizationAddress, OFDNAME = s_1117, TAXTYPE = taxVariant, WORKMODE2 = isWorkingMode2, WORKMODE1 = isWorkingMode1, WORKMODE4 = isWorkingMode4, WORKMODEEX1 = isWorkingModeEx1, WORKMODEEX2 = isWorkingModeEx2, WORKMODEEX3 = isWorkingModeEx3, AGENTINFO = s_1057, WORKMODE5 = isWorkingMode5, WORKMODE6 = isWorkingMode6, WORKMODEEX4 = isWorkingModeEx4, WORKMODE3 = isWorkingMode3, PAYMENTADDRESS = s_1060, DFN = s_1018, DFNACTIVATIONDATE = s_1019, WORKMODEEX5 = isWorkingModeEx5, WORKMODEEX6 = isWorkingModeEx6, WORKMODEEX7 = isWorkingModeEx7, WORKMODEEX8 = isWorkingModeEx8, WORKMODEEX9 = isWorkingModeEx9, WORKMODEEX10 = isWorkingModeEx10, OFDINN = s_1061, SITE = s_1073 };
            driver.Password = 1;

            return result;
        }

        /// <summary>
        /// Registers a full FFD 1.2 receipt or correction receipt and always returns 0. Failures
        /// surface as exceptions from `ProcessError` or the marking check. The order is fixed:
        /// marking codes are verified and accepted first, then the check is opened, then each
        /// position is sent with its tags. Check-level properties, payments, tax totals and tax
        /// variant follow, and the check is closed last. With `processMarking` false, the whole
        /// marking-code verification stage is skipped, but codes are still attached to positions.
        /// </summary>
        private int PrintCheckFFD_1_2(Check check, bool processMarking = true)
        {
            ReflectionHelper();
            // The marking buffer is cleared only when at least one position carries a code and
            // marking processing is on. This leaves no earlier codes in the buffer before new ones
            // are checked.
            if (check.Positions.Count(x => x.MarkCode != null) != 0 && processMarking)
            {
                driver.Password = SysadminPassword;
                driver.FNMarkingClearBuffer();
                ProcessError();
            }

            SetTimeZone(check);

            foreach (var position in check.Positions)
            {
                // Wholesale positions are not verified here. Their codes are sent later property
                // by property without the acceptance step.
                if (!position.Wholesale && position.MarkCode != null && processMarking)
                {
                    LoggerHelper("Начало проверки КМ");
                    if (position.MeasurementUnit == null)
                    {
                        // `BeginCheckingMarkingCode` needs a measure, so a missing one defaults to
                        // `Measure(0)`. The same default is applied again during registration.
                        position.MeasurementUnit = new Measure(0);
                    }

                    BeginCheckingMarkingCode(position.PlannedStatus, position.Quantity, position.MeasurementUnit,
                        position.MarkCode, position.MarkQuantity, false);
                    // The server check status and the planned status are stored back on the
                    // caller's marking-code object, so the caller can read the verification result
                    // after printing.
                    position.MarkCode.ValidationResult = (uint) driver.KMServerCheckingStatus;
                    position.MarkCode.PlaningMarkingStatus = (int) position.PlannedStatus;
                    var isValid = MarkingCodeParser.IsMarkingCodeValid(driver.KMServerCheckingStatus);
                    var statusDescription = MarkingCodeParser.GetMarkingCodeStatusDescription(driver.KMServerCheckingStatus);
                    LoggerHelper("Статус проверки маркировки: " + statusDescription);
                    // An invalid code stops the receipt before the check is opened only when
                    // `RaiseErrorOnInvalidMarking` is set. Otherwise the status is just logged and
                    // the code is still accepted.
                    if (!isValid && RaiseErrorOnInvalidMarking)
                    {
                        throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.MarkingIsNotVald);
                    }

                    LoggerHelper("Подтверждение реализации товара с указанным КМ");
                    driver.FNAcceptMakringCode();
                    ProcessError();
                    LoggerHelper($"\tРезультат подтверждения КМ. (Тег 2106): {driver.KMServerCheckingStatus}");
                    LoggerHelper("Конец проверки КМ");
                }
            }

            driver.Password = 1;

            // Works on a copy of the per-rate tax totals, so sums added for this check do not
            // accumulate in the shared field across receipts.
            var taxValueSumDicttionary = new Dictionary<int, decimal>(this.taxValueSumDicttionary);
            LoggerHelper("Открытие чека ФФД 1.2");

            SetCheckPrintMode(check);
            SetCheckType(check);
            driver.Password = 1;

            // A correction receipt is opened with `FNOpenCheckCorrection` and its correction data
            // is sent right away. A normal receipt uses `OpenCheck`. `ProcessError` below covers
            // either open command.
            if (check.Correction != null)
            {
                driver.FNOpenCheckCorrection();
                LoggerHelper("Чек коррекции открыт");
                SetCorrectionInfo(check);
            }
            else
            {
                driver.OpenCheck();
                LoggerHelper("Чек открыт");
            }

            ProcessError();

            LoggerHelper("Регистрация позиций");
            foreach (var checkPosition in check.Positions)
            {
                LoggerHelper($"Позиция: {check.Positions.IndexOf(checkPosition)}");
                driver.Password = 1;
                // The operation type is set again for every position, because the driver's fields
                // are shared and may have been changed by the previous position's tag commands.
                SetCheckTypeOperation(check);

                var name = checkPosition.Name;
                // Names longer than `KkmConstants.ProductNameLengthFfd105` are cut to that length.
                // The log text states 128, so a 150-character name keeps its first 128 characters.
                if (name.Length > KkmConstants.ProductNameLengthFfd105)
                {
                    LoggerHelper("Ограничиваем длину наименования позиции по требованиям ФФД 1.05 до 128 символов");
                    name = name.Substring(0, KkmConstants.ProductNameLengthFfd105);
                }

                driver.StringForPrinting = name;
                driver.CarryStrings = true;
                LoggerHelper("\tНаименование: " + name);

                driver.Price = checkPosition.Price;
                LoggerHelper($"\tЦена: {checkPosition.Price}");
                driver.Quantity = (double) checkPosition.Quantity;
                LoggerHelper($"\tКоличество: {checkPosition.Quantity}");

                // The position total is passed explicitly through `Summ1`, so the register uses
                // the caller's amount rather than computing price times quantity.
                driver.Summ1Enabled = true;
                driver.Summ1 = checkPosition.Total;
                LoggerHelper($"\tСумма: {checkPosition.Total}");
                // Tax value is turned off by default, so a position with no VAT or a zero VAT sum
                // sends no explicit tax amount.
                driver.TaxValueEnabled = false;

                if (checkPosition.Vat != null)
                {
                    var taxPosition = GetTaxPosition(checkPosition);
                    driver.Tax1 = taxPosition;
                    LoggerHelper("\tСтавка НДС: " + checkPosition.Vat.Number);
                    if (checkPosition.Vat.Sum != decimal.Zero)
                    {
                        driver.TaxValue = checkPosition.Vat.Sum;
                        LoggerHelper($"\tСумма НДС: {(double) checkPosition.Vat.Sum}");

                        // Adds this position's VAT to the copied totals. The rate key returned by
                        // `GetTaxPosition` must already exist in the dictionary, since `+=` on the
                        // indexer reads the current value first.
                        taxValueSumDicttionary[taxPosition] += checkPosition.Vat.Sum;
                    }
                }

                // A zero calculation method means unset and is stored back on the position as
                // `FullPayment`.
                checkPosition.CalculationMethod = checkPosition.CalculationMethod == 0
                    ? PositionPaymentMode.FullPayment
                    : checkPosition.CalculationMethod;
                driver.PaymentTypeSign = (int) checkPosition.CalculationMethod;
                LoggerHelper("\tПризнак способа расчета: " + checkPosition.CalculationMethod.ToDescription());

                // A zero subject defaults to `Product`, but any position with a marking code is
                // forced to `Tm` whatever the caller supplied.
                checkPosition.CalculationSubject = checkPosition.CalculationSubject == 0
                    ? PositionItemType.Product
                    : checkPosition.CalculationSubject;

                if (checkPosition.MarkCode != null)
                {
                    checkPosition.CalculationSubject = PositionItemType.Tm;
                }

                driver.PaymentItemSign = (int) checkPosition.CalculationSubject;
                LoggerHelper("\tПризнак предмета расчета: " + checkPosition.CalculationSubject.ToDescription());

                SetPositionDepartment(checkPosition);

                if (checkPosition.MeasurementUnit == null)
                {
                    checkPosition.MeasurementUnit = new Measure(0);
                }

                LoggerHelper(
                    $"\tМера количества предмета расчета: {checkPosition.MeasurementUnit.GetNumberValue()}");
                driver.MeasureUnit = checkPosition.MeasurementUnit.GetNumberValue();

                // Fractional quantity is set on every position, either with a numerator and
                // denominator or turned off, so the previous position's setting is always
                // replaced.
                if (checkPosition.MarkQuantity != null)
                {
                    LoggerHelper("\tДробное количество маркированного товара");
                    LoggerHelper($"\t\tЧислитель: {checkPosition.MarkQuantity.Numerator}");
                    LoggerHelper($"\t\tЗнаменатель: {checkPosition.MarkQuantity.Denominator}");
                    driver.DivisionalQuantity = true;
                    driver.Numerator = checkPosition.MarkQuantity.Numerator.ToString();
                    driver.Denominator = checkPosition.MarkQuantity.Denominator.ToString();
                }
                else
                {
                    driver.DivisionalQuantity = false;
                }

                // `FNOperation` registers the position. Barcodes and tags sent below attach to
                // this position, so they must come after this call.
                driver.FNOperation();
                ProcessError();

                if (checkPosition.MarkCode != null)
                {
                    // The code bytes become space-separated hex. For example, bytes 01 AB 2F give
                    // "01-AB-2F" from `BitConverter`, and the replace turns that into "01 AB 2F".
                    var markCode = BitConverter.ToString(checkPosition.MarkCode.GetMarkingCode())
                        .Replace("-", " ");
                    if (!string.IsNullOrEmpty(markCode))
                    {
                        LoggerHelper("\tКод товара");
                        if (!checkPosition.Wholesale)
                        {
                            LoggerHelper("\tКМ: " + markCode);
                            driver.BarcodeHex = markCode;
                            driver.FNSendItemBarcode();
                            ProcessError();
                        }
                        else
                        {
                            // For wholesale positions, each non-null property of the marking code
                            // marked with `MarkingAttribute` is converted to text and sent as its
                            // own barcode. Properties without the attribute are ignored.
                            foreach (var prop in checkPosition.MarkCode.GetType().GetProperties())
                            {
                                if (prop.GetValue(checkPosition.MarkCode) != null &&
                                    prop.IsDefined(typeof(MarkingAttribute)))
                                {
                                    var barcode =
                                        MarkingCodeParser.GetMarkingCodeString(
                                            prop.GetValue(checkPosition.MarkCode));

                                    LoggerHelper($"\tКМ {prop.Name}: {barcode}");

                                    driver.BarCode = barcode;
                                    driver.FNSendItemBarcode();
                                    ProcessError();
                                }
                            }
                        }

                        // These log lines only read back the marking type and local check results
                        // the driver reports after the last barcode was sent.
                        LoggerHelper("\tРасширенный тип маркировки товара: " +
                                     ((ShtrihMarkingTypeEx) driver.MarkingTypeEx).ToDescription());
                        LoggerHelper("\tРаспознанный тип маркировки товара: " +
                                     ((ShtrihMarkingType) driver.MarkingType).ToDescription());
                        LoggerHelper($"\tРаспознанный тип КМ (Тег 2100 ФФД): {driver.MarkingType2}");
                        LoggerHelper("\tРезультат проверки КМ:");
                        LoggerHelper("\tСтатус локальной проверки: " +
                                     ((ShtrihCheckItemLocalResult) driver.CheckItemLocalResult)
                                     .ToDescription());
                        LoggerHelper("\tПричина, по которой не была проведена локальная проверка: " +
                                     ((ShtrihCheckItemLocalError) driver.CheckItemLocalError)
                                     .ToDescription());
                    }
                }

                if (checkPosition.AgentInfo != null)
                {
                    LoggerHelper("\tПризнак агента по предмету расчета: " +
                                 checkPosition.AgentInfo.Type.ToDescription());
                    // Tag 1222 carries the agent sign logged above as an integer. The remaining
                    // agent details are then sent by `SetAgentInfo`.
                    driver.TagNumber = 1222;
                    driver.TagType = 0;
                    driver.TagValueInt = (int) checkPosition.AgentInfo.Type;
                    driver.FNSendTagOperation();
                    ProcessError();
                    SetAgentInfo(checkPosition.AgentInfo, true);
                }

                if (checkPosition.SupplierInfo != null)
                {
                    if (!string.IsNullOrEmpty(checkPosition.SupplierInfo.INN))
                    {
                        LoggerHelper("\tИНН поставщика: " + checkPosition.SupplierInfo.INN);
                        // The supplier tax number is sent as its own tag only when present. The
                        // other supplier data are sent whether or not it is present.
                        SetOperationTagValue(1226, checkPosition.SupplierInfo.INN);
                    }

                    LoggerHelper("Данные поставщика");
                    SetSupplierInfo(checkPosition.SupplierInfo);
                }

                if (!string.IsNullOrWhiteSpace(checkPosition.CountryOfOrigin))
                {
                    LoggerHelper("\tЦифровой код страны происхождения товара: " +
                                 checkPosition.CountryOfOrigin);
                    SetOperationTagValue(1230, checkPosition.CountryOfOrigin);
                }

                if (!string.IsNullOrWhiteSpace(checkPosition.CustomsDeclaration))
                {
                    LoggerHelper("\tРегистрационный номер таможенной декларации: " +
                                 checkPosition.CustomsDeclaration);
                    SetOperationTagValue(1231, checkPosition.CustomsDeclaration);
                }

                if (checkPosition.ExciseAmount != decimal.Zero)
                {
                    LoggerHelper(
                        $"\tСумма акциза, включенная в стоимость предмета расчета: {checkPosition.ExciseAmount}");
                    // The excise amount is converted to whole kopecks and written as a
                    // little-endian 4-byte integer into a 6-byte zeroed buffer. For example, 12.34
                    // becomes 1234, stored as bytes D2 04 00 00 followed by 00 00. The cast
                    // truncates any fraction beyond two decimals.
                    LittleEndianBitConverter bitConverter = new LittleEndianBitConverter();

                    List<byte[]> bytecode = new List<byte[]>()
                    {
                        bitConverter.GetBytes((int) (checkPosition.ExciseAmount * 100))
                    };

                    var barray = new byte[6];
                    int index = 0;
                    foreach (byte[] array in bytecode)
                    {
                        Buffer.BlockCopy(array, 0, barray, index, array.Length);
                        index = array.Length;
                    }

                    // The raw bytes travel to `TagValueBin` as a windows-1251 string, with the
                    // length fixed at the 6-byte buffer size.
                    var res = Encoding.GetEncoding("windows-1251").GetString(barray);
                    driver.TagNumber = 1229;
                    driver.TagType = 3;
                    driver.TagValueBin = res;
                    driver.TagValueLength = 6;
                    driver.FNSendTagOperation();
                    ProcessError();
                }

                SetAdditionalUserData(checkPosition);
                SetSectoralItemProps(checkPosition);

                // A discount is only printed as a text line after the position. It does not change
                // the `Price` or `Summ1` already registered.
                if (checkPosition.Discount != decimal.Zero)
                {
                    driver.StringForPrinting = DiscountLine(checkPosition.Discount);
                    driver.PrintString();
                    ProcessError();
                    LoggerHelper($"\tРазмер скидки: {checkPosition.Discount}");
                }

                LoggerHelper("Позиция зарегистрирована");
            }

            // Check-level properties are sent after all positions and before payments. Each helper
            // decides for itself whether its data is present on the check.
            SetCashier(check);
            SetSenderEmail(check);
            SetPaymentAddress(check);
            SetAdditionalCheckProps(check);
            SetSalesNotice(check);
            SetOperatingCheckProps(check);
            SetSectoralCheckProps(check);
            SetAdditionalUserProps(check);
            SetSignOfCalculationOnInternet(check);
            SetCashlessPaymentsCheck(check);

            driver.Password = 1;

            SetPaymentsCheck(check);
            // Sends the tax totals accumulated in the local copy during position registration.
            SetTaxSumms(taxValueSumDicttionary);
            SetTaxVariant(check);

            LoggerHelper("Закрытие чека ФФД 1.2");
            // `StringForPrinting` still holds the last name or discount text, so it is emptied
            // before the close command.
            driver.StringForPrinting = string.Empty;
            // `useCalculatedTax` selects `FNCloseCheckEx4` over `FNCloseCheckEx`. Both close
            // commands share the single `ProcessError` call that follows.
            if (useCalculatedTax)
            {
                driver.FNCloseCheckEx4();
            }
            else
            {
                driver.FNCloseCheckEx();
            }


            ProcessError();
            // After closing, the code waits for the printer's advanced mode and then checks the
            // fiscal storage state before reporting success.
            WaitingAdvancedMode();
            AfterFnOperationStateCheck();

            LoggerHelper("Чек закрыт");

            return 0;
        }

        /// <summary>
        /// Prints an X-report, a report without clearing the totals. Any open check is cancelled
        /// first, the report runs under the sysadmin password, and the password is reset to 1
        /// afterwards. The command argument is not read.
        /// </summary>
        private void PrintXReport(Entities.Command command)
        {
            ReflectionHelper();
            LoggerHelper("Печать отчета без гашения (Х-отчет)");
            CheckCurrentStateAndCancelCheck();
            driver.Password = SysadminPassword;
            driver.PrintReportWithoutCleaning();
            ProcessError();
            driver.Password = 1;
            LoggerHelper("Отчет напечатан");
        }

        /// <summary>
        /// Prints a non-fiscal document. It prints a title, then each print position either as a
        /// text line in font 1 or as a barcode. It then checks for a paper or cover problem, feeds
        /// paper when the mode allows, and finishes the document. The password stays at
        /// `SysadminPassword` after this method.
        /// </summary>
        private void PrintTextDocument(Check check)
        {
            ReflectionHelper();
            CheckCurrentStateAndCancelCheck();
            LoggerHelper("Печать текстового документа");
            driver.Password = SysadminPassword;
            driver.DocumentName = "Нефискальный документ";
            driver.DocumentNumber = 1;
            driver.PrintDocumentTitle();
            ProcessError();

            foreach (var position in check.PrintPositions)
            {
                // Only the exact type "TextString" is treated as text. Every other type is handled
                // as a barcode and reads `position.Barcode`.
                if (position.Type == "TextString")
                {
                    LoggerHelper("\t" + position.Texts);
                    driver.CarryStrings = false;
                    driver.DelayedPrint = false;
                    driver.UseReceiptRibbon = true;
                    driver.StringForPrinting = position.Texts;
                    driver.FontType = 1;
                    driver.PrintStringWithFont();
                    ProcessError();
                }
                else
                {
                    LoggerHelper("\t" + position.Barcode.BarcodeData);
                    driver.BarCode = position.Barcode.BarcodeData;
                    driver.BarcodeAlignment = TBarcodeAlignment.baCenter;

                    // Only EAN13 and QR are actually printed. EAN8, CODE39 and any unknown type
                    // print an error line on the paper instead of failing the document.
                    switch (position.Barcode.BarcodeType)
                    {
                        case "EAN8":
                            driver.StringForPrinting = "Ошибка печати штрихкода: неподдерживаемый тип";
                            driver.PrintString();
                            break;
                        case "EAN13":
                            driver.PrintBarCode();
                            break;
                        case "CODE39":
                            driver.StringForPrinting = "Ошибка печати штрихкода: неподдерживаемый тип";
                            driver.PrintString();
                            break;
                        case "QR":
                            // QR uses the 2D barcode command with fixed type and parameter values
                            // set just before loading and printing.
                            driver.BarcodeType = 3;
                            driver.BarcodeParameter3 = 6;
                            driver.BarcodeParameter5 = 2;
                            driver.LoadAndPrint2DBarcode();
                            break;
                        default:
                            driver.StringForPrinting = "Ошибка печати штрихкода: не поддерживаемый тип";
                            driver.PrintString();
                            break;
                    }
                }
                ProcessError();
            }

            driver.GetECRStatus();
            ProcessError();
            int ecrAdvancedMode = driver.ECRAdvancedMode;
            int ecrMode = driver.ECRMode;
            // A cover-open or out-of-paper state marks the device as waiting for the operator and
            // in error, then throws `KKMException` -34 before the document is finished.
            if (ecrAdvancedMode == (int)ShtrihKkmAdvancedMode.NO_PAPER_PASSIVE) //Открыта крышка или закончилась бумага
            {
                LoggerHelper("Открыта крышка или закончилась бумага", true);
                WaitingForOperator = true;
                Status = PrinterStatus.Error;
                throw new KKMException(-34, "Открыта крышка или закончилась бумага");
            }

            // The 4-line feed is skipped when a document is open or the mode is 10, 11, 12 or 14.
            // In any other mode the paper is advanced before finishing.
            if (ecrMode != (int)ShtrihKkmMode.HAVE_OPEN_DOCUMENT &&
                ecrMode != 10 &&
                ecrMode != 11 &&
                ecrMode != 12 &&
                ecrMode != 14)
            {
                driver.StringQuantity = 4;
                driver.FeedDocument();
                ProcessError();
            }

            driver.Password = SysadminPassword;
            driver.FinishDocument();
            ProcessError();
            LoggerHelper("Текстовый документ распечатан");
        }

        /// <summary>
        /// Prints a cash deposit or withdrawal slip for the amount in the first position, after
        /// cancelling any open check. The check must contain at least one position. When `Print` is
        /// false, electronic-only document mode is set before the operation.
        /// </summary>
        private void CashInOutcome(Check check)
        {
            ReflectionHelper();
            CheckCurrentStateAndCancelCheck();
            LoggerHelper("Печать чека внесения/выемки");
            LoggerHelper("\tДокумент будет сформирован в " +
                         (check.Print ? "печатном виде" : "электронном виде"));

            if (!check.Print)
            {
                SetPrintDocumentModeElectronic();
            }

            CashInOut(check.Positions[0].Total);
            LoggerHelper("Печать чека внесения/выемки завершена");
        }
    }
}
