// Stands in for the Shtrih-M fiscal register driver, the vendor's COM library DrvFRLib (class DrvFR),
// which cannot be had here: a plain register with sensible defaults (connected, fiscalized, a serial
// number and INN, one logical device) that keeps the state the registers read back: shift and
// receipt, document and shift numbers, fiscal documents, cash, tables and logical devices. Only
// the members the registers call. KKTDrvLib.KKTDrv (RR-Electro, a near clone) derives from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DrvFRLib
{
    public class DrvFR
    {
        private const string NoError = "Ошибок нет";

        /// <summary>
        /// Settings of a logical device, stored per device number in this order.
        /// </summary>
        private static readonly string[] LDSettings =
        {
            nameof(LDConnectionType), nameof(LDProtocolType), nameof(ModelIndex), nameof(LDTimeout), nameof(LDComNumber),
            nameof(LDBaudrate), nameof(LDTCPPort), nameof(LDIPAddress), nameof(LDUseIPAddress), nameof(LDEscapeIP),
            nameof(LDEscapePort), nameof(LDEscapeTimeout), nameof(LDComputerName), nameof(LDSysAdminPassword)
        };

        private readonly SortedDictionary<int, object[]> logicalDevices = new SortedDictionary<int, object[]>();
        private readonly Dictionary<(int Table, int Row, int Field), object> tables = new Dictionary<(int, int, int), object>();
        private readonly Dictionary<int, (int Type, decimal Sum, DateTime Time)> documents = new Dictionary<int, (int, decimal, DateTime)>();
        private readonly decimal[] nonClearableSumms = new decimal[4];
        private readonly string model;
        private readonly string deviceSerial = "0000000000012345";
        private readonly string fnSerial = "9999078900012345";
        private readonly DateTime registered = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
        private int lastDocumentNumber;
        private bool sessionOpen;
        private DateTime sessionOpenedAt;
        private bool receiptOpen;
        private bool receiptIsCorrection;
        private decimal receiptTotal;
        private decimal cash;
        private int stlvTag;
        private List<byte> stlvData;

        public DrvFR() : this("ШТРИХ-М-01Ф")
        {
        }

        protected DrvFR(string model)
        {
            this.model = model;
            // The register is fiscalized: the registration report is fiscal document 1.
            documents[lastDocumentNumber = 1] = (1, 0m, registered);
            logicalDevices[0] = new object[] { 0, 0, 0, 100, 1, 115200, 7778, "127.0.0.1", false, "", 0, 0, "", 30 };
            LoadLogicalDevice(0);
            SetActiveLD();
            // Row 1 of the tables the registers read: tax mode (1/14), font (8/3), electronic documents
            // (17/7, 17/42), FFD version 1.2 (17/17), VAT 20 for 22 (17/69) and the fiscalization
            // data of table 18 (serial, registration and FN numbers, tax systems, company, OFD).
            var fields = new object[,]
            {
                { 1, 14, 0 }, { 8, 3, 1 }, { 17, 7, 0 }, { 17, 17, 4 }, { 17, 42, 0 }, { 17, 69, 0 }, { 25, 12, "" },
                { 18, 1, deviceSerial }, { 18, 3, "0000000001012345" }, { 18, 4, fnSerial }, { 18, 5, "1" },
                { 18, 7, "ООО \"Ромашка\"" }, { 18, 9, "г. Москва, ул. Примерная, д. 1" }, { 18, 10, "" },
                { 18, 11, "ofd.example" }, { 18, 12, "" }, { 18, 13, "" }, { 18, 14, "ОФД" },
                { 18, 15, "kkt@example.com" }, { 18, 16, "0" }
            };
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                tables[((int)fields[i, 0], 1, (int)fields[i, 1])] = fields[i, 2];
            }
        }

        #region Result of the last command

        public int ResultCode { get; private set; }
        public string ResultCodeDescription { get; private set; } = NoError;
        public int ErrorCode => ResultCode;
        public string ErrorDescription => ResultCodeDescription;

        #endregion

        #region Parameters the registers set

        public int Password { get; set; }
        public bool AddTaxesEnabled { get; set; }
        public string BarCode { get; set; }
        public TBarcodeAlignment BarcodeAlignment { get; set; }
        public string BarcodeHex { get; set; }
        public int BarcodeParameter3 { get; set; }
        public int BarcodeParameter5 { get; set; }
        public int BarcodeType { get; set; }
        public int CalculationSign { get; set; }
        public bool CarryStrings { get; set; }
        public int CheckItemMode { get; set; }
        public int CheckType { get; set; }
        public string ComLogFile { get; set; }
        public string ComputerName { get; set; }
        public int CorrectionType { get; set; }
        public string CustomerEmail { get; set; }
        public bool DelayedPrint { get; set; }
        public string Denominator { get; set; }
        public int Department { get; set; }
        public bool DivisionalQuantity { get; set; }
        public string DocumentName { get; set; }
        public int DocumentNumber { get; set; }
        public int FieldNumber { get; set; }
        public int FontType { get; set; }
        public int ItemStatus { get; set; }
        public bool LogOn { get; set; }
        public bool MCOSUSign { get; set; }
        public int MeasureUnit { get; set; }
        public string Numerator { get; set; }
        public int PaymentItemSign { get; set; }
        public int PaymentTypeSign { get; set; }
        public decimal Price { get; set; }
        public double Quantity { get; set; }
        public int RegisterNumber { get; set; }
        public int RowNumber { get; set; }
        public string StringForPrinting { get; set; }
        public int StringQuantity { get; set; }
        public bool Summ1Enabled { get; set; }
        public decimal Summ1 { get; set; }
        public decimal Summ2 { get; set; }
        public decimal Summ3 { get; set; }
        public decimal Summ4 { get; set; }
        public decimal Summ5 { get; set; }
        public decimal Summ6 { get; set; }
        public decimal Summ7 { get; set; }
        public decimal Summ8 { get; set; }
        public decimal Summ9 { get; set; }
        public decimal Summ10 { get; set; }
        public decimal Summ11 { get; set; }
        public decimal Summ12 { get; set; }
        public decimal Summ13 { get; set; }
        public decimal Summ14 { get; set; }
        public decimal Summ15 { get; set; }
        public decimal Summ16 { get; set; }
        public decimal Summ17 { get; set; }
        public decimal Summ18 { get; set; }
        public decimal Summ19 { get; set; }
        public decimal Summ20 { get; set; }
        public int TableNumber { get; set; }
        public int TagNumber { get; set; }
        public int TagType { get; set; }
        public string TagValueBin { get; set; }
        public DateTime TagValueDateTime { get; set; }
        public decimal TagValueFVLN { get; set; }
        public int TagValueInt { get; set; }
        public int TagValueLength { get; set; }
        public string TagValueStr { get; set; }
        public string TagValueVLN { get; set; }
        public int Tax1 { get; set; }
        public int TaxType { get; set; }
        public decimal TaxValue { get; set; }
        public bool TaxValueEnabled { get; set; }
        public decimal TaxValue1 { get; set; }
        public decimal TaxValue2 { get; set; }
        public decimal TaxValue3 { get; set; }
        public decimal TaxValue4 { get; set; }
        public decimal TaxValue5 { get; set; }
        public decimal TaxValue6 { get; set; }
        public decimal TaxValue7 { get; set; }
        public decimal TaxValue8 { get; set; }
        public decimal TaxValue9 { get; set; }
        public decimal TaxValue10 { get; set; }
        public string TLVDataHex { get; set; }
        public bool UseReceiptRibbon { get; set; }
        public int ValueOfFieldInteger { get; set; }
        public string ValueOfFieldString { get; set; }

        #endregion

        #region Logical devices

        public int LDCount { get; private set; }
        public int LDIndex { get; set; }
        public int LDNumber { get; set; }
        public int LDConnectionType { get; set; }
        public int LDProtocolType { get; set; }
        public int ModelIndex { get; set; }
        public int LDTimeout { get; set; }
        public int LDComNumber { get; set; }
        public int LDBaudrate { get; set; }
        public int LDTCPPort { get; set; }
        public string LDIPAddress { get; set; }
        public bool LDUseIPAddress { get; set; }
        public string LDEscapeIP { get; set; }
        public int LDEscapePort { get; set; }
        public int LDEscapeTimeout { get; set; }
        public string LDComputerName { get; set; }
        public int LDSysAdminPassword { get; set; }

        public int GetCountLD()
        {
            LDCount = logicalDevices.Count;
            return Done();
        }

        public int GetFreeLDNumber()
        {
            LDNumber = Enumerable.Range(0, logicalDevices.Count + 1).First(n => !logicalDevices.ContainsKey(n));
            return Done();
        }

        public int GetParamLD()
        {
            return logicalDevices.ContainsKey(LDNumber) ? LoadLogicalDevice(LDNumber) : NoLogicalDevice();
        }

        public int SetParamLD()
        {
            logicalDevices[LDNumber] = LDSettings.Select(name => GetType().GetProperty(name).GetValue(this)).ToArray();
            return Done();
        }

        /// <summary>
        /// The register is then reached through the settings of device LDNumber.
        /// </summary>
        public int SetActiveLD()
        {
            if (!logicalDevices.TryGetValue(LDNumber, out var settings))
            {
                return NoLogicalDevice();
            }

            ConnectionType = (int)settings[0];
            ComNumber = (int)settings[4];
            TCPPort = (int)settings[6];
            IPAddress = (string)settings[7];
            return Done();
        }

        private int LoadLogicalDevice(int number)
        {
            for (int i = 0; i < LDSettings.Length; i++)
            {
                GetType().GetProperty(LDSettings[i]).SetValue(this, logicalDevices[number][i]);
            }

            return Done();
        }

        private int NoLogicalDevice()
        {
            return Done(-1, "Неправильный номер логического устройства");
        }

        #endregion

        #region Connection and status

        public bool Connected { get; private set; } = true;
        public int ConnectionType { get; private set; }
        public int ComNumber { get; private set; }
        public string IPAddress { get; private set; }
        public int TCPPort { get; private set; }
        public string UDescription => model;
        public string DriverVersion => "6.20.0.0";
        public string ECRSoftVersion => "D.4";
        public int ECRBuild => 1;
        public DateTime ECRSoftDate => new DateTime(2026, 1, 15);
        public bool LidPositionSensor => false;
        public int ECRAdvancedMode => 0;
        public string ECRAdvancedModeDescription => "Бумага есть";

        /// <summary>
        /// 2 – open shift, 3 – open shift past 24 hours, 4 – closed shift, 8 – open document.
        /// </summary>
        public int ECRMode => receiptOpen ? 8 : !sessionOpen ? 4 : DateTime.Now - sessionOpenedAt > TimeSpan.FromHours(24) ? 3 : 2;

        public string ECRModeDescription
        {
            get
            {
                switch (ECRMode)
                {
                    case 2:
                        return "Открытая смена, 24 часа не кончились";
                    case 3:
                        return "Открытая смена, 24 часа кончились";
                    case 8:
                        return "Открытый документ";
                    default:
                        return "Закрытая смена";
                }
            }
        }

        /// <summary>
        /// In this stub Connect always succeeds without reaching any device. The real driver opens
        /// the connection of the active logical device and returns a nonzero result when no
        /// register answers.
        /// </summary>
        public int Connect()
        {
            Connected = true;
            return Done();
        }

        public int Disconnect()
        {
            Done();
            Connected = false;
            return ResultCode;
        }

        /// <summary>
        /// In this stub ShowProperties opens no window and returns success, unlike the real driver,
        /// which shows its settings dialog.
        /// </summary>
        public int ShowProperties() => Done();

        public int GetECRStatus() => Done();

        public int GetShortECRStatus() => Done();

        public int ContinuePrint() => Done();

        #endregion

        #region Fiscal storage

        public string SerialNumber { get; private set; }
        public string INN { get; private set; }
        public string KKTRegistrationNumber { get; private set; }
        public DateTime Date { get; private set; }
        public DateTime Time { get; private set; }
        public int WorkMode { get; private set; }
        public int WorkModeEx { get; private set; }
        public int FNLifeState { get; private set; }
        public int FNWarningFlags { get; private set; }
        public int FNSessionState { get; private set; }
        public int SessionNumber { get; private set; }
        public int ReceiptNumber { get; private set; }
        public int DocumentCount { get; private set; }
        public int MessageCount { get; private set; }
        public int DocumentType { get; private set; }
        public string FiscalSignAsString { get; private set; }
        public int OpenDocumentNumber => ReceiptNumber + 1;

        public int ReadSerialNumber()
        {
            SerialNumber = deviceSerial;
            return Done();
        }

        public int FNGetSerial()
        {
            SerialNumber = fnSerial;
            return Done();
        }

        /// <summary>
        /// The life state and warning flags are fixed values in this stub; the real driver reads
        /// them from the fiscal storage.
        /// </summary>
        public int FNGetStatus()
        {
            FNLifeState = 3;
            FNWarningFlags = 0;
            DocumentNumber = lastDocumentNumber;
            SetDateTime(documents[lastDocumentNumber].Time);
            return Done();
        }

        /// <summary>
        /// Here the INN comes from a fixed value and the registration number from table 18, whereas
        /// the real driver reads the fiscalization result from the fiscal storage.
        /// </summary>
        public int FNGetFiscalizationResult()
        {
            INN = "7700000000  ";
            KKTRegistrationNumber = (string)tables[(18, 1, 3)];
            DocumentNumber = 1;
            WorkMode = 0;
            WorkModeEx = 0;
            SetDateTime(registered);
            return Done();
        }

        /// <summary>
        /// In this stub the expiry is placed 36 months after registration; the real driver reads it
        /// from the fiscal storage.
        /// </summary>
        public int FNGetExpirationTime()
        {
            SetDateTime(registered.AddMonths(36));
            return Done();
        }

        public int FNGetCurrentSessionParams()
        {
            FNSessionState = sessionOpen ? 1 : 0;
            return Done();
        }

        /// <summary>
        /// Every document counts as delivered: the stand-in has no OFD to lag behind.
        /// </summary>
        public int FNGetInfoExchangeStatus()
        {
            MessageCount = 0;
            return Done();
        }

        public int FNGetUnconfirmedDocCount()
        {
            DocumentCount = 0;
            return Done();
        }

        public int FNFindDocument()
        {
            if (!documents.TryGetValue(DocumentNumber, out var document))
            {
                return NoDocument();
            }

            DocumentType = document.Type;
            Summ1 = document.Sum;
            // Here the fiscal sign is derived from the document number, sum and time, whereas the
            // real driver returns the sign the fiscal storage keeps for the document.
            FiscalSignAsString = ((uint)(DocumentNumber * 2654435761L ^ (long)(document.Sum * 100) ^ document.Time.Ticks)).ToString("D10");
            SetDateTime(document.Time);
            return Done();
        }

        public int FNPrintDocument() => documents.ContainsKey(DocumentNumber) ? Done() : NoDocument();

        public int FNGetNonClearableSumm()
        {
            Summ1 = nonClearableSumms[0];
            Summ2 = nonClearableSumms[1];
            Summ3 = nonClearableSumms[2];
            Summ4 = nonClearableSumms[3];
            return Done();
        }

        private int NoDocument()
        {
            return Done(20, "Данные отсутствуют в фискальном накопителе");
        }

        private void SetDateTime(DateTime value)
        {
            Date = value.Date;
            Time = value;
        }

        #endregion

        #region Shift

        public int FNBeginOpenSession() => Done();

        public int FNOpenSession()
        {
            sessionOpen = true;
            sessionOpenedAt = DateTime.Now;
            SessionNumber++;
            ReceiptNumber = 0;
            FNSessionState = 1;
            return AddDocument(2, 0m);
        }

        public int FNBeginCloseSession() => Done();

        public int FNCloseSession()
        {
            sessionOpen = false;
            FNSessionState = 0;
            return AddDocument(5, 0m);
        }

        public int FNBeginCalculationStateReport() => Done();

        public int FNBuildCalculationStateReport() => AddDocument(21, 0m);

        public int PrintReportWithoutCleaning() => Done();

        #endregion

        #region Receipts

        public int OpenCheck()
        {
            receiptOpen = true;
            receiptIsCorrection = false;
            receiptTotal = 0m;
            return Done();
        }

        public int FNOpenCheckCorrection()
        {
            OpenCheck();
            receiptIsCorrection = true;
            return ResultCode;
        }

        /// <summary>
        /// In this stub only the position's sum enters the receipt total, and taxes, department,
        /// text and the other position fields are ignored; the real driver passes them all to the
        /// register.
        /// </summary>
        public int FNOperation()
        {
            receiptTotal += Summ1Enabled ? Summ1 : Math.Round(Price * (decimal)Quantity, 2);
            return Done();
        }

        public int FNCloseCheckEx() => CloseReceipt();

        public int FNCloseCheckEx4() => CloseReceipt();

        public int SysAdminCancelCheck()
        {
            receiptOpen = false;
            return Done();
        }

        public int FNBeginCorrectionReceipt() => Done();

        public int FNBuildCorrectionReceipt2() => AddDocument(31, Summ1);

        public int FNBuildCorrectionReceipt4() => AddDocument(31, Summ1);

        /// <summary>
        /// CheckType is the operation of the positions (1 sale, 2 sale return, 3 purchase,
        /// 4 purchase return): cash paid in Summ1 enters or leaves the drawer accordingly.
        /// </summary>
        private int CloseReceipt()
        {
            receiptOpen = false;
            ReceiptNumber++;
            if (CheckType >= 1 && CheckType <= 4)
            {
                nonClearableSumms[CheckType - 1] += receiptTotal;
                // In this stub the whole of Summ1 moves the drawer total, with no change taken
                // off, whereas a register keeps the cash net of any change given back.
                cash += CheckType == 1 || CheckType == 4 ? Summ1 : -Summ1;
            }

            return AddDocument(receiptIsCorrection ? 31 : 3, receiptTotal);
        }

        private int AddDocument(int type, decimal sum)
        {
            documents[++lastDocumentNumber] = (type, sum, DateTime.Now);
            DocumentNumber = lastDocumentNumber;
            return Done();
        }

        #endregion

        #region Cash

        public decimal ContentsOfCashRegister { get; private set; }
        public int ContentsOfOperationRegister { get; private set; }

        public int CashIncome()
        {
            cash += Summ1;
            return Done();
        }

        public int CashOutcome()
        {
            cash -= Summ1;
            return Done();
        }

        /// <summary>
        /// Register 241 holds the cash in the drawer; the others are not kept and read 0.
        /// </summary>
        public int GetCashReg()
        {
            ContentsOfCashRegister = RegisterNumber == 241 ? cash : 0m;
            return Done();
        }

        /// <summary>
        /// This always reads 0 in this stub; the real driver reads operating register
        /// RegisterNumber from the register.
        /// </summary>
        public int GetOperationReg()
        {
            ContentsOfOperationRegister = 0;
            return Done();
        }

        public int OpenDrawer() => Done();

        #endregion

        #region Tables

        public bool FieldType { get; private set; }

        public int ReadTable()
        {
            tables.TryGetValue((TableNumber, RowNumber, FieldNumber), out var value);
            ValueOfFieldString = value?.ToString() ?? string.Empty;
            ValueOfFieldInteger = value is int number ? number : 0;
            return Done();
        }

        public int WriteTable()
        {
            var key = (TableNumber, RowNumber, FieldNumber);
            tables[key] = tables.TryGetValue(key, out var value) && value is string ? (object)ValueOfFieldString : ValueOfFieldInteger;
            return Done();
        }

        /// <summary>
        /// FieldType is true for a string field. The field is looked up in row 1.
        /// </summary>
        public int GetFieldStruct()
        {
            FieldType = tables.TryGetValue((TableNumber, 1, FieldNumber), out var value) && value is string;
            return Done();
        }

        #endregion

        #region Printing

        public int PrintWidth => 576;

        /// <summary>
        /// Font 1 prints 48 characters a line, the others 32.
        /// </summary>
        public int CharWidth { get; private set; } = 12;

        /// <summary>
        /// The widths are fixed in this stub; the real driver reads the font's metrics from the
        /// register.
        /// </summary>
        public int GetFontMetrics()
        {
            CharWidth = FontType == 1 ? 12 : 18;
            return Done();
        }

        /// <summary>
        /// In this stub this and the other print commands print nothing and return success, where
        /// the real driver sends the text or barcode to the register.
        /// </summary>
        public int PrintString() => Done();

        public int PrintStringWithFont() => Done();

        public int PrintBarCode() => Done();

        public int LoadAndPrint2DBarcode() => Done();

        public int PrintDocumentTitle() => Done();

        public int FeedDocument() => Done();

        public int FinishDocument() => Done();

        #endregion

        #region Tags

        /// <summary>
        /// In this stub the tags sent by this and the next two commands are neither kept nor passed
        /// on, unlike the real driver, which hands them to the fiscal storage.
        /// </summary>
        public int FNSendTag() => Done();

        public int FNSendTagOperation() => Done();

        public int FNSendCustomerEmail() => Done();

        public int FNBeginSTLVTag()
        {
            stlvTag = TagNumber;
            stlvData = new List<byte>();
            return Done();
        }

        public int FNAddTag()
        {
            stlvData?.AddRange(Tlv(TagNumber, TagValueBytes()));
            return Done();
        }

        /// <summary>
        /// Here the collected nested tags are dropped rather than sent to the fiscal storage as the
        /// real driver does.
        /// </summary>
        public int FNSendSTLVTag()
        {
            stlvData = null;
            return Done();
        }

        public int FNSendSTLVTagOperation() => FNSendSTLVTag();

        /// <summary>
        /// TLVDataHex gets the current tag as TLV; for the compound tag begun last, its collected
        /// nested tags.
        /// </summary>
        public int GetTagAsTLV()
        {
            var value = stlvData != null && TagNumber == stlvTag ? stlvData.ToArray() : TagValueBytes();
            TLVDataHex = BitConverter.ToString(Tlv(TagNumber, value)).Replace("-", "");
            return Done();
        }

        private static byte[] Tlv(int tag, byte[] value)
        {
            return new[] { (byte)tag, (byte)(tag >> 8), (byte)value.Length, (byte)(value.Length >> 8) }.Concat(value).ToArray();
        }

        /// <summary>
        /// Tag types: 0 byte, 1 uint16, 2 uint32, 3 VLN, 4 FVLN, 6 unixtime, 7 string (CP866).
        /// </summary>
        private byte[] TagValueBytes()
        {
            switch (TagType)
            {
                case 0:
                    return new[] { (byte)TagValueInt };
                case 1:
                    return BitConverter.GetBytes((ushort)TagValueInt);
                case 2:
                    return BitConverter.GetBytes(TagValueInt);
                case 3:
                    return TagValueVLN != null ? Vln(ulong.Parse(TagValueVLN)) : Encoding.GetEncoding(1251).GetBytes(TagValueBin ?? string.Empty);
                case 4:
                    var scale = (byte)((decimal.GetBits(TagValueFVLN)[3] >> 16) & 0xFF);
                    return new[] { scale }.Concat(Vln((ulong)(TagValueFVLN * (decimal)Math.Pow(10, scale)))).ToArray();
                case 6:
                    return BitConverter.GetBytes((int)(TagValueDateTime - new DateTime(1970, 1, 1)).TotalSeconds);
                default:
                    return Encoding.GetEncoding(866).GetBytes(TagValueStr ?? string.Empty);
            }
        }

        private static byte[] Vln(ulong value)
        {
            var bytes = BitConverter.GetBytes(value);
            return bytes.Take(Math.Max(1, 8 - Enumerable.Reverse(bytes).TakeWhile(b => b == 0).Count())).ToArray();
        }

        #endregion

        #region Marking codes

        public int CheckItemLocalResult { get; private set; }
        public int CheckItemLocalError { get; private set; }
        public int MarkingType { get; private set; }
        public int MarkingType2 { get; private set; }
        public int MarkingTypeEx { get; private set; }
        public int KMServerCheckingStatus { get; private set; }
        public int KMServerErrorCode { get; private set; }

        public int FNMarkingClearBuffer() => Done();

        /// <summary>
        /// The stand-in holds no key and reaches no marking server, so a code is reported as not
        /// checked (local result 0, "checking is not possible", server status 0).
        /// </summary>
        public int FNCheckItemBarcode()
        {
            CheckItemLocalResult = 0;
            CheckItemLocalError = 3;
            KMServerCheckingStatus = 0;
            KMServerErrorCode = 0;
            TLVDataHex = string.Empty;
            return Done();
        }

        public int FNSendItemBarcode() => Done();

        public int FNAcceptMakringCode() => Done();

        public int FNDeclineMarkingCode() => Done();

        #endregion

        /// <summary>
        /// Every device command reaches the register (reconnecting after Disconnect) and reports its
        /// result.
        /// </summary>
        private int Done(int code = 0, string description = NoError)
        {
            Connected = true;
            ResultCode = code;
            ResultCodeDescription = description;
            return code;
        }
    }
}
