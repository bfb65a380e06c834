/*
 * Lists the subject-of-calculation codes for a check position and turns each into the long Russian
 * description of that subject. The numbers follow the list in FiscalString's SignCalculationObject
 * documentation: 1 to 27 and 30 to 33. Some members carry a snake-case serialised name through
 * EnumMember and the rest have none. ToDescription is a plain switch on the numeric value, with a
 * fixed fallback for anything it does not list.
 */
using System.Runtime.Serialization;
using System;

namespace WinPos.Model.Enum
{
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
        /// Pay has the same value as Composite, 12, so at runtime the two are one value. Nothing
        /// can tell which name was used, Enum.ToString may print either, and ToDescription gives
        /// Pay the Composite text.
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

    public static class PositionItemTypeExtensions
    {
        /// <summary>
        /// Each case returns the text for one code. Values with no member, such as 0, 28 or 29, and
        /// any number above 33 reach the fallback at the end.
        /// </summary>
        public static string ToDescription(this PositionItemType entity)
        {
            // The switch lists Composite but not Pay. A second case for Pay would not compile,
            // because it would repeat the case label 12.
            switch (entity)
            {
                // Code 1 is described as goods other than excisable goods, which have their own
                // code, 2.
                case PositionItemType.Product:
                    return "товар, за исключением подакцизного товара";
                case PositionItemType.ProductPractical:
                    return "подакцизный товар";
                case PositionItemType.Work:
                    return "работа";
                case PositionItemType.Service:
                    return "услуга";
                // Codes 5 to 8 cover accepting bets and paying winnings for gambling and for
                // lotteries, in that order.
                case PositionItemType.GamblingBet:
                    return "о приеме ставок при осуществлении деятельности по проведению азартных игр";
                case PositionItemType.GamblingWin:
                    return "о выплате денежных средств в виде выигрыша при осуществлении деятельности по проведению азартных игр";
                case PositionItemType.LotteryBet:
                    return "о приеме денежных средств при реализации лотерейных билетов, электронных лотерейных билетов, приеме лотерейных ставок при осуществлении деятельности по проведению лотерей";
                case PositionItemType.LotteryWin:
                    return "о выплате денежных средств в виде выигрыша при осуществлении деятельности по проведению лотерей";
                // Code 9 covers granting rights to results of intellectual activity or to means of
                // individualisation.
                case PositionItemType.Rid:
                    return "о предоставлении прав на использование результатов интеллектуальной деятельности или средств индивидуализации «ПРЕДОСТАВЛЕНИЕ РИД» или «РИД»";
                // Code 10 covers advances, deposits, prepayments and credit.
                case PositionItemType.Payment:
                    return "об авансе, задатке, предоплате и кредите";
                // Code 11 covers the seller's own reward when acting as a payment or bank payment
                // agent, an attorney, a commission agent or any other agent.
                case PositionItemType.Commission:
                    return "о вознаграждении пользователя, являющегося платежным агентом (субагентом), банковским платежным агентом (субагентом), комиссионером, поверенным или иным агентом";
                // The text under Composite speaks of penalties, fines, rewards, bonuses and
                // similar subjects.
                case PositionItemType.Composite:
                    return "о взносе в счет оплаты пени, штрафе, вознаграждении, бонусе и ином аналогичном предмете расчета";
                // The text for code 13 names the ranges 1 to 11 and 14 to 26 as the codes it
                // excludes.
                case PositionItemType.Other:
                    return "о предмете расчета, не относящемуся к предметам расчета, которым может быть присвоено значение от «1» до «11» и от «14» до «26»";
                case PositionItemType.PropertyRight:
                    return "о передаче имущественных прав";
                case PositionItemType.NonOperatingGain:
                    return "о внереализационном доходе";
                // Codes 16 and 20 cite articles of the Russian Tax Code for expenses and payments
                // that reduce tax or income.
                case PositionItemType.InsurancePremium:
                    return "о суммах расходов, платежей и взносов, указанных в подпунктах 2 и 3 пункта 3.1 статьи 346.21 Налогового кодекса Российской Федерации, уменьшающих сумму налога";
                case PositionItemType.SalesTax:
                    return "о суммах уплаченного торгового сбора";
                // Code 18, named ResortFee, is described as the tourist tax.
                case PositionItemType.ResortFee:
                    return "о туристическом налоге";
                case PositionItemType.Pledge:
                    return "о залоге";
                case PositionItemType.Consumption:
                    return "о суммах произведенных расходов в соответствии со статьей 346.16 Налогового кодекса Российской Федерации, уменьшающих доход";
                // Codes 21 to 25 cover mandatory pension, medical and social insurance
                // contributions. They are split between sole proprietors who make no payments to
                // individuals and the organisations and proprietors that do.
                case PositionItemType.SoleProprietorCPIContributions:
                    return "о страховых взносах на обязательное пенсионное страхование, уплачиваемых ИП, не производящими выплаты и иные вознаграждения физическим лицам";
                case PositionItemType.CpiContributions:
                    return "о страховых взносах на обязательное пенсионное страхование, уплачиваемых организациями и ИП, производящими выплаты и иные вознаграждения физическим лицам";
                case PositionItemType.SoleProprietorCMIContributions:
                    return "о страховых взносах на обязательное медицинское страхование, уплачиваемых ИП, не производящими выплаты и иные вознаграждения физическим лицам";
                case PositionItemType.CmiContributions:
                    return "о страховых взносах на обязательное медицинское страхование, уплачиваемые организациями и ИП, производящими выплаты и иные вознаграждения физическим лицам";
                case PositionItemType.CsiContributions:
                    return "о страховых взносах на обязательное социальное страхование на случай временной нетрудоспособности и в связи с материнством, на обязательное социальное страхование от несчастных случаев на производстве и профессиональных заболеваний";
                // Code 26 covers casino operations that use casino tokens or slot-machine halls.
                case PositionItemType.CasinoPayment:
                    return "о приеме и выплате денежных средств при осуществлении деятельности казино с использованием обменных знаков казино, в зале игровых автоматов";
                // Code 27 is described as cash issued by a bank payment agent.
                case PositionItemType.Output_of_funds:
                    return "о выдаче денежных средств банковским платежным агентом";
                // Codes 30 to 33 cover goods subject to marking. 30 and 31 are excisable goods
                // without and with a marking code; 32 and 33 are non-excisable goods without and
                // with one.
                case PositionItemType.Atnm:
                    return "о реализуемом подакцизном товаре, подлежащем маркировке средством идентификации, не имеющем кода маркировки";
                case PositionItemType.Atm:
                    return "о реализуемом подакцизном товаре, подлежащем маркировке средством идентификации, имеющем код маркировки";
                case PositionItemType.Tnm:
                    return "о реализуемом товаре, подлежащем маркировке средством идентификации, не имеющем кода маркировки, за исключением подакцизного товара";
                case PositionItemType.Tm:
                    return "о реализуемом товаре, подлежащем маркировке средством идентификации, имеющем код маркировки, за исключением подакцизного товара";
            }

            // This fallback is "unknown", while the other enums' ToDescription methods return
            // "unknonw", so a caller comparing against one literal will not match the other.
            return "unknown";
        }
    }
}
