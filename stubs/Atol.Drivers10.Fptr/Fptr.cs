// Stand-in for the driver object of the Atol fiscal-register driver 10 (Atol.Drivers10.Fptr),
// which is not served here. It plays a plain fiscalised register on FFD 1.2: it keeps the
// settings text (key=value lines), the connection, the shift, the open receipt, the cash in the
// drawer and the document counters, and answers queries from that state. It has no printer and
// no OFD: every document prints and counts as delivered. Only the members AtolKKM and
// AtolLogicDevice call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Atol.Drivers10.Fptr.Constants;

namespace Atol.Drivers10.Fptr
{
    public class Fptr : IFptr
    {
        // Errors the project does not name
        private const int ErrorNotSupported = 100;
        private const int ErrorNoRequiredParam = 101;
        private const int ErrorDeniedInOpenedShift = 102;
        private const int ErrorDeniedInClosedShift = 103;
        private const int ErrorShiftExpired = 104;
        private const int ErrorDeniedInOpenedDocument = 105;
        private const int ErrorDeniedInClosedDocument = 106;
        private const int ErrorNotFullyPaid = 107;
        private const int ErrorNoCash = 108;
        private const int ErrorInvalidReceiptType = 109;
        private const int ErrorDocumentNotFound = 110;
        private const int ErrorMarkNotChecked = 111;

        private static readonly Dictionary<int, string> ErrorTexts = new Dictionary<int, string>
        {
            { 0, "Ошибок нет" },
            { LIBFPTR_ERROR_CONNECTION_DISABLED, "Соединение не установлено" },
            { ErrorNotSupported, "Не поддерживается в данной версии" },
            { ErrorNoRequiredParam, "Не указан обязательный параметр" },
            { ErrorDeniedInOpenedShift, "Смена открыта - операция невозможна" },
            { ErrorDeniedInClosedShift, "Смена закрыта - операция невозможна" },
            { ErrorShiftExpired, "Смена превысила 24 часа" },
            { ErrorDeniedInOpenedDocument, "Документ открыт - операция невозможна" },
            { ErrorDeniedInClosedDocument, "Документ закрыт - операция невозможна" },
            { ErrorNotFullyPaid, "Чек оплачен не полностью" },
            { ErrorNoCash, "Недостаточно наличности в кассе" },
            { ErrorInvalidReceiptType, "Неверный тип чека" },
            { ErrorDocumentNotFound, "Документ не найден" },
            { ErrorMarkNotChecked, "Код маркировки не проверен" }
        };

        // Receipt types where cash leaves the drawer: sell return, buy and their corrections.
        private static readonly uint[] MoneyOutReceipts = { 2, 4, 8, 9 };
        private static readonly uint[] ReceiptTypes = { 1, 2, 4, 5, 7, 8, 9, 10 };

        // The register and its registration
        private const string DeviceSerialNumber = "00106100000001";
        private const string FnSerialNumber = "9999078902000001";
        private const string FirmwareVersion = "5.8.100";
        private const uint LineLength = 48;
        private static readonly DateTime RegistrationDate = new DateTime(2024, 1, 15, 10, 0, 0);
        private static readonly Dictionary<int, object> RegistrationTags = new Dictionary<int, object>
        {
            { 1018, "7700000000  " },
            { 1037, "0000000001000001    " },
            { 1048, "ООО \"Ромашка\"" },
            { 1009, "г. Москва, ул. Тестовая, д. 1" },
            { 1062, 1u },
            { 1057, 0u },
            { 1002, false },
            { 1108, false },
            { 1109, false },
            { 1046, "ОФД" },
            { 1017, "7700000001" },
            { 1060, "www.nalog.gov.ru" },
            { 1117, "kkt@example.com" }
        };

        private readonly List<KeyValuePair<string, string>> settings = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(LIBFPTR_SETTING_MODEL, "61"),
            new KeyValuePair<string, string>(LIBFPTR_SETTING_PORT, LIBFPTR_PORT_USB.ToString())
        };

        private readonly Dictionary<string, string> singleSettings = new Dictionary<string, string>();
        private readonly List<KeyValuePair<int, object>> input = new List<KeyValuePair<int, object>>();
        private Dictionary<int, object> output = new Dictionary<int, object>();
        private int lastError;
        private bool opened;

