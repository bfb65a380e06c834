using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Values are explicit and have a gap: 28 and 29 are unused, and 30 to 33 cover marked goods
    /// with or without a code.
    /// </summary>
    public enum PositionItemType
    {
        //товар, за исключением подакцизного товара
        Product = 1,
        //подакцизный товар
        ProductPractical = 2,
        //работа
        Work = 3,
        //услуга
        Service = 4,
        //ставка азартной игры
        GamblingBet = 5,
        //выигрыш азартной игры
        GamblingWin = 6,
        //денежные средства при реализации лотерейных билетов, электронных лотерейных билетов, приеме лотерейных ставок при осушествлении деятельности по проведению лотерей
        LotteryBet = 7,
        //выигрыш лотереи
        LotteryWin = 8,
        //предоставление результатов интелектуальной деятельности или средств индивидуализации
        Rid = 9,
        //Платеж (Аванс, задаток, предоплата, кредит)
        Payment = 10,
        //агенсткое вознаграждение
        Commission = 11,
        //Составной предмет расчета
        Composite = 12,
        //Иной предмет расчета
        Other = 13,
        //передача имущественных прав
        PropertyRight = 14,
        //внереализационный доход
        NonOperatingGain = 15,
        //Страховые взносы
        InsurancePremium = 16,
        //торговый сбор
        SalesTax = 17,
        //Курортный сбор
        ResortFee = 18,
        //залог
        Pledge = 19,

        //расход
        Consumption = 20,

        //Страховые взносы ИП за себя
        SoleProprietorCPIContributions = 21,
        //КБК15 Страховые взносы на ОПС
        CpiContributions = 22,
        //КБК16 Страховые взносы ИП за себя на ОМС
        SoleProprietorCMIContributions = 23,
        //КБК17 Страховые взносы на ОМС
        CmiContributions = 24,
        //КБК18 Страховые взносы на ОСС
        CsiContributions = 25,

        //платёж казино
        CasinoPayment = 26,
        //Выдача денежных средств
        Output_of_funds = 27,
        //АТНМ
        Atnm = 30,
        //АТМ
        Atm = 31,
        //ТНМ
        Tnm = 32,
        //ТМ
        Tm = 33
    }

    /// <summary>
    /// Captions for the calculation subject; most read as the end of a phrase about what the data
    /// is.
    /// </summary>
    public static class PositionItemTypeExtensions
    {
        /// <summary>
        /// Captions for 30 to 33 tell excise from non-excise goods and goods with a marking code
        /// from those without.
        /// </summary>
        public static string ToDescription(this PositionItemType entity)
        {
            switch (entity)
            {
                case PositionItemType.Product:
                    return "товар, за исключением подакцизного товара";
                case PositionItemType.ProductPractical:
                    return "подакцизный товар";
                case PositionItemType.Work:
                    return "работа";
                case PositionItemType.Service:
                    return "услуга";
                case PositionItemType.GamblingBet:
                    return "о приеме ставок при осуществлении деятельности по проведению азартных игр";
                case PositionItemType.GamblingWin:
                    return "о выплате денежных средств в виде выигрыша при осуществлении деятельности по проведению азартных игр";
                case PositionItemType.LotteryBet:
                    return "о приеме денежных средств при реализации лотерейных билетов, электронных лотерейных билетов, приеме лотерейных ставок при осуществлении деятельности по проведению лотерей";
                case PositionItemType.LotteryWin:
                    return "о выплате денежных средств в виде выигрыша при осуществлении деятельности по проведению лотерей";
                case PositionItemType.Rid:
                    return "о предоставлении прав на использование результатов интеллектуальной деятельности или средств индивидуализации «ПРЕДОСТАВЛЕНИЕ РИД» или «РИД»";
                case PositionItemType.Payment:
                    return "об авансе, задатке, предоплате и кредите";
                case PositionItemType.Commission:
                    return "о вознаграждении пользователя, являющегося платежным агентом (субагентом), банковским платежным агентом (субагентом), комиссионером, поверенным или иным агентом";
                case PositionItemType.Composite:
                    return "о взносе в счет оплаты пени, штрафе, вознаграждении, бонусе и ином аналогичном предмете расчета";
                case PositionItemType.Other:
                    return "о предмете расчета, не относящемуся к предметам расчета, которым может быть присвоено значение от «1» до «11» и от «14» до «26»";
                case PositionItemType.PropertyRight:
                    return "о передаче имущественных прав";
                case PositionItemType.NonOperatingGain:
                    return "о внереализационном доходе";
                case PositionItemType.InsurancePremium:
                    return "о суммах расходов, платежей и взносов, указанных в подпунктах 2 и 3 пункта 3.1 статьи 346.21 Налогового кодекса Российской Федерации, уменьшающих сумму налога";
                case PositionItemType.SalesTax:
                    return "о суммах уплаченного торгового сбора";
                case PositionItemType.ResortFee:
                    return "о туристическом налоге";
                case PositionItemType.Pledge:
                    return "о залоге";
                case PositionItemType.Consumption:
                    return "о суммах произведенных расходов в соответствии со статьей 346.16 Налогового кодекса Российской Федерации, уменьшающих доход";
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
                case PositionItemType.CasinoPayment:
                    return "о приеме и выплате денежных средств при осуществлении деятельности казино с использованием обменных знаков казино, в зале игровых автоматов";
                case PositionItemType.Output_of_funds:
                    return "о выдаче денежных средств банковским платежным агентом";
                case PositionItemType.Atnm:
                    return "о реализуемом подакцизном товаре, подлежащем маркировке средством идентификации, не имеющем кода маркировки";
                case PositionItemType.Atm:
                    return "о реализуемом подакцизном товаре, подлежащем маркировке средством идентификации, имеющем код маркировки";
                case PositionItemType.Tnm:
                    return "о реализуемом товаре, подлежащем маркировке средством идентификации, не имеющем кода маркировки, за исключением подакцизного товара";
                case PositionItemType.Tm:
                    return "о реализуемом товаре, подлежащем маркировке средством идентификации, имеющем код маркировки, за исключением подакцизного товара";
            }

            // Values without a case, such as 28 or 29, return this fallback.
            return "unknown";
        }
    }
}
