using System.ComponentModel;
using System.Runtime.Serialization;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Признак расчета
    /// </summary>
    public enum CorrectionCalculationSign
    {
        /// <summary>
        /// 1-Приход
        /// </summary>
        Receipt = 1,

        /// <summary>
        /// 2-Возврат прихода
        /// </summary>
        ReceiptReturn = 2,

        /// <summary>
        /// 3-Расход
        /// </summary>
        Expense = 3,

        /// <summary>
        /// 4-Возврат расхода
        /// </summary>
        ExpenseReturn = 4
    }

    /// <summary>
    /// Тип коррекции
    /// </summary>
    public enum CorrectionType
    {
        /// <summary>
        /// 0-Самостоятельно
        /// </summary>
        Self = 0,

        /// <summary>
        /// 1-По предписанию
        /// </summary>
        Forced = 1
    }

    /// <summary>
    /// Implicit values: Ok=0, NotFound=1, OutDated=2. Ok is also the default, and inserting a
    /// member shifts the values after it.
    /// </summary>
    public enum DriverStatus
    {
        Ok,
        NotFound,
        OutDated
    }

    /// <summary>
    /// Тип документа
    /// </summary>
    public enum Intent
    {
        /// <summary>
        /// 1-Продажа
        /// </summary>
        Sell = 1,

        /// <summary>
        /// 2-Возврат продажи
        /// </summary>
        SellReturn = 2,

        /// <summary>
        /// 4-Покупка
        /// </summary>
        Buy = 4,

        /// <summary>
        /// 5-Возврат покупки
        /// </summary>
        BuyReturn = 5,

        /// <summary>
        /// Чек коррекции для Продажи
        /// </summary>
        SellCorrection = 7,

        /// <summary>
        /// Чек коррекции для возврата продажи 
        /// </summary>
        SellReturnCorrection = 8,

        /// <summary>
        /// Чек коррекции для Покупки
        /// </summary>
        BuyCorrection = 9,

        /// <summary>
        /// Чек коррекции для возврата покупки 
        /// </summary>
        BuyReturnCorrection = 10
    }

    /// <summary>
    /// Константы ККМ, ограничения параметров и строковых данных. В процентах записаны значение для людей (10%=10)
    /// </summary>
    public static class KkmConstants
    {
        /// <summary>
        /// Максимальная длина строки имени товара для ФФД 1.0
        /// </summary>
        public const int ProductNameLengthFfd10 = 64;
        /// <summary>
        /// Максимальная длина строки имени товара для ФФД 1.05
        /// </summary>
        public const int ProductNameLengthFfd105 = 128;
        /// <summary>
        /// Макс длина строки A16
        /// </summary>
        public const int LengthString16 = 16;
        /// <summary>
        /// Макс длина строки A64
        /// </summary>
        public const int LengthString64 = 64;
        /// <summary>
        /// Макс длина строки A256
        /// </summary>
        public const int LengthString256 = 256;
        /// <summary>
        /// Адрес сайта для проверки чека
        /// </summary>
        public const string AddressSiteInspections = "www.nalog.ru";
        /// <summary>
        /// Пока что обработка марок только онлайн
        /// </summary>
        public const int MarkingProcessingMode = 0;
    }

    /// <summary>
    /// Application error codes, all negative and consecutive from -10000 down to -10021. A new code
    /// should take the next free value, -10022, so existing numbers keep their meaning.
    /// </summary>
    public enum KkmCustomError
    {
        IncorrectINN = -10000,
        KkkmNotFiscalised = -10001,
        NonTargetKkm = -10002,
        UnknownFFDVersion = -10003,
        UnknownError = -10004,
        NotValidCorrectionData = -10005,
        NoFNException = -10006,
        DocumentNotClosed = -10007,
        UnknowGoodsType = -10008,
        IncorrectTag1008 = -10009,
        DriverNotFound = -10010,
        PhoneOrEmailNotFilled = -10011,
        InvalidCheckVersion = -10012,
        FiscalCheckDataError = -10013,
        InvalidMartkingDataType = -10014,
        UndefinedMeasure = -10015,
        ShiftIsOpenFrom1CError = -10016,
        ZeroQuantityError = -10017,
        NotFoundMartkingCode = -10018,
        MarkingIsNotVald = -10019,
        UnsupportedPlatform = -10020,
        DocumentHasBeenCancelled = -10021
    }

    /// <summary>
    /// Implicit values: Closed=0, Opened=1, Expired=2. That is one below RpcShiftStateEnum, so a
    /// plain cast from CLOSED_SESSION (1) would give Opened. Convert between the two by name.
    /// </summary>
    public enum KkmSessionStatus
    {
        Closed,
        Opened,
        Expired
    }

    /// <summary>
    /// Description holds the display name. No member is 0, so default(KkmTypeEnum) names no maker.
    /// </summary>
    public enum KkmTypeEnum
    {
        [Description("АТОЛ")]
        ATOL = 1,
        [Description("Штрих")]
        SHTRIH = 2,
        [Description("РР Электро")]
        DRAVANO = 3
    }

    /// <summary>
    /// Implicit values: Delete=0, Error=1, Print=2. Delete is the default value.
    /// </summary>
    public enum Mark
    {
        Delete,
        Error,
        Print
    }

    /// <summary>
    /// Типы агентов
    /// </summary>
    public enum NumberAgentType
    {
        /// <summary>
        /// Банковский платежный агент
        /// </summary>
        [EnumMember(Value = "bank_payment_agent")]
        BankPaymentAgent = 0,
        /// <summary>
        /// Банковский платежный субагент
        /// </summary>
        [EnumMember(Value = "bank_payment_subagent")]
        BankPaymentSubagent = 2,
        /// <summary>
        /// Платежный агент
        /// </summary>
        [EnumMember(Value = "payment_agent")]
        PaymentAgent = 4,
        /// <summary>
        /// Платежный суагент
        /// </summary>
        [EnumMember(Value = "payment_subagent")]
        PaymentSubagent = 8,
        /// <summary>
        /// Поверенный
        /// </summary>
        [EnumMember(Value = "solicitor")]
        Solicitor = 16,
        /// <summary>
        /// Комиссионер
        /// </summary>
        [EnumMember(Value = "commissionaire")]
        Commissionaire = 32,
        /// <summary>
        /// Агент
        /// </summary>
        [EnumMember(Value = "agent")]
        Agent = 64
    }

    /// <summary>
    /// Тип типы оплаты
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// Наличными
        /// </summary>
        Cash = 0,
        /// <summary>
        /// Безналичными
        /// </summary>
        Card = 1,
        /// <summary>
        /// Предварительная оплата (аванс).
        /// </summary>
        Prepayment = 2,
        /// <summary>
        /// Постоплата (кредит)
        /// </summary>
        Credit = 3,
        /// <summary>
        /// 	Иная форма оплаты (встречное предоставление)
        /// </summary>
        [EnumMember(Value = "counter_provisioning")]
        CounterProvisioning = 5
    }

    /// <summary>
    /// No member is 0, so the default value names no status. 255 is the largest value that fits in
    /// one byte.
    /// </summary>
    public enum PlaningMarkingStatus
    {
        /// <summary>
        /// Штучный товар реализован
        /// </summary>
        PieceProductIsSold = 1,
        /// <summary>
        /// Товар, учитываемый в метрах,находится на стадии реализации
        /// </summary>
        DimensionalProductInRealizationStage = 2,
        /// <summary>
        /// Штучный товар возвращен
        /// </summary>
        PieceProductReturned = 3,
        /// <summary>
        /// Часть штучного товара возвращена
        /// </summary>
        PartProductReturned = 4,
        /// <summary>
        /// Остаток штучного товара находится на стадии реализации
        /// </summary>
        PieceProductInRealizationStage = 5,
        /// <summary>
        /// Товар, учитываемый в метрах, реализован
        /// </summary>
        DimensionalProductIsSold = 6,
        /// <summary>
        /// В момент регистрации чека онлайн-ККТ не смогла получить ответ о статусе товара по коду маркировки от анализатора кода
        /// маркировки. В этом случае товар не выбывает из оборота, и документы в электронной форме
        /// не формируются. По данному факту необходимо провести дополнительные процедуры
        /// разбирательств
        /// </summary>
        ProductStatusNotChanged = 255
    }

    /// <summary>
    /// Признак предмета расчета
    /// </summary>
    public enum PositionItemType
    {
        /// <summary>
        /// Товар
        /// </summary>
        Product = 1,

        /// <summary>
        /// Подакцизный товар
        /// </summary>
        [EnumMember(Value = "product_practical")]
        ProductPractical = 2,

        /// <summary>
        /// Работа
        /// </summary>
        Work = 3,

        /// <summary>
        /// Услуга
        /// </summary>
        Service = 4,

        /// <summary>
        /// 	Ставка азартной игры
        /// </summary>
        [EnumMember(Value = "gambling_bet")]
        GamblingBet = 5,

        /// <summary>
        /// выигрыш азартной игры
        /// </summary>
        [EnumMember(Value = "gambling_win")]
        GamblingWin = 6,

        /// <summary>
        /// Лотерейный билет
        /// </summary>
        [EnumMember(Value = "lottery_bet")]
        LotteryBet = 7,

        /// <summary>
        /// Выигрыш лотереи
        /// </summary>
        [EnumMember(Value = "lottery_win")]
        LotteryWin = 8,

        /// <summary>
        /// РИД
        /// </summary>
        Rid = 9,

        /// <summary>
        /// платеж
        /// </summary>
        Payment = 10,

        /// <summary>
        /// Агентское вознаграждение
        /// </summary>
        Commission = 11,

        /// <summary>
        /// Несколько вариантов
        /// </summary>
        Composite = 12,

        /// <summary>
        /// Pay has the same value as Composite (12), so the two compare equal. Turning 12 back into
        /// a name, as ToString or a string-writing JSON converter does, may give either name.
        /// </summary>
        Pay = 12,

        /// <summary>
        /// 	Иной предмет расчета
        /// </summary>
        Other = 13,

        /// <summary>
        /// Имущественное право
        /// </summary>
        [EnumMember(Value = "property_right")]
        PropertyRight = 14,

        /// <summary>
        /// 	Внереализационный доход
        /// </summary>
        [EnumMember(Value = "non_operating")]
        NonOperatingGain = 15,

        /// <summary>
        /// Страховые взносы
        /// </summary>
        [EnumMember(Value = "insurance")]
        InsurancePremium = 16,

        /// <summary>
        /// Торговый сбор
        /// </summary>
        [EnumMember(Value = "sales_tax")]
        SalesTax = 17,

        /// <summary>
        /// Курортный сбор
        /// </summary>
        [EnumMember(Value = "resort_fee")]
        ResortFee = 18,

        /// <summary>
        /// 	Залог
        /// </summary>
        [EnumMember(Value = "deposit")]
        Pledge = 19,

        /// <summary>
        /// 	Расход
        /// </summary>
        Consumption = 20,

        /// <summary>
        /// Взносы на обязательное пенсионное страхование ИП
        /// </summary>
        [EnumMember(Value = "sole_proprietor_cpi_contributins")]
        SoleProprietorCPIContributions = 21,

        /// <summary>
        /// Взносы на обязательное пенсионное страхование
        /// </summary>
        [EnumMember(Value = "cpi_contributins")]
        CpiContributions = 22,

        /// <summary>
        /// Взносы на обязательное медицинское страхование ИП
        /// </summary>
        [EnumMember(Value = "sole_proprietor_cmi_contributins")]
        SoleProprietorCMIContributions = 23,

        /// <summary>
        /// Взносы на обязательное медицинское страхование
        /// </summary>
        [EnumMember(Value = "cmi_contributins")]
        CmiContributions = 24,

        /// <summary>
        /// Взносы на обязательное социальное страхование
        /// </summary>
        [EnumMember(Value = "csi_contributins")]
        CsiContributions = 25,

        /// <summary>
        /// Платеж казино
        /// </summary>
        [EnumMember(Value = "casino_payment")]
        CasinoPayment = 26,

        /// <summary>
        /// 	Выдача денежных средств платежным агентом в рамках операций платежного агента
        /// </summary>
        [EnumMember(Value = "payment_of_the_money")]
        Output_of_funds = 27,

        /// <summary>
        /// АТНМ, алкогольная продукция с долей этилового спирта менее 15 процент
        /// </summary>
        Atnm = 30,

        /// <summary>
        /// Алкогольная продукция с долей этилового спирта более 15 процентов
        /// </summary>
        Atm = 31,

        /// <summary>
        /// Табачная продукция
        /// </summary>
        Tnm = 32,

        /// <summary>
        /// Табак
        /// </summary>
        Tm = 33
    }

    /// <summary>
    /// Признак способа расчета
    /// </summary>
    public enum PositionPaymentMode
    {
        /// <summary>
        /// Полная предварительная оплата до момента передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "pre_payment_full")]
        PrePaymentFull = 1,

        /// <summary>
        /// Частичная предварительная оплата до момента передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "pre_payment_part")]
        PrePaymentPart = 2,

        /// <summary>
        /// 	Аванс
        /// </summary>
        [EnumMember(Value = "advance")]
        Advance = 3,

        /// <summary>
        /// Полная оплата, в том числе с учетом аванса (предварительной оплаты) в момент передачи предмета расчета
        /// </summary>
        [EnumMember(Value = "full_payment")]
        FullPayment = 4,

        /// <summary>
        /// Частичная оплата предмета расчета в момент его передачи с последующей оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit_part")]
        CreditPart = 5,

        /// <summary>
        /// Передача предмета расчета без его оплаты в момент его передачи с последующей оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit")]
        Credit = 6,

        /// <summary>
        /// Оплата предмета расчета после его передачи с оплатой в кредит
        /// </summary>
        [EnumMember(Value = "credit_pay")]
        CreditPay = 7
    }

    /// <summary>
    /// Статусы принтера
    /// </summary>
    public enum PrinterStatus
    {
        /// <summary>
        /// Implicit values 0–4. An unassigned field of this type reads as Init.
        /// </summary>
        Init,
        Waiting,
        Printing,
        Error,
        Stop
    }

    /// <summary>
    /// Same names and numbers as ShtrihKKMTax, so keep the two in step. The numbers are not in rate
    /// order (TAX_VAT22 is 11), so code should match by value, never by position or sorting.
    /// </summary>
    public enum DravaNoKKMTax
    {
        TAX_VAT20 = 1,
        TAX_VAT10 = 2,
        TAX_VAT0 = 3,
        TAX_NO = 4,
        TAX_VAT120 = 5,
        TAX_VAT110 = 6,
        TAX_VAT5 = 7,
        TAX_VAT7 = 8,
        TAX_VAT105 = 9,
        TAX_VAT107 = 10,
        TAX_VAT22 = 11,
        TAX_VAT122 = 12
    }

    /// <summary>
    /// Values start at 1; see KkmSessionStatus for the offset between the two enums.
    /// </summary>
    public enum RpcShiftStateEnum
    {
        CLOSED_SESSION = 1,
        OPEN_SESSION = 2,
        SESSION_EXPIRED = 3
    }

    /// <summary>
    /// Explicit values 0–4. Verified is 0 and therefore also the default.
    /// </summary>
    public enum ShtrihCheckItemLocalError
    {
        Verified = 0,
        IsNotSubjectToVerification = 1,
        FNNotVerificationKey = 2,
        CheckingIsNotPossible = 3,
        FNInternalError = 4,
    }

    /// <summary>
    /// NoCheckWasPerformed is 0, so an unset result reads as no check rather than as a verdict.
    /// </summary>
    public enum ShtrihCheckItemLocalResult
    {
        NoCheckWasPerformed = 0x0,
        Reliable = 0x1,
        UnReliable = 0x2,
        FNMNoKey = 0x3,
    }

    /// <summary>
    /// Mirrors DravaNoKKMTax value for value. A change to one should be made to the other.
    /// </summary>
    public enum ShtrihKKMTax
    {
        TAX_VAT20 = 1,
        TAX_VAT10 = 2,
        TAX_VAT0 = 3,
        TAX_NO = 4,
        TAX_VAT120 = 5,
        TAX_VAT110 = 6,
        TAX_VAT5 = 7,
        TAX_VAT7 = 8,
        TAX_VAT105 = 9,
        TAX_VAT107 = 10,
        TAX_VAT22 = 11,
        TAX_VAT122 = 12
    }

    /// <summary>
    /// Explicit values 0–5. HAVE_PAPER is 0 and therefore the default.
    /// </summary>
    public enum ShtrihKkmAdvancedMode
    {
        HAVE_PAPER = 0,
        NO_PAPER_PASSIVE = 1,
        NO_PAPER_ACTIVE = 2,
        AFTER_NO_PAPER_ACTIVE = 3,
        PRINT_LONG = 4,
        PRINT = 5
    }

    /// <summary>
    /// Sparse values: 1 and 5–7 have no name. Casting such a raw mode number yields a value that
    /// Enum.IsDefined rejects and that matches none of these members.
    /// </summary>
    public enum ShtrihKkmMode
    {
        WORK_MODE = 0,
        OPEN_SESSION = 2,
        OPEN_SESSION_EXPIRED = 3,
        CLOSED_SESSION = 4,
        HAVE_OPEN_DOCUMENT = 8
    }

    /// <summary>
    /// Sixteen-bit codes in no numeric order. Unknown (0) is the default. A code not listed casts
    /// to an unnamed value, not to Unknown.
    /// </summary>
    public enum ShtrihMarkingType
    {
        Unknown = 0x0,
        EAN8 = 0x4508,
        EAN13 = 0x450D,
        ITF14 = 0x490E,
        GS1M = 0x444D,
        OSU_EAN8 = 0x4F08,
        OSU_EAN13 = 0xB937,
        OSU_GTIN_ITF14 = 0xB938,
        RF_mark = 0x5246,
        EGAIS20 = 0xC514,
        EGAIS30 = 0xC51E,
    }

    /// <summary>
    /// Explicit values 0–3. KM88 is 0 and therefore the default.
    /// </summary>
    public enum ShtrihMarkingTypeEx
    {
        KM88 = 0,
        Symmetrical = 1,
        Tobacco = 2,
        KM44 = 3,
    }
}
