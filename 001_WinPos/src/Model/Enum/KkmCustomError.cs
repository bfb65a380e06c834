/*
 * Defines the program's own error codes and the Russian message shown for each. Callers turn a
 * code into user text through ToDescription. It matches single values exactly and returns a fixed
 * fallback string for any value it does not list.
 */
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Application error codes, all negative and consecutive from -10000 down to -10025. A new code
    /// should take the next free value, -10026, so existing numbers keep their meaning.
    /// </summary>
    public enum KkmCustomError
    {
        /// <summary>
        /// Each code is an explicit constant, so reordering the members changes no number; only
        /// editing a literal does.
        /// </summary>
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
        DocumentHasBeenCancelled = -10021,
        DocumentNotDeliveredToOFD = -10022,
        ExpiredSessionMore24hours = -10023,
        DriverCommonError = -10024,
        ConnectionIsLost = -10025
    }

    public static class KkmCustomErrorExtensions
    {
        public static string ToDescription(this KkmCustomError entity)
        {
            // Matching is by value, so a number cast from an int finds its text. For example,
            // (KkmCustomError)(-10007) yields the DocumentNotClosed message.
            switch (entity)
            {
                case KkmCustomError.IncorrectINN:
                    // Message: the INN of the check and the INN of the register do not match.
                    return "ИНН чека и ККМ не совпадают";
                case KkmCustomError.KkkmNotFiscalised:
                    return "ККМ не фискализирована";
                case KkmCustomError.NonTargetKkm:
                    // Message: the task was meant for a different register.
                    return "Задача предназначена для другой ККМ";
                case KkmCustomError.UnknownFFDVersion:
                    return "Не известная версия ФФД";
                case KkmCustomError.UnknownError:
                    return "Ошибка программы при фискализации";
                case KkmCustomError.NotValidCorrectionData:
                    return "Не заполнены обязательные данные для коррекции";
                case KkmCustomError.NoFNException:
                    return "Отсутствует ФН";
                case KkmCustomError.DocumentNotClosed:
                    return "Документ не закрыт";
                case KkmCustomError.UnknowGoodsType:
                    return "Неизвестный тип маркировки";
                case KkmCustomError.DriverNotFound:
                    return "Драйвер не найден";
                case KkmCustomError.PhoneOrEmailNotFilled:
                    return "Телефон или электронный адрес покупателя не заполнен";
                case KkmCustomError.InvalidCheckVersion:
                    return "Чек данной версии невозможно провести на ККМ";
                case KkmCustomError.FiscalCheckDataError:
                    return "Ошибка чтение документа из ККМ";
                case KkmCustomError.InvalidMartkingDataType:
                    return "Ошибка преобразования маркировки. Ожидалась строка в формате Base64";
                case KkmCustomError.UndefinedMeasure:
                    return "Ошибка определения значения тега 2108: пустые или неопределенные данные";
                case KkmCustomError.ShiftIsOpenFrom1CError:
                    // The message tells the user that the shift was opened from 1C and must be
                    // closed there so the data stays consistent.
                    return "Смена открыта через 1С. Для предотвращения расхождения данных с 1С закройте в ней смену!";
                case KkmCustomError.ZeroQuantityError:
                    // Message: the item quantity may not be 0.
                    return "Количество товара не может быть 0";
                case KkmCustomError.NotFoundMartkingCode:
                    return "Ошибка преобразования маркировки. Не найден код маркировки";
                case KkmCustomError.MarkingIsNotVald:
                    return "Маркировка не прошла проверку";
                case KkmCustomError.UnsupportedPlatform:
                    // The text says the Atol 2.5 platform is no longer supported and lists the
                    // ways to keep working.
                    return "Платформа ККМ Атол версии 2.5 больше не поддерживается. Для работы на платформе 2.5 установите Lorletia кассу версии 1.14.3.0 и ниже с драйвером Атол версии не выше 10.10.2.0 или обновите платформу ККТ Атол";
                case KkmCustomError.DocumentHasBeenCancelled:
                    return "Фискальный документ отменен. Повторите операцию.";
                case KkmCustomError.DocumentNotDeliveredToOFD:
                    return "Данные фискального документа не получены из ФН";
                case KkmCustomError.ExpiredSessionMore24hours:
                    // Message: the shift has run for more than 24 hours and must be closed before
                    // work can continue.
                    return "Смена превысила 24 часа. Для продолжения закройте смену";
                case KkmCustomError.DriverCommonError:
                    return "Ошибка при работе с ККМ";
                case KkmCustomError.ConnectionIsLost:
                    // Message: the connection to the register has been lost.
                    return "Потеряна связь с ККМ";
            }

            // Any value without a case, including an undefined number, returns this fixed string
            // rather than the code itself.
            return "unknonw";
        }
    }
}