        private bool shiftOpened;
        private DateTime shiftOpenTime;
        private uint shiftNumber;
        private uint receiptsInShift;
        private uint documentsInShift;
        private uint documentNumber = 1;
        private string lastFiscalSign = string.Empty;
        private DateTime lastDocumentTime = RegistrationDate;
        private decimal cash;
        private readonly Dictionary<uint, decimal> nonNullableSums = new Dictionary<uint, decimal>();
        private readonly Dictionary<uint, uint> receiptCounts = new Dictionary<uint, uint>();

        private uint receiptType;
        private decimal receiptSum;
        private decimal receiptPaid;
        private decimal receiptCash;
        private bool nonfiscalOpened;
        private uint? lastReceiptNumber;
        private decimal lastReceiptSum;

        private string markValidated;
        private uint markValidationResult;
        private bool markRequestSent;
        private readonly List<string> acceptedMarks = new List<string>();

        #region Соединение и настройки

        /// <summary>
        /// open only sets the connection flag in this stub: it reads no settings, reaches no device
        /// and never fails. The Atol driver connects to the register the settings name and reports
        /// connection errors.
        /// </summary>
        public int open()
        {
            return Call(() =>
            {
                opened = true;
                return Ok();
            }, false);
        }

        public int close()
        {
            return Call(() =>
            {
                opened = false;
                return Ok();
            }, false);
        }

        /// <summary>
        /// destroy only drops the connection flag here, so the object stays usable afterwards. The
        /// Atol driver frees its native instance at this call.
        /// </summary>
        public void destroy()
        {
            opened = false;
        }

        public int setSettings(string text)
        {
            return Call(() =>
            {
                settings.Clear();
                foreach (var line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var index = line.IndexOf('=');
                    if (index > 0)
                    {
                        SetSetting(line.Substring(0, index).Trim(), line.Substring(index + 1).Trim());
                    }
                }

                return Ok();
            }, false);
        }

        public string version()
        {
            // The version is a fixed string here. The Atol driver reports the version of the
            // installed driver library.
            return "10.10.4.0";
        }

        public string getSettings()
        {
            return string.Join(Environment.NewLine, settings.Select(x => $"{x.Key}={x.Value}"));
        }

        public void setSingleSetting(string key, string value)
        {
            singleSettings[key] = value;
        }

        public int applySingleSettings()
        {
            return Call(() =>
            {
                foreach (var setting in singleSettings)
                {
                    SetSetting(setting.Key, setting.Value);
                }

                singleSettings.Clear();
                return Ok();
            }, false);
        }

