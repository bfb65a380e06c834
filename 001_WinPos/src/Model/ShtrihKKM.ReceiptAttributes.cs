/*
 * Fills in a fiscal register driver's receipt-level settings before a receipt is registered, using
 * a Check and its positions, payments, client, company and correction data. Each method reads one
 * part of the Check, logs a line, and writes either driver properties (CheckType, TaxType, the
 * Summ and TaxValue registers) or fiscal tags through SetTagValue, SetOperationTagValue or
 * hand-built STLV compound tags. All methods share the one driver object, so a property set by one
 * call stays until another call overwrites it; this is why register groups are zeroed before being
 * filled. Calls that act on the driver are mostly followed by ProcessError.
 */
using DrvFRLib;
using Quartz;
using Quartz.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    internal partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps the intent to a receipt type code (sale 0, purchase 1, sale return 2, purchase
        /// return 3), with each correction intent sharing its base code; an intent not listed
        /// leaves the code at 0.
        /// </summary>
        private void SetCheckType(Check check)
        {
            var checkType = 0;
            switch (check.Intent)
            {
                case Intent.Sell:
                case Intent.SellCorrection:
                    {
                        checkType = 0;
                        break;
                    }
                case Intent.SellReturn:
                case Intent.SellReturnCorrection:
                    {
                        checkType = 2;
                        break;
                    }
                case Intent.Buy:
                case Intent.BuyCorrection:
                    {
                        checkType = 1;
                        break;
                    }
                case Intent.BuyReturn:
                case Intent.BuyReturnCorrection:
                    {
                        checkType = 3;
                        break;
                    }
            }

            // Only the two return codes are above 1, so this step runs only for returns: a sale
            // return paid with 500 cash and 200 card gives code 2 and passes 500 to
            // CashIncomeIfNeed before the type is set.
            if (checkType > 1)
            {
                // Several cash payments are added together, so 300 and 200 cash give 500.
                var cash = check.Payments.Where(x => x.Type == PaymentType.Cash).Sum(x => x.Sum);
                if (cash > 0)
                {
                    CashIncomeIfNeed(cash);
                }
            }

            LoggerHelper($"Тип чека: {checkType}, {check.Intent.ToDescription()}");
            driver.CheckType = checkType;
        }

        private void SetCorrectionInfo(Check check)
        {
            // Without a Correction object no correction tags are written at all.
            if (check.Correction == null)
            {
                return;
            }

            LoggerHelper("Основание для коррекции");

            LoggerHelper("\tТип коррекции, тег 1173: " + check.Correction.CorrectionType.ToDescription());
            // The correction type is written as its enum number, sent as a byte.
            SetTagValue(1173, (int)check.Correction.CorrectionType, false, typeof(byte));

            // Tag 1179 is written only for the Forced type, and only when a document number is
            // present; other correction types never send it.
            if (check.Correction.CorrectionType == CorrectionType.Forced && !string.IsNullOrWhiteSpace(check.Correction.CorrectionDocument))
            {
                LoggerHelper($"\tНомер документа основания коррекции, тег 1179: {check.Correction.CorrectionDocument}");
                SetTagValue(1179, check.Correction.CorrectionDocument);
            }

            LoggerHelper($"\tДата документа основания коррекции, тег 1178: {check.Correction.CorrectionDate}");
            // Tag 1178 is written for every correction, whatever its type.
            SetTagValue(1178, check.Correction.CorrectionDate);
        }

        private void SetCheckPrintMode(Check check)
        {
            try
            {
                // Electronic mode is tried only when printing is turned off and a client exists;
                // otherwise the print mode stays as it is.
                if (!check.Print && check.Client != null)
                {
                    try
                    {
                        // The result is not used; the call only tests whether a phone or email is
                        // filled, throwing KKMException when neither is.
                        check.Client.GetUserPhoneOrEmail();
                    }
                    catch (KKMException)
                    {
                        LoggerHelper("Чек будет напечатан. Телефон или электронный адрес покупателя не заполнен");
                        return;
                    }

                    LoggerHelper("Чек будет сформирован в электронном виде");
                    SetPrintDocumentModeElectronic();
                    ProcessError();
                }
            }
            catch (KKMException)
            {
                LoggerHelper("Ошибка записи в таблицы. Чек будет напечатан", true);
            }
        }

        /// <summary>
        /// Writes the same driver.CheckType property as SetCheckType but with another numbering:
        /// sale 1, sale return 2, purchase 3, purchase return 4, so a Buy intent gives 3 here and 1
        /// there.
        /// </summary>
        private void SetCheckTypeOperation(Check check)
        {
            // An intent not in the switch keeps the default 1, the sale code.
            var typeOperation = 1;
            switch (check.Intent)
            {
                case Intent.Sell:
                case Intent.SellCorrection:
                    {
                        typeOperation = 1;
                        break;
                    }
                case Intent.SellReturn:
                case Intent.SellReturnCorrection:
                    {
                        typeOperation = 2;
                        break;
                    }
                case Intent.Buy:
                case Intent.BuyCorrection:
                    {
                        typeOperation = 3;
                        break;
                    }
                case Intent.BuyReturn:
                case Intent.BuyReturnCorrection:
                    {
                        typeOperation = 4;
                        break;
                    }
            }

            LoggerHelper($"\tТип операции: {typeOperation}, {check.Intent.ToDescription()}");
            driver.CheckType = typeOperation;
        }

        private void SetBuyerAddress(Check check)
        {
            // With no client nothing is sent; with a client lacking both phone and email the gap
            // is only logged.
            if (check.Client == null)
            {
                return;
            }

            string userPhoneOrEmail = null;
            try
            {
                userPhoneOrEmail = check.Client.GetUserPhoneOrEmail();
            }
            catch (KKMException)
            {
                LoggerHelper("Телефон или электронный адрес покупателя не заполнен");
                return;
            }

            LoggerHelper("Телефон или электронный адрес покупателя, тег 1008: " + userPhoneOrEmail);

            // The administrator password is set before FNSendCustomerEmail; the value sent may be
            // a phone number as well as an email.
            driver.Password = SysadminPassword;
            driver.CustomerEmail = userPhoneOrEmail;
            driver.FNSendCustomerEmail();
            ProcessError();
        }

        private void SetPaymentAddress(Check check)
        {
            // Skipped when there is no company or its payment address is empty, so tag 1187 is
            // never sent blank.
            if (check.Company == null || string.IsNullOrEmpty(check.Company.PaymentAddress))
            {
                return;
            }

            LoggerHelper("Установка места расчетов, тег 1187");
            LoggerHelper("\tМесто расчетов: " + check.Company.PaymentAddress);
            SetTagValue(1187, check.Company.PaymentAddress);
        }

        private void SetTaxVariant(Check check)
        {
            // The tax system becomes a single bit flag, two to the power of the SNO number: SNO 0
            // gives 1 and SNO 3 gives 8. Company and SNO must be set, since neither is checked
            // here.
            var taxVariant = (int)Math.Pow(2, (int)check.Company.SNO.Value);
            LoggerHelper("Установка cистемы налогообложения");
            LoggerHelper($"\tСНО: {taxVariant}");
            driver.TaxType = taxVariant;
        }

        private void SetTaxSumms(Dictionary<int, decimal> taxSumms)
        {
            // All ten registers are cleared first so that no value from an earlier receipt
            // survives, even when calculated tax is off and the method returns early.
            driver.TaxValue1 = 0m;
            driver.TaxValue2 = 0m;
            driver.TaxValue3 = 0m;
            driver.TaxValue4 = 0m;
            driver.TaxValue5 = 0m;
            driver.TaxValue6 = 0m;
            driver.TaxValue7 = 0m;
            driver.TaxValue8 = 0m;
            driver.TaxValue9 = 0m;
            driver.TaxValue10 = 0m;

            // With useCalculatedTax off the registers stay at zero.
            if (!useCalculatedTax)
            {
                return;
            }

            Logger.Info("Регистрации сумм налогов");
            // Keys 1 to 12 must all be present or the dictionary indexer throws. Key 11 shares
            // register 1 with key 1 and wins when non-zero: {1: 18, 11: 0} gives 18, while {1: 0,
            // 11: 36.07} gives 36.07.
            driver.TaxValue1 = taxSumms[11] != 0 ? taxSumms[11] : taxSumms[1];
            driver.TaxValue2 = taxSumms[2];
            driver.TaxValue3 = taxSumms[3];
            driver.TaxValue4 = taxSumms[4];
            // Key 12 shares register 5 with key 5 the same way, taking over whenever its sum is
            // non-zero.
            driver.TaxValue5 = taxSumms[12] != 0 ? taxSumms[12] : taxSumms[5];
            driver.TaxValue6 = taxSumms[6];
            driver.TaxValue7 = taxSumms[7];
            driver.TaxValue8 = taxSumms[8];
            driver.TaxValue9 = taxSumms[9];
            driver.TaxValue10 = taxSumms[10];

            // Only positive sums are logged. Each key is cast to ShtrihKKMTax just to get its
            // description.
            foreach (var taxSumm in taxSumms)
            {
                if (taxSumm.Value > 0)
                {
                    Logger.Info($"\tСумма {((ShtrihKKMTax)taxSumm.Key).ToDescription()}: {taxSumm.Value}");
                }
            }
        }

        private void SetAdditionalCheckProps(Check check)
        {
            if (string.IsNullOrWhiteSpace(check.AdditionalCheckProps))
            {
                return;
            }

            // A blank value is skipped above; a value over the length limit throws before any tag
            // is written.
            if (check.AdditionalCheckProps.Length > KkmConstants.LengthString16)
            {
                throw new Exception("Некорректное значения длины для тега (1192), превышает максимальную длину (16)");
            }

            LoggerHelper("Дополнительный реквизит чека (БСО), тег 1192: " + check.AdditionalCheckProps);
            SetTagValue(1192, check.AdditionalCheckProps);
        }

        private void SetAdditionalUserProps(Check check)
        {
            if (check.AdditionalUserProps == null)
            {
                return;
            }

            // Both name and value are checked before the compound tag is opened, so a bad field
            // throws without leaving a half-built tag 1084 on the driver.
            if (string.IsNullOrWhiteSpace(check.AdditionalUserProps.Name) || check.AdditionalUserProps.Name.Length > KkmConstants.LengthString64)
            {
                throw new Exception("Неверная длина данных тега 1085");
            }

            if (string.IsNullOrWhiteSpace(check.AdditionalUserProps.Value) || check.AdditionalUserProps.Value.Length > KkmConstants.LengthString256)
            {
                throw new Exception("Неверная длина данных тега 1086");
            }

            LoggerHelper("Запись дополнительного реквизита пользователя");

            // Tag 1084 is opened as an STLV container; tags 1085 and 1086 are added into it as
            // type 7 values and then the whole container is sent.
            driver.TagNumber = 1084;
            driver.FNBeginSTLVTag();
            ProcessError();

            LoggerHelper("\tНаименование дополнительного реквизита пользователя: " + check.AdditionalUserProps.Name);
            driver.TagNumber = 1085;
            driver.TagType = 7;
            driver.TagValueStr = check.AdditionalUserProps.Name;
            driver.FNAddTag();
            ProcessError();

            LoggerHelper("\tЗначение дополнительного реквизита пользователя: " + check.AdditionalUserProps.Value);
            driver.TagNumber = 1086;
            driver.TagType = 7;
            driver.TagValueStr = check.AdditionalUserProps.Value;
            driver.FNAddTag();
            ProcessError();

            // TagNumber still holds 1086 from the last nested tag, so it is set back to 1084
            // before the container is sent.
            driver.TagNumber = 1084;
            driver.FNSendSTLVTag();
            ProcessError();

            LoggerHelper("Дополнительный реквизит пользователя установлен");
        }

        private void SetAdditionalUserData(Position position)
        {
            // Works on a single position rather than the whole receipt, and a blank value is
            // skipped.
            if (string.IsNullOrWhiteSpace(position.UserData))
            {
                return;
            }

            if (position.UserData.Length > KkmConstants.LengthString64)
            {
                throw new Exception("Неверная длина данных тега 1191 (Дополнительный реквизит предмета расчета)");
            }

            LoggerHelper("\tДополнительный реквизит предмета расчета, тег 1191: " + position.UserData);
            // SetOperationTagValue is used here, unlike the receipt-level tags, since the value
            // belongs to a position.
            SetOperationTagValue(1191, position.UserData);
        }

        private void SetSignOfCalculationOnInternet(Check check)
        {
            // Tag 1125 is written only when the flag is true, so it is always sent as 1 and never
            // as 0.
            if (!check.Internet)
            {
                return;
            }

            LoggerHelper($"Признак расчета в \"Интернет\" (тег 1125): {check.Internet}");
            SetTagValue(1125, Convert.ToByte(check.Internet));
        }

        private void SetPaymentsCheck(Check check)
        {
            LoggerHelper("Регистрация оплат");
            // With no payments the registers are not cleared and keep what an earlier call left in
            // them.
            if (check.Payments.Count() != 0)
            {
                driver.Summ1 = 0m;
                driver.Summ2 = 0m;
                driver.Summ3 = 0m;
                driver.Summ4 = 0m;
                driver.Summ5 = 0m;
                driver.Summ6 = 0m;
                driver.Summ7 = 0m;
                driver.Summ8 = 0m;
                driver.Summ9 = 0m;
                driver.Summ10 = 0m;
                driver.Summ11 = 0m;
                driver.Summ12 = 0m;
                driver.Summ13 = 0m;
                driver.Summ14 = 0m;
                driver.Summ15 = 0m;
                driver.Summ16 = 0m;
                // Payments of one type are summed into one register: Cash to Summ1, Card to Summ2,
                // Prepayment to Summ14, Credit to Summ15 and CounterProvisioning to Summ16. Summ3
                // to Summ13 stay at zero, and a type not listed here is not registered.
                if (check.Payments.Count(x => x.Type == PaymentType.Cash) != 0)
                {
                    var value = check.Payments.Where(x => x.Type == PaymentType.Cash).Sum(x => x.Sum);
                    driver.Summ1 = value;
                    LoggerHelper($"\tОплата: {value}р. {PaymentType.Cash.ToDescription()}");
                }
                if (check.Payments.Count(x => x.Type == PaymentType.Card) != 0)
                {
                    var value = check.Payments.Where(x => x.Type == PaymentType.Card).Sum(x => x.Sum);
                    driver.Summ2 = value;
                    LoggerHelper($"\tОплата: {value}р. {PaymentType.Card.ToDescription()}");
                }

                // Prepayment, Credit and CounterProvisioning skip Summ3 to Summ13 and use 14, 15
                // and 16; SetPaymentsReceiptCorrectionCheck_FFD105 lays the same types out
                // differently.
                if (check.Payments.Count(x => x.Type == PaymentType.Prepayment) != 0)
                {
                    var value = check.Payments.Where(x => x.Type == PaymentType.Prepayment).Sum(x => x.Sum);
                    driver.Summ14 = value;
                    LoggerHelper($"\tОплата: {value}р. {PaymentType.Prepayment.ToDescription()}");
                }
                if (check.Payments.Count(x => x.Type == PaymentType.Credit) != 0)
                {
                    var value = check.Payments.Where(x => x.Type == PaymentType.Credit).Sum(x => x.Sum);
                    driver.Summ15 = value;
                    LoggerHelper($"\tОплата: {value}р. {PaymentType.Credit.ToDescription()}");
                }

                if (check.Payments.Count(x => x.Type == PaymentType.CounterProvisioning) != 0)
                {
                    var value = check.Payments.Where(x => x.Type == PaymentType.CounterProvisioning).Sum(x => x.Sum);
                    driver.Summ16 = value;
                    LoggerHelper($"\tОплата: {value}р. {PaymentType.CounterProvisioning.ToDescription()}");
                }
            }
        }

        private void SetCashlessPaymentsCheck(Check check)
        {
            // Both a null list and an empty list mean no tag 1235 is sent.
            if (check.CashlessPayments == null || check.CashlessPayments.Count == 0)
            {
                return;
            }

            LoggerHelper("Сведения обо всех оплатах по чеку безналичными");

            // Each cashless payment gets its own tag 1235 container, opened, filled and sent
            // before the next one starts.
            foreach (var cashlessPayment in check.CashlessPayments)
            {
                LoggerHelper("Сведения об оплате безналичными");
                driver.TagNumber = 1235;
                driver.FNBeginSTLVTag();
                ProcessError();

                LoggerHelper($"\tСумма оплаты безналичными: {cashlessPayment.Sum}р.");
                driver.TagNumber = 1082;
                driver.TagType = 3;
                driver.TagValueLength = 6;
                // The sum is sent in whole kopecks as a 6-byte VLN, so 12.34 becomes "1234"; a
                // part of a kopeck is rounded off.
                driver.TagValueVLN = ((long)Math.Round(cashlessPayment.Sum * 100)).ToString();
                driver.FNAddTag();
                ProcessError();

                LoggerHelper($"\tПризнак способа оплаты безналичными: {cashlessPayment.Method}");
                // Nested tags pass true as the third argument of SetTagValue, while the
                // receipt-level tags pass false or use the default.
                SetTagValue(1236, cashlessPayment.Method, true, typeof(byte));

                LoggerHelper("\tИдентификаторы безналичной оплаты: " + cashlessPayment.Id);
                SetTagValue(1237, cashlessPayment.Id, true);

                if (!string.IsNullOrEmpty(cashlessPayment.AdditionalInfo))
                {
                    LoggerHelper("\tДополнительные сведения о безналичной оплате: " + cashlessPayment.AdditionalInfo);
                    // Tag 1238 is optional and is added only when the additional info is
                    // non-empty.
                    SetTagValue(1238, cashlessPayment.AdditionalInfo, true);
                }

                // TagNumber still holds the last nested tag written, so it is set back to 1235
                // before the compound tag is sent.
                driver.TagNumber = 1235;
                driver.FNSendSTLVTag();
                ProcessError();
            }
        }

        private int GetTaxPosition(Position position)
        {
            // Turns the position's VAT string into a driver tax register number from 1 to 10, such
            // as "10" to 2 and "110" to 6. A null Number matches no case and falls through to the
            // exception.
            switch (position.Vat.Number)
            {
                case "no":
                    {
                        return 4;
                    }
                case "0":
                    {
                        return 3;
                    }
                case "5":
                    {
                        return 7;
                    }
                case "7":
                    {
                        return 8;
                    }
                case "10":
                    {
                        return 2;
                    }
                case "20":
                    {
                        return 1;
                    }
                // "22" goes to register 1 like "20", and "122" below goes to register 5 like
                // "120"; which rate is meant depends on field 69 as set by
                // UseTaxVat20InsteadOfTaxVat22.
                case "22":
                    {
                        return 1;
                    }
                case "105":
                    {
                        return 9;
                    }
                case "107":
                    {
                        return 10;
                    }
                case "110":
                    {
                        return 6;
                    }
                case "120":
                    {
                        return 5;
                    }
                case "122":
                    {
                        return 5;
                    }
            }

            // Any VAT string not listed, such as "18", stops the position with this exception.
            throw new Exception("НДС для предмета расчета не определен");
        }

        private void UseTaxVat20InsteadOfTaxVat22(Check check)
        {
            // The firmware version and date are read first, since they decide whether field 69 of
            // the regional settings table is touched at all.
            LoggerHelper("Получение информации о версии ПО ККТ");
            driver.Password = SysadminPassword;
            driver.GetECRStatus();
            ProcessError();
            LoggerHelper($"\tВерсия ПО: {driver.ECRSoftVersion}");
            LoggerHelper($"\tСборка ПО: {driver.ECRBuild}");
            LoggerHelper($"\tДата ПО: {driver.ECRSoftDate}");

            // Maps a firmware version string to a cutoff date; a build of that version needs a
            // date after its cutoff.
            var versionSupport = new Dictionary<string, DateTime>
            {
                { "C.4", new DateTime(2025, 11, 10) },
                { "D.4", new DateTime(2025, 10, 31) },
            };

            // The lookup matches the version string exactly, case included; a version not in the
            // table is logged and the method returns without touching field 69.
            if (versionSupport.TryGetValue(driver.ECRSoftVersion, out var dateSupport))
            {
                // A build dated on or before its version's cutoff ends the method here, so field
                // 69 is left unchanged.
                if (driver.ECRSoftDate <= dateSupport)
                {
                    LoggerHelper("Версия прошивки ККТ не поддерживает отключение маппинга НДС 20 вместо НДС 22 принудительно", true);
                    return;
                }
            }
            else
            {
                LoggerHelper("Версия прошивки ККТ не поддерживает НДС 22% (22/122)", true);
                return;
            }

            // GetFieldStruct probes whether field 69 exists; ErrorCode is read directly instead of
            // through ProcessError, so a missing field is only logged.
            driver.Password = SysadminPassword;
            driver.TableNumber = TableRegionalSettings;
            driver.FieldNumber = 69;
            driver.GetFieldStruct();
            if (driver.ErrorCode != 0)
            {
                LoggerHelper("Версия прошивки ККТ не поддерживает использование НДС 20 вместо НДС 22 после 1 января 2026г", true);
            }
            else
            {
                // Field 69 is reset to 0 first so a value of 1 from an earlier receipt does not
                // carry over.
                if (ReadTableDataInt(TableRegionalSettings, 69) != 0)
                {
                    WriteTableDataInt(TableRegionalSettings, 69, 0);
                }

                // Field 69 is set to 1 only when some position has VAT "20" or "120"; the ?. lets
                // positions with no Vat through without throwing.
                if (check.Positions.Count(x => x.Vat?.Number == "20") != 0 || check.Positions.Count(x => x.Vat?.Number == "120") != 0)
                {
                    LoggerHelper("ИСПОЛЬЗОВАТЬ НДС 20% (20/120) ВМЕСТО 22% (22/122)");
                    WriteTableDataInt(TableRegionalSettings, 69, 1);
                }                
            }
        }

        private void SetClient_FFD105(Check check)
        {
            // Tags 1227 and 1228 are each written only when their value is non-empty, so a client
            // may send either one, both or neither.
            if (check.Client == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(check.Client.Name))
            {
                LoggerHelper("Покупатель (клиент): " + check.Client.Name);
                SetTagValue(1227, check.Client.Name);
            }

            if (!string.IsNullOrEmpty(check.Client.Inn))
            {
                LoggerHelper("ИНН организации или покупателя (клиента): " + check.Client.Inn);
                SetTagValue(1228, check.Client.Inn);
            }
        }

        /// <summary>
        /// Check.Correction must be non-null here, since it is read without a check.
        /// </summary>
        private void SetReceiptCorrectionTax_FFD105(Check check)
        {
            LoggerHelper("Добавление налога на чек коррекции");

            // Every register this method may fill is cleared first, so a tax with a null or zero
            // sum ends up as 0 rather than a stale value.
            driver.Summ7 = 0m;
            driver.Summ8 = 0m;
            driver.Summ9 = 0m;
            driver.Summ10 = 0m;
            driver.Summ11 = 0m;
            driver.Summ12 = 0m;
            driver.Summ17 = 0m;
            driver.Summ18 = 0m;
            driver.Summ19 = 0m;
            driver.Summ20 = 0m;

            // Each tax sum is written only when it is present and non-zero; the double cast is
            // used only for the log text.
            if (check.Correction.SumTAX20 != null)
            {
                if (check.Correction.SumTAX20.Value != 0)
                {
                    LoggerHelper($"\tНДС 20%. Сумма: {(double)check.Correction.SumTAX20.Value}");
                    driver.Summ7 = check.Correction.SumTAX20.Value;
                }
            }

            if (check.Correction.SumTAX10 != null)
            {
                if (check.Correction.SumTAX10.Value != 0)
                {
                    LoggerHelper($"\tНДС 10%. Сумма: {(double)check.Correction.SumTAX10.Value}");
                    driver.Summ8 = check.Correction.SumTAX10.Value;
                }
            }

            if (check.Correction.SumTAX0 != null)
            {
                if (check.Correction.SumTAX0.Value != 0)
                {
                    LoggerHelper($"\tНДС 0%. Сумма: {(double)check.Correction.SumTAX0.Value}");
                    driver.Summ9 = check.Correction.SumTAX0.Value;
                }
            }

            if (check.Correction.SumTAXNone != null)
            {
                if (check.Correction.SumTAXNone.Value != 0)
                {
                    LoggerHelper($"\tНДС не облагается. Сумма: {(double)check.Correction.SumTAXNone.Value}");
                    driver.Summ10 = check.Correction.SumTAXNone.Value;
                }
            }

            if (check.Correction.SumTAX120 != null)
            {
                if (check.Correction.SumTAX120.Value != 0)
                {
                    LoggerHelper($"\tНДС расчитанный 20/120. Сумма: {(double)check.Correction.SumTAX120.Value}");
                    driver.Summ11 = check.Correction.SumTAX120.Value;
                }
            }
            
            if (check.Correction.SumTAX110 != null)
            {
                if (check.Correction.SumTAX110.Value != 0)
                {
                    LoggerHelper($"\tНДС расчитанный 10/110. Сумма: {(double)check.Correction.SumTAX110.Value}");
                    driver.Summ12 = check.Correction.SumTAX110.Value;
                }
            }

            if (check.Correction.SumTAX5 != null)
            {
                if (check.Correction.SumTAX5.Value != 0)
                {
                    LoggerHelper($"\tНДС 5%. Сумма: {(double)check.Correction.SumTAX5.Value}");
                    driver.Summ17 = check.Correction.SumTAX5.Value;
                }
            }

            if (check.Correction.SumTAX7 != null)
            {
                if (check.Correction.SumTAX7.Value != 0)
                {
                    LoggerHelper($"\tНДС 7%. Сумма: {(double)check.Correction.SumTAX7.Value}");
                    driver.Summ18 = check.Correction.SumTAX7.Value;
                }
            }

            if (check.Correction.SumTAX105 != null)
            {
                if (check.Correction.SumTAX105.Value != 0)
                {
                    LoggerHelper($"\tНДС расчитанный 5/105. Сумма: {(double)check.Correction.SumTAX105.Value}");
                    driver.Summ19 = check.Correction.SumTAX105.Value;
                }
            }

            if (check.Correction.SumTAX107 != null)
            {
                if (check.Correction.SumTAX107.Value != 0)
                {
                    LoggerHelper($"\tНДС расчитанный 7/107. Сумма: {(double)check.Correction.SumTAX107.Value}");
                    driver.Summ20 = check.Correction.SumTAX107.Value;
                }
            }

            // The 22% sum shares Summ7 with the 20% sum and is written later, so when both are
            // non-zero it wins: SumTAX20 10 and SumTAX22 5 leave Summ7 at 5.
            if (check.Correction.SumTAX22 != null)
            {
                if (check.Correction.SumTAX22.Value != 0)
                {
                    LoggerHelper($"\tНДС 22%. Сумма: {(double)check.Correction.SumTAX22.Value}");
                    driver.Summ7 = check.Correction.SumTAX22.Value;
                }
            }

            // In the same way the 22/122 sum overwrites Summ11 when both it and the 20/120 sum are
            // non-zero.
            if (check.Correction.SumTAX122 != null)
            {
                if (check.Correction.SumTAX122.Value != 0)
                {
                    LoggerHelper($"\tНДС расчитанный 22/122. Сумма: {(double)check.Correction.SumTAX122.Value}");
                    driver.Summ11 = check.Correction.SumTAX122.Value;
                }
            }
        }

        /// <summary>
        /// Uses another register layout than SetPaymentsCheck: Summ1 holds the total of all
        /// payments and Summ2 to Summ6 hold cash, card, prepayment, credit and counter
        /// provisioning.
        /// </summary>
        private void SetPaymentsReceiptCorrectionCheck_FFD105(Check check)
        {
            LoggerHelper("Суммы коррекции");
            LoggerHelper($"\tСумма по чеку: {check.Payments.Sum(x => x.Sum)}р.");
            // The total counts every payment, including any type not among the five below.
            driver.Summ1 = check.Payments.Sum(x => x.Sum);

            LoggerHelper($"\tСумма по чеку наличными: {check.Payments.Where(x => x.Type == PaymentType.Cash).Sum(x => x.Sum)}р.");
            // Every register is set even when its type is absent, so cash 300 and card 200 give
            // Summ1 500, Summ2 300, Summ3 200 and 0 in Summ4 to Summ6.
            driver.Summ2 = check.Payments.Where(x => x.Type == PaymentType.Cash).Sum(x => x.Sum);

            LoggerHelper($"\tСумма по чеку электронными: {check.Payments.Where(x => x.Type == PaymentType.Card).Sum(x => x.Sum)}р.");
            driver.Summ3 = check.Payments.Where(x => x.Type == PaymentType.Card).Sum(x => x.Sum);

            LoggerHelper($"\tСумма по чеку предоплатой: {check.Payments.Where(x => x.Type == PaymentType.Prepayment).Sum(x => x.Sum)}р.");
            driver.Summ4 = check.Payments.Where(x => x.Type == PaymentType.Prepayment).Sum(x => x.Sum);

            LoggerHelper($"\tСумма по чеку постоплатой: {check.Payments.Where(x => x.Type == PaymentType.Credit).Sum(x => x.Sum)}р.");
            driver.Summ5 = check.Payments.Where(x => x.Type == PaymentType.Credit).Sum(x => x.Sum);

            LoggerHelper($"\tСумма по чеку встречным представлением: {check.Payments.Where(x => x.Type == PaymentType.CounterProvisioning).Sum(x => x.Sum)}р.");
            driver.Summ6 = check.Payments.Where(x => x.Type == PaymentType.CounterProvisioning).Sum(x => x.Sum);
        }

    }
}