        public string getSingleSetting(string key)
        {
            return settings.Where(x => x.Key == key).Select(x => x.Value).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The stand-in has no window: the current settings count as confirmed.
        /// </summary>
        public int showProperties(int parentType, IntPtr parent)
        {
            return Call(Ok, false);
        }

        public int errorCode()
        {
            return lastError;
        }

        public string errorDescription()
        {
            return ErrorTexts[lastError];
        }

        #endregion

        #region Параметры

        public void setParam(int paramId, uint value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public void setParam(int paramId, bool value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public void setParam(int paramId, double value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public void setParam(int paramId, string value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public void setParam(int paramId, DateTime value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public void setParam(int paramId, byte[] value)
        {
            input.Add(new KeyValuePair<int, object>(paramId, value));
        }

        public uint getParamInt(int paramId)
        {
            return output.TryGetValue(paramId, out var value) ? Convert.ToUInt32(value) : 0;
        }

        public bool getParamBool(int paramId)
        {
            return output.TryGetValue(paramId, out var value) && Convert.ToBoolean(value);
        }

        public double getParamDouble(int paramId)
        {
            return output.TryGetValue(paramId, out var value) ? Convert.ToDouble(value) : 0;
        }

        public string getParamString(int paramId)
        {
            return output.TryGetValue(paramId, out var value) ? Convert.ToString(value) : string.Empty;
        }

        public DateTime getParamDateTime(int paramId)
        {
            return output.TryGetValue(paramId, out var value) ? (DateTime)value : DateTime.MinValue;
        }

        public byte[] getParamByteArray(int paramId)
        {
            return output.TryGetValue(paramId, out var value) ? (byte[])value : new byte[0];
        }

        #endregion

        #region Запросы

        public int queryData()
        {
            return Call(() =>
            {
                switch (InUInt(LIBFPTR_PARAM_DATA_TYPE))
                {
                    // The paper, cover and printer-error flags are fixed in this stub: paper
                    // present, cover closed and no printer error. The Atol driver reads them from
                    // the register.
                    case LIBFPTR_DT_STATUS:
                        output[LIBFPTR_PARAM_SERIAL_NUMBER] = DeviceSerialNumber;
                        output[LIBFPTR_PARAM_SHIFT_STATE] = ShiftState();
                        output[LIBFPTR_PARAM_SHIFT_NUMBER] = shiftNumber;
                        output[LIBFPTR_PARAM_RECEIPT_NUMBER] = receiptsInShift;
                        output[LIBFPTR_PARAM_DOCUMENT_NUMBER] = documentNumber;
                        output[LIBFPTR_PARAM_RECEIPT_TYPE] = receiptType;
                        output[LIBFPTR_PARAM_FISCAL] = true;
                        output[LIBFPTR_PARAM_FN_FISCAL] = true;
                        output[LIBFPTR_PARAM_FN_PRESENT] = true;
                        output[LIBFPTR_PARAM_RECEIPT_PAPER_PRESENT] = true;
                        output[LIBFPTR_PARAM_COVER_OPENED] = false;
                        output[LIBFPTR_PARAM_PRINTER_ERROR] = false;
                        output[LIBFPTR_PARAM_UNIT_VERSION] = FirmwareVersion;
                        output[LIBFPTR_PARAM_DATE_TIME] = DateTime.Now;
                        return Ok();
                    case LIBFPTR_DT_SHIFT_STATE:
                        output[LIBFPTR_PARAM_SHIFT_STATE] = ShiftState();
                        output[LIBFPTR_PARAM_SHIFT_NUMBER] = shiftNumber;
                        output[LIBFPTR_PARAM_DATE_TIME] = shiftOpenTime.AddHours(24);
                        return Ok();
                    case LIBFPTR_DT_RECEIPT_STATE:
                        output[LIBFPTR_PARAM_RECEIPT_TYPE] = receiptType;
                        output[LIBFPTR_PARAM_SUM] = (double)receiptSum;
                        return Ok();
                    case LIBFPTR_DT_SERIAL_NUMBER:
                        output[LIBFPTR_PARAM_SERIAL_NUMBER] = DeviceSerialNumber;
                        return Ok();
                    case LIBFPTR_DT_CASH_SUM:
                        output[LIBFPTR_PARAM_SUM] = (double)cash;
                        return Ok();
                    case LIBFPTR_DT_RECEIPT_LINE_LENGTH:
                        output[LIBFPTR_PARAM_RECEIPT_LINE_LENGTH] = LineLength;
                        return Ok();
                    case LIBFPTR_DT_NON_NULLABLE_SUM:
                        output[LIBFPTR_PARAM_SUM] = (double)(nonNullableSums.TryGetValue(InUInt(LIBFPTR_PARAM_RECEIPT_TYPE), out var sum) ? sum : 0m);
                        return Ok();
                    case LIBFPTR_DT_RECEIPT_COUNT:
                        output[LIBFPTR_PARAM_DOCUMENTS_COUNT] = receiptCounts.TryGetValue(InUInt(LIBFPTR_PARAM_RECEIPT_TYPE), out var count) ? count : 0u;
                        return Ok();
                    default:
                        return Fail(ErrorNotSupported);
                }
            });
        }

        public int fnQueryData()
        {
            return Call(() =>
            {
                switch (InUInt(LIBFPTR_PARAM_FN_DATA_TYPE))
                {
                    case LIBFPTR_FNDT_REG_INFO:
                        foreach (var tag in RegistrationTags)
                        {
                            output[tag.Key] = tag.Value;
                        }

                        return Ok();
                    case LIBFPTR_FNDT_FN_INFO:
                        output[LIBFPTR_PARAM_SERIAL_NUMBER] = FnSerialNumber;
                        // The fiscal-storage replacement, resource and overflow flags are always
                        // false here. The Atol driver reads them from the fiscal storage.
                        output[LIBFPTR_PARAM_FN_NEED_REPLACEMENT] = false;
                        output[LIBFPTR_PARAM_FN_RESOURCE_EXHAUSTED] = false;
                        output[LIBFPTR_PARAM_FN_MEMORY_OVERFLOW] = false;
                        output[LIBFPTR_PARAM_FN_OFD_TIMEOUT] = false;
                        return Ok();
                    case LIBFPTR_FNDT_LAST_REGISTRATION:
                        output[LIBFPTR_PARAM_DOCUMENT_NUMBER] = 1u;
                        output[LIBFPTR_PARAM_DATE_TIME] = RegistrationDate;
                        return Ok();
                    case LIBFPTR_FNDT_VALIDITY:
                        output[LIBFPTR_PARAM_DATE_TIME] = RegistrationDate.AddMonths(36);
                        return Ok();
                    case LIBFPTR_FNDT_FFD_VERSIONS:
                        output[LIBFPTR_PARAM_FFD_VERSION] = (uint)LIBFPTR_FFD_1_2;
                        return Ok();
                    case LIBFPTR_FNDT_OFD_EXCHANGE_STATUS:
                        // The count of documents not yet sent to the OFD is always 0 here. The
                        // Atol driver reads the queue the fiscal storage holds.
                        output[LIBFPTR_PARAM_DOCUMENTS_COUNT] = 0u;
                        return Ok();
                    case LIBFPTR_FNDT_LAST_RECEIPT:
                        if (lastReceiptNumber == null)
                        {
                            return Fail(ErrorDocumentNotFound);
                        }

                        output[LIBFPTR_PARAM_DOCUMENT_NUMBER] = lastReceiptNumber.Value;
                        output[LIBFPTR_PARAM_RECEIPT_SUM] = (double)lastReceiptSum;
                        output[LIBFPTR_PARAM_FISCAL_SIGN] = lastFiscalSign;
                        output[LIBFPTR_PARAM_DATE_TIME] = lastDocumentTime;
                        return Ok();
                    case LIBFPTR_FNDT_LAST_DOCUMENT:
                        output[LIBFPTR_PARAM_DOCUMENT_NUMBER] = documentNumber;
                        output[LIBFPTR_PARAM_FISCAL_SIGN] = lastFiscalSign;
                        output[LIBFPTR_PARAM_DATE_TIME] = lastDocumentTime;
                        return Ok();
                    case LIBFPTR_FNDT_SHIFT:
                        output[LIBFPTR_PARAM_RECEIPT_NUMBER] = receiptsInShift;
                        output[LIBFPTR_PARAM_SHIFT_NUMBER] = shiftNumber;
                        return Ok();
                    case LIBFPTR_FNDT_DOCUMENTS_COUNT_IN_SHIFT:
                        output[LIBFPTR_PARAM_DOCUMENTS_COUNT] = documentsInShift;
                        return Ok();
                    default:
                        return Fail(ErrorNotSupported);
                }
            });
        }

        public int readModelFlags()
        {
            return Call(() =>
            {
                // The new-platform flag is fixed at true here, whatever model the settings name.
                // The Atol driver reads the model flags from the register.
                output[LIBFPTR_PARAM_NEW_PLATFORM] = true;
                return Ok();
            });
        }

        /// <summary>
        /// Forms the TLV of the tags set so far (tag and length as two little-endian bytes each).
        /// </summary>
        public int utilFormTlv()
        {
            return Call(() =>
            {
                var tlv = new List<byte>();
                foreach (var tag in input.Where(x => x.Key < LIBFPTR_PARAM_TEXT))
                {
                    var value = TagBytes(tag.Value);
                    tlv.AddRange(BitConverter.GetBytes((ushort)tag.Key));
                    tlv.AddRange(BitConverter.GetBytes((ushort)value.Length));
                    tlv.AddRange(value);
                }

                output[LIBFPTR_PARAM_TAG_VALUE] = tlv.ToArray();
                return Ok();
            }, false);
        }

        #endregion

        #region Смена, отчеты, деньги

        public int operatorLogin()
        {
            // operatorLogin ignores the cashier parameters set before it in this stub. The Atol
            // driver sends them to the register.
            return Call(Ok);
        }

        public int openShift()
        {
            return Call(() =>
            {
                if (receiptType != LIBFPTR_RT_CLOSED || nonfiscalOpened)
                {
                    return Fail(ErrorDeniedInOpenedDocument);
                }

                if (shiftOpened)
                {
                    return Fail(ErrorDeniedInOpenedShift);
                }

                shiftOpened = true;
                shiftOpenTime = DateTime.Now;
                shiftNumber++;
                receiptsInShift = 0;
                documentsInShift = 0;
                receiptCounts.Clear();
                NewDocument(0m);
                return Ok();
            });
        }

        public int report()
        {
            return Call(() =>
            {
                if (receiptType != LIBFPTR_RT_CLOSED || nonfiscalOpened)
                {
                    return Fail(ErrorDeniedInOpenedDocument);
                }

                switch (InUInt(LIBFPTR_PARAM_REPORT_TYPE))
                {
                    case LIBFPTR_RT_CLOSE_SHIFT:
                        if (!shiftOpened)
                        {
                            return Fail(ErrorDeniedInClosedShift);
                        }

                        NewDocument(0m);
                        shiftOpened = false;
                        return Ok();
                    case LIBFPTR_RT_X:
                        // The X report succeeds here but prints nothing and records nothing. The
                        // Atol driver prints an X report on the register.
                        return Ok();
                    case LIBFPTR_RT_OFD_EXCHANGE_STATUS:
                        NewDocument(0m);
                        return Ok();
                    case LIBFPTR_RT_FN_DOC_BY_NUMBER:
                        var number = InUInt(LIBFPTR_PARAM_DOCUMENT_NUMBER);
                        return number == 0 || number > documentNumber ? Fail(ErrorDocumentNotFound) : Ok();
                    default:
                        return Fail(ErrorNotSupported);
                }
            });
        }

        public int cashIncome()
        {
            return Call(() =>
            {
                if (In(LIBFPTR_PARAM_SUM) == null)
                {
                    return Fail(ErrorNoRequiredParam);
                }

                cash += InDecimal(LIBFPTR_PARAM_SUM);
                return Ok();
            });
        }

        public int cashOutcome()
        {
            return Call(() =>
            {
                if (In(LIBFPTR_PARAM_SUM) == null)
                {
                    return Fail(ErrorNoRequiredParam);
                }

                var sum = InDecimal(LIBFPTR_PARAM_SUM);
                if (sum > cash)
                {
                    return Fail(ErrorNoCash);
                }

                cash -= sum;
                return Ok();
            });
        }

        public int openDrawer()
        {
            // openDrawer does nothing here. The Atol driver opens the cash drawer connected to the
            // register.
            return Call(Ok);
        }

        #endregion

        #region Чек

        public int openReceipt()
        {
            return Call(() =>
            {
                if (receiptType != LIBFPTR_RT_CLOSED || nonfiscalOpened)
                {
                    return Fail(ErrorDeniedInOpenedDocument);
                }

                if (!shiftOpened)
                {
                    return Fail(ErrorDeniedInClosedShift);
                }

                if (ShiftState() == LIBFPTR_SS_EXPIRED)
                {
                    return Fail(ErrorShiftExpired);
                }

                var type = InUInt(LIBFPTR_PARAM_RECEIPT_TYPE);
                if (!ReceiptTypes.Contains(type))
                {
                    return Fail(ErrorInvalidReceiptType);
                }

                receiptType = type;
                receiptSum = 0m;
                receiptPaid = 0m;
                receiptCash = 0m;
                return Ok();
            });
        }

        public int registration()
        {
            return Call(() =>
            {
                if (receiptType == LIBFPTR_RT_CLOSED)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                if (In(LIBFPTR_PARAM_COMMODITY_NAME) == null || In(LIBFPTR_PARAM_PRICE) == null || In(LIBFPTR_PARAM_QUANTITY) == null)
                {
                    return Fail(ErrorNoRequiredParam);
                }

                // A marked position needs its code checked and accepted before.
                var mark = In(LIBFPTR_PARAM_MARKING_CODE);
                if (mark != null && !acceptedMarks.Contains(MarkKey(mark)))
                {
                    return Fail(ErrorMarkNotChecked);
                }

                receiptSum += In(LIBFPTR_PARAM_POSITION_SUM) != null
                    ? InDecimal(LIBFPTR_PARAM_POSITION_SUM)
                    : Math.Round(InDecimal(LIBFPTR_PARAM_PRICE) * InDecimal(LIBFPTR_PARAM_QUANTITY), 2);
                return Ok();
            });
        }

        public int receiptTotal()
        {
            return Call(() =>
            {
                if (receiptType == LIBFPTR_RT_CLOSED)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                receiptSum = InDecimal(LIBFPTR_PARAM_SUM);
                return Ok();
            });
        }

        public int receiptTax()
        {
            // receiptTax only checks that a receipt is open and ignores the tax type and sum in
            // this stub. The Atol driver registers the tax on the receipt.
            return Call(() => receiptType == LIBFPTR_RT_CLOSED ? Fail(ErrorDeniedInClosedDocument) : Ok());
        }

        public int payment()
        {
            return Call(() =>
            {
                if (receiptType == LIBFPTR_RT_CLOSED)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                if (In(LIBFPTR_PARAM_PAYMENT_SUM) == null)
                {
                    return Fail(ErrorNoRequiredParam);
                }

                var sum = InDecimal(LIBFPTR_PARAM_PAYMENT_SUM);
                receiptPaid += sum;
                if (InUInt(LIBFPTR_PARAM_PAYMENT_TYPE) == LIBFPTR_PT_CASH)
                {
                    receiptCash += sum;
                }

                return Ok();
            });
        }

        /// <summary>
        /// Closes a paid receipt: the change comes out of the cash paid, the drawer follows the
        /// receipt type, and the receipt becomes the next fiscal document.
        /// </summary>
        public int closeReceipt()
        {
            return Call(() =>
            {
                if (receiptType == LIBFPTR_RT_CLOSED)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                if (receiptPaid < receiptSum)
                {
                    return Fail(ErrorNotFullyPaid);
                }

                var cashPart = receiptCash - (receiptPaid - receiptSum);
                var moneyOut = MoneyOutReceipts.Contains(receiptType);
                if (moneyOut && cashPart > cash)
                {
                    return Fail(ErrorNoCash);
                }

                cash += moneyOut ? -cashPart : cashPart;
                receiptsInShift++;
                receiptCounts[receiptType] = (receiptCounts.TryGetValue(receiptType, out var count) ? count : 0) + 1;
                nonNullableSums[receiptType] = (nonNullableSums.TryGetValue(receiptType, out var sum) ? sum : 0m) + receiptSum;
                NewDocument(receiptSum);
                lastReceiptNumber = documentNumber;
                lastReceiptSum = receiptSum;
                receiptType = LIBFPTR_RT_CLOSED;
                acceptedMarks.Clear();
                return Ok();
            });
        }

        public int cancelReceipt()
        {
            return Call(() =>
            {
                if (receiptType == LIBFPTR_RT_CLOSED)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                receiptType = LIBFPTR_RT_CLOSED;
                acceptedMarks.Clear();
                return Ok();
            });
        }

        public int checkDocumentClosed()
        {
            return Call(() =>
            {
                output[LIBFPTR_PARAM_DOCUMENT_CLOSED] = receiptType == LIBFPTR_RT_CLOSED && !nonfiscalOpened;
                // The printed flag is always true here. With the Atol driver it can be false when
                // printing stopped, for example for lack of paper, and continuePrint then finishes
                // the document.
                output[LIBFPTR_PARAM_DOCUMENT_PRINTED] = true;
                return Ok();
            });
        }

        public int continuePrint()
        {
            // continuePrint does nothing in this stub, since no document is ever left half
            // printed.
            return Call(Ok);
        }

        #endregion

        #region Нефискальный документ

        public int beginNonfiscalDocument()
        {
            return Call(() =>
            {
                if (receiptType != LIBFPTR_RT_CLOSED || nonfiscalOpened)
                {
                    return Fail(ErrorDeniedInOpenedDocument);
                }

                nonfiscalOpened = true;
                return Ok();
            });
        }

        public int printText()
        {
            // printText prints nothing and ignores the text and alignment here. The Atol driver
            // prints the line on the receipt tape.
            return Call(Ok);
        }

        public int printBarcode()
        {
            return Call(() => In(LIBFPTR_PARAM_BARCODE) == null ? Fail(ErrorNoRequiredParam) : Ok());
        }

        public int endNonfiscalDocument()
        {
            return Call(() =>
            {
                if (!nonfiscalOpened)
                {
                    return Fail(ErrorDeniedInClosedDocument);
                }

                nonfiscalOpened = false;
                return Ok();
            });
        }

        #endregion

        #region Маркировка

        public int clearMarkingCodeValidationResult()
        {
            return Call(() =>
            {
                markValidated = null;
                acceptedMarks.Clear();
                return Ok();
            });
        }

        /// <summary>
        /// The FN takes every code: sent to the marking server it is found correct (15),
        /// kept from the server it is checked by the FN only (3).
        /// </summary>
        public int beginMarkingCodeValidation()
        {
            return Call(() =>
            {
                var mark = In(LIBFPTR_PARAM_MARKING_CODE);
                if (mark == null)
                {
                    return Fail(ErrorNoRequiredParam);
                }

                markValidated = MarkKey(mark);
                markRequestSent = !InBool(LIBFPTR_PARAM_MARKING_NOT_SEND_TO_SERVER);
                markValidationResult = markRequestSent ? 15u : 3u;
                return Ok();
            });
        }

        public int getMarkingCodeValidationStatus()
        {
            return Call(() =>
            {
                if (markValidated == null)
                {
                    return Fail(ErrorMarkNotChecked);
                }

                // The result is ready at once in this stub. With the Atol driver, the ready flag
                // can stay false until the marking server answers, so callers poll this status.
                output[LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY] = true;
                output[LIBFPTR_PARAM_MARKING_CODE_ONLINE_VALIDATION_RESULT] = markValidationResult;
                output[LIBFPTR_PARAM_IS_REQUEST_SENT] = markRequestSent;
                return Ok();
            });
        }

        public int acceptMarkingCode()
        {
            return Call(() =>
            {
                if (markValidated == null)
                {
                    return Fail(ErrorMarkNotChecked);
                }

                acceptedMarks.Add(markValidated);
                markValidated = null;
                return Ok();
            });
        }

        public int declineMarkingCode()
        {
            return Call(() =>
            {
                if (markValidated == null)
                {
                    return Fail(ErrorMarkNotChecked);
                }

                markValidated = null;
                return Ok();
            });
        }

        #endregion

        #region Внутреннее

        /// <summary>
        /// Runs one driver method: the output of the previous one is dropped, and the input
        /// parameters are used up whatever the result.
        /// </summary>
        private int Call(Func<int> method, bool needConnection = true)
        {
            output = new Dictionary<int, object>();
            var result = needConnection && !opened ? Fail(LIBFPTR_ERROR_CONNECTION_DISABLED) : method();
            input.Clear();
            return result;
        }

        private int Ok()
        {
            lastError = 0;
            return 0;
        }

        private int Fail(int error)
        {
            lastError = error;
            return -1;
        }

        private object In(int paramId)
        {
            return input.LastOrDefault(x => x.Key == paramId).Value;
        }

        private uint InUInt(int paramId)
        {
            return Convert.ToUInt32(In(paramId) ?? 0u);
        }

        private bool InBool(int paramId)
        {
            return Convert.ToBoolean(In(paramId) ?? false);
        }

        private decimal InDecimal(int paramId)
        {
            return Math.Round(Convert.ToDecimal(In(paramId) ?? 0m), 2);
        }

        private void SetSetting(string key, string value)
        {
            settings.RemoveAll(x => x.Key == key);
            settings.Add(new KeyValuePair<string, string>(key, value));
        }

        private uint ShiftState()
        {
            if (!shiftOpened)
            {
                return LIBFPTR_SS_CLOSED;
            }

            return DateTime.Now - shiftOpenTime >= TimeSpan.FromHours(24) ? (uint)LIBFPTR_SS_EXPIRED : LIBFPTR_SS_OPENED;
        }

        /// <summary>
        /// Registers the next fiscal document and signs it: the sign is an FNV-1a hash of the
        /// register, the number, the sum and the time, ten digits long.
        /// </summary>
        private void NewDocument(decimal sum)
        {
            documentNumber++;
            documentsInShift++;
            lastDocumentTime = DateTime.Now;

            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes($"{FnSerialNumber}|{documentNumber}|{sum}|{lastDocumentTime:O}"))
            {
                hash = unchecked((hash ^ b) * 16777619);
            }

            lastFiscalSign = hash.ToString("D10");
        }

        private static string MarkKey(object mark)
        {
            var bytes = mark as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(mark));
            return BitConverter.ToString(bytes);
        }

        private static byte[] TagBytes(object value)
        {
            switch (value)
            {
                case string text:
                    return Encoding.UTF8.GetBytes(text);
                case byte[] bytes:
                    return bytes;
                case bool flag:
                    return new[] { flag ? (byte)1 : (byte)0 };
                case DateTime time:
                    return BitConverter.GetBytes((uint)(time - new DateTime(1970, 1, 1)).TotalSeconds);
                default:
                    return BitConverter.GetBytes(Convert.ToUInt32(value));
            }
        }

        #endregion
    }
}
