using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinPos.Helpers;
using WinPos.Model.Enum;
using static Atol.Drivers10.Fptr.Constants;

namespace WinPos.Model
{
    public partial class AtolKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        #region ПЕЧАТЬ ЧЕКА

        /// <summary>
        /// Печать чека: проверка смены, ИНН и версии ФФД, затем чек или чек коррекции
        /// </summary>
        /// <returns>0 или код ошибки</returns>
        private int ProcessCheck(Check check, bool checkINN, bool processMarking)
        {
            // Holds 0 on success or the code of a caught KKMException. Only KKMException is caught
            // below; any other exception (the FFD 1.0 NotImplementedException, the plain Exception
            // thrown for an over-long tag or an unknown VAT code) leaves the method and skips the
            // shift-state refresh and the event.
            int safeResult = 0;

            try
            {
                LoggerHelper("Формирование чека: старт");

                // These two checks run before INN validation and before the FFD version is read,
                // so a KKMException from either one ends the method with its code and nothing of
                // the receipt is set.
                CheckCurrentStateAndCancelCheck();
                CheckCashChange();

                if (checkINN)
                {
                    // Runs only when the caller asks for it; the check is compared against the
                    // device's INN member.
                    CheckValidatorHelper.ValidateInn(check, INN);
                }

                // The returned string picks the path: "1.2" leads to PrintCheck with ffd12 true,
                // "1.0" is refused, and any other value, such as "1.05", takes the 1.05 branches.
                var ffdversion = GetFFDVersion();

                // This test comes before the 1.0 test, so a "v2" check on a 1.0 device returns the
                // InvalidCheckVersion code instead of throwing NotImplementedException. Because
                // the error is a KKMException, the catch below turns it into the return value.
                if (ffdversion != "1.2" && check.Version == "v2")
                {
                    throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.InvalidCheckVersion);
                }

                if (ffdversion == "1.0")
                {
                    // NotImplementedException is not a KKMException, so it passes through the
                    // catch below and out of ProcessCheck.
                    throw new NotImplementedException("Методы ФФД 1.0 устарели");
                }

                // Intent values are the driver's receipt types, correction types included. Under
                // FFD 1.05 a correction receipt carries no positions.
                if (ffdversion != "1.2" && check.Correction != null && IsCorrection(check.Intent))
                {
                    // Chosen only when all three hold: the device is not on 1.2, correction data
                    // is present and the intent is one of the four correction types.
                    safeResult = PrintCorrectionCheckFFD_1_0_5(check);
                }
                else
                {
                    // Every other case lands here. This includes corrections on FFD 1.2, which
                    // register positions and carry tags 1173/1174, and a correction intent with no
                    // Correction data, which is printed as an ordinary receipt.
                    safeResult = PrintCheck(check, ffdversion == "1.2", processMarking);
                }
            }
            catch (KKMException ex)
            {
                // The second argument marks the log entry as an error. The code stored here
                // becomes the caller's result instead of the exception.
                LoggerHelper($"Формирование чека: ошибка {ex.ErrorCode} ({ex.ErrorDecription})", true);
                safeResult = ex.ErrorCode;
            }

            // The session state is refreshed even after a failure; a failed query keeps the
            // previous status and leaves Error as ProcessError set it.
            driver.setParam(LIBFPTR_PARAM_DATA_TYPE, LIBFPTR_DT_SHIFT_STATE);
            // queryData returns 0 on success, and only then is the shift state read back.
            if (driver.queryData() == 0)
            {
                SessionStatus = ReadShiftState();
            }

            // The event fires on success and on a caught error alike, so listeners see the
            // refreshed or the kept status either way.
            InvokeSessionStatusEvent();

            return safeResult;
        }

        /// <summary>
        /// True only for the four correction intents. ProcessCheck uses it to pick the positionless
        /// 1.05 correction path.
        /// </summary>
        private static bool IsCorrection(Intent intent)
        {
            return intent == Intent.SellCorrection || intent == Intent.SellReturnCorrection || intent == Intent.BuyCorrection || intent == Intent.BuyReturnCorrection;
        }

        /// <summary>
        /// Открытие чека, регистрация позиций и оплат, закрытие чека
        /// </summary>
        /// <param name="ffd12">ККТ работает по ФФД 1.2</param>
        private int PrintCheck(Check check, bool ffd12, bool processMarking)
        {
            // The log shows "1.05" for every device version other than 1.2, because only those two
            // paths reach this method.
            LoggerHelper($"Открытие чека ФФД {(ffd12 ? "1.2" : "1.05")}");

            if (ffd12 && processMarking)
            {
                // Marking validation runs first, before the cashier or any receipt parameter is
                // set, and it sends its own parameters for each code. It is skipped entirely on
                // 1.05 or when the caller turns marking processing off.
                CheckMarkingCodes(check);
            }

            // The cashier is set, then a possible cash-in runs. Both happen before the compound
            // tags and plain receipt parameters below are prepared, so neither step is followed by
            // parameters that were set earlier.
            SetCashier(check);
            CashIncomeIfNeed(check);

            // Compound tags are formed first: forming one resets the parameters set so far.
            var correctionBase = check.Correction != null ? FormCorrectionBase(check, ffd12) : null;
            var userProps = FormAdditionalUserProps(check);
            var salesNotice = ffd12 ? FormSalesNotice(check) : null;
            var operatingProps = FormOperatingCheckProps(check);
            var sectoralProps = ffd12 ? FormSectoralProps(check.SectoralCheckProps) : null;

            // SetCheckPrintMode also sends the buyer's contact (tag 1008) and may switch the
            // receipt to electronic-only, so it has to come after every FormTlv call above.
            SetReceiptType(check);
            SetCheckPrintMode(check);
            SetTaxVariant(check);
            SetPaymentAddress(check);
            SetAdditionalCheckProps(check);
            SetSignOfCalculationOnInternet(check);

            // correctionBase is non-null here, because it was formed under the same condition.
            if (check.Correction != null)
            {
                LoggerHelper("\tТип коррекции, тег 1173: " + check.Correction.CorrectionType.ToDescription());
                // The enum value is sent as the tag value through an unsigned cast. Tag 1174 then
                // takes the TLV bytes prepared earlier.
                driver.setParam(1173, (uint)check.Correction.CorrectionType);
                driver.setParam(1174, correctionBase);
            }

            if (userProps != null)
            {
                driver.setParam(1084, userProps);
            }

            if (salesNotice != null)
            {
                driver.setParam(1256, salesNotice);
            }

            if (operatingProps != null)
            {
                driver.setParam(1270, operatingProps);
            }

            if (sectoralProps != null)
            {
                driver.setParam(1261, sectoralProps);
            }

            // Only on 1.05: the client's name and INN go as plain tags 1227/1228, and agent and
            // supplier data go at check level. On 1.2 the client data travels inside tag 1256
            // instead.
            if (!ffd12)
            {
                SetClient_FFD105(check);

                if (check.AgentInfo != null)
                {
                    LoggerHelper($"Признак агента: {check.AgentInfo.Type.ToDescription()}");
                    // Tag 1057 carries the agent type as a number. SetAgentTags then sends the
                    // agent's details as separate tags instead of a compound one.
                    driver.setParam(1057, (uint)check.AgentInfo.Type);
                    SetAgentTags(check.AgentInfo);
                }

                if (check.SupplierInfo != null && check.SupplierInfo.Phones != null)
                {
                    LoggerHelper("Телефоны поставщика");
                    // Each supplier phone becomes its own tag 1171. A single comma-separated entry
                    // is split first.
                    SetPhones(1171, check.SupplierInfo.Phones);
                }
            }

            // Everything set since the last command is applied when the receipt opens.
            // ProcessError follows each driver command in this file.
            driver.openReceipt();
            ProcessError();
            LoggerHelper("Чек открыт");

            LoggerHelper("Регистрация позиций");
            foreach (var position in check.Positions)
            {
                // IndexOf gives a zero-based index. A position that equals an earlier one in the
                // list is logged with the earlier index.
                LoggerHelper($"Позиция: {check.Positions.IndexOf(position)}");
                // RegisterPosition sets all of the position's parameters and ends with
                // driver.registration. The discount text is printed only after that.
                RegisterPosition(position, ffd12);

                // The discount is only printed as text; it changes neither price nor sum.
                if (position.Discount != 0)
                {
                    // DiscountLine pads the text to the tape width returned by GetLineLength.
                    driver.setParam(LIBFPTR_PARAM_TEXT, DiscountLine(position.Discount));
                    driver.printText();
                    ProcessError();
                    LoggerHelper($"\tРазмер скидки: {position.Discount}");
                }

                LoggerHelper("Позиция зарегистрирована");
            }

            // Payments are registered after all positions and before the receipt closes.
            SetPaymentsCheck(check);

            LoggerHelper("Закрытие чека");
            driver.closeReceipt();
            ProcessError();
            // The closing is confirmed with CheckDocumentClosed before success is logged.
            CheckDocumentClosed(true);
            LoggerHelper("Чек закрыт");
            // Always returns 0. Failures leave this method as exceptions, and ProcessCheck turns
            // KKMExceptions into codes.
            return 0;
        }

        /// <summary>
        /// Чек коррекции ФФД 1.05: без позиций, с суммами оплат и налогов
        /// </summary>
        private int PrintCorrectionCheckFFD_1_0_5(Check check)
        {
            LoggerHelper("Открытие чека коррекции ФФД 1.05");

            // Unlike PrintCheck, this path does no marking check, no cash-in and no print-mode
            // handling, so check.Print has no effect on a 1.05 correction receipt.
            SetCashier(check);

            // The base is built with ffd12 false, so a non-empty description goes in as tag 1177.
            // It is built before the plain parameters, as in PrintCheck.
            var correctionBase = FormCorrectionBase(check, false);
            var userProps = FormAdditionalUserProps(check);

            SetReceiptType(check);
            // The buyer contact is sent as tag 1008 when present. The returned flag is not used
            // here.
            SetBuyerAddress(check);
            SetTaxVariant(check);
            SetPaymentAddress(check);
            SetSignOfCalculationOnInternet(check);

            LoggerHelper("\tТип коррекции, тег 1173: " + check.Correction.CorrectionType.ToDescription());
            driver.setParam(1173, (uint)check.Correction.CorrectionType);
            // check.Correction is non-null here, because ProcessCheck only calls this method when
            // it is set.
            driver.setParam(1174, correctionBase);

            if (userProps != null)
            {
                driver.setParam(1084, userProps);
            }

            driver.openReceipt();
            ProcessError();
            LoggerHelper("Чек коррекции открыт");

            // The total is the sum of all payments of every type. For example, 500 in cash and 300
            // by card give 800, and a payment type missing from SetPaymentsCheck's map still
            // counts here.
            var total = check.Payments.Sum(x => x.Sum);
            LoggerHelper($"\tСумма по чеку: {total}р.");
            driver.setParam(LIBFPTR_PARAM_SUM, (double)total);
            // With no positions to add up, receiptTotal gives the receipt its sum directly.
            driver.receiptTotal();
            ProcessError();

            // Each rate is registered only when its sum is non-null and non-zero. The rates are
            // sent in this fixed order.
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT20, check.Correction.SumTAX20, "НДС 20%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT10, check.Correction.SumTAX10, "НДС 10%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT0, check.Correction.SumTAX0, "НДС 0%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_NO, check.Correction.SumTAXNone, "НДС не облагается");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT120, check.Correction.SumTAX120, "НДС расчитанный 20/120");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT110, check.Correction.SumTAX110, "НДС расчитанный 10/110");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT5, check.Correction.SumTAX5, "НДС 5%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT7, check.Correction.SumTAX7, "НДС 7%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT105, check.Correction.SumTAX105, "НДС расчитанный 5/105");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT107, check.Correction.SumTAX107, "НДС расчитанный 7/107");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT22, check.Correction.SumTAX22, "НДС 22%");
            SetReceiptCorrectionTax(LIBFPTR_TAX_VAT122, check.Correction.SumTAX122, "НДС расчитанный 22/122");

            // Payments come after the total and the taxes and before the receipt is closed.
            SetPaymentsCheck(check);

            LoggerHelper("Закрытие чека коррекции ФФД 1.05");
            driver.closeReceipt();
            ProcessError();
            CheckDocumentClosed(true);
            LoggerHelper("Чек закрыт");
            return 0;
        }

        /// <summary>
        /// Регистрация позиции чека
        /// </summary>
        private void RegisterPosition(Position position, bool ffd12)
        {
            // Compound tags first, then the plain parameters of the position.
            var agentInfo = position.AgentInfo != null ? FormAgentInfo(position.AgentInfo) : null;
            var supplierInfo = position.SupplierInfo != null ? FormSupplierInfo(position.SupplierInfo) : null;
            // Each sectoral item gets its own one-element list, so three items give three separate
            // TLVs for tag 1260. On 1.05, or when there are no items, the list is empty and
            // nothing is sent.
            var sectoralProps = ffd12 && position.SectoralItemProps != null ? position.SectoralItemProps.Select(x => FormSectoralProps(new List<SectoralCheckProps> { x })).ToList() : new List<byte[]>();

            string name = position.Name;
            // The 1.05 length limit is applied on both FFD versions. A name longer than the limit
            // keeps only its first characters.
            if (name.Length > KkmConstants.ProductNameLengthFfd105)
            {
                LoggerHelper($"Ограничиваем длину наименования позиции по требованиям ФФД до {KkmConstants.ProductNameLengthFfd105} символов");
                name = name.Substring(0, KkmConstants.ProductNameLengthFfd105);
            }

            LoggerHelper($"\tНаименование: {name}");
            driver.setParam(LIBFPTR_PARAM_COMMODITY_NAME, name);
            LoggerHelper($"\tЦена: {position.Price}");
            // Price, quantity and sum are decimal in the model and are sent as double.
            driver.setParam(LIBFPTR_PARAM_PRICE, (double)position.Price);
            LoggerHelper($"\tКоличество: {position.Quantity}");
            driver.setParam(LIBFPTR_PARAM_QUANTITY, (double)position.Quantity);
            LoggerHelper($"\tСумма: {position.Total}");
            // The sum is sent as given. It is not recomputed from price times quantity, so any
            // discount has to be reflected in Total already.
            driver.setParam(LIBFPTR_PARAM_POSITION_SUM, (double)position.Total);

            if (position.Vat != null)
            {
                LoggerHelper($"\tСтавка НДС: {position.Vat.Number}");
                // GetTaxType throws a plain Exception for an unknown code, which ProcessCheck does
                // not catch.
                driver.setParam(LIBFPTR_PARAM_TAX_TYPE, (uint)GetTaxType(position));

                // Without a sum the device calculates the tax itself.
                if (position.Vat.Sum != 0)
                {
                    LoggerHelper($"\tСумма НДС: {position.Vat.Sum}");
                    driver.setParam(LIBFPTR_PARAM_TAX_SUM, (double)position.Vat.Sum);
                }
            }

            // An unset calculation method becomes full payment, and an unset subject becomes
            // product. Both values are tag values, sent as they are.
            position.CalculationMethod = position.CalculationMethod == default(PositionPaymentMode) ? PositionPaymentMode.FullPayment : position.CalculationMethod;
            LoggerHelper($"\tПризнак способа расчета: {position.CalculationMethod.ToDescription()}");
            driver.setParam(1214, (uint)position.CalculationMethod);

            // The product default applies first. On 1.2 a marked position is then always sent as
            // Tm, whatever subject it carried.
            position.CalculationSubject = position.CalculationSubject == default(PositionItemType) ? PositionItemType.Product : position.CalculationSubject;
            if (ffd12 && position.MarkCode != null)
            {
                position.CalculationSubject = PositionItemType.Tm;
            }

            LoggerHelper($"\tПризнак предмета расчета: {position.CalculationSubject.ToDescription()}");
            driver.setParam(1212, (uint)position.CalculationSubject);

            SetPositionDepartment(position);

            if (ffd12)
            {
                // On 1.2 a measure is always sent, and Measure(0) stands in when none is given;
                // the default is stored on the position as well. On 1.05 the unit goes as
                // printable text in tag 1197, and only when present.
                if (position.MeasurementUnit == null)
                {
                    position.MeasurementUnit = new Measure(0);
                }

                LoggerHelper($"\tМера количества предмета расчета: {position.MeasurementUnit.GetNumberValue()}");
                driver.setParam(LIBFPTR_PARAM_MEASUREMENT_UNIT, (uint)position.MeasurementUnit.GetNumberValue());
            }
            else if (position.MeasurementUnit != null)
            {
                LoggerHelper($"\tЕдиница измерения предмета расчета: {position.MeasurementUnit.GetPrintValue()}");
                driver.setParam(1197, position.MeasurementUnit.GetPrintValue());
            }

            if (ffd12 && position.MarkCode != null)
            {
                // The code is logged as spaced hex, so bytes 0x01 0x2A appear as "01 2A".
                LoggerHelper($"\tКМ: {BitConverter.ToString(position.MarkCode.GetMarkingCode()).Replace("-", " ")}");
                driver.setParam(LIBFPTR_PARAM_MARKING_CODE, position.MarkCode.GetMarkingCode());
                driver.setParam(LIBFPTR_PARAM_MARKING_CODE_STATUS, (uint)position.PlannedStatus);
                // This is the result CheckMarkingCodes stored on the code. For wholesale
                // positions, or when marking processing was off, it is whatever the code already
                // held.
                driver.setParam(LIBFPTR_PARAM_MARKING_CODE_ONLINE_VALIDATION_RESULT, position.MarkCode.ValidationResult);
                driver.setParam(LIBFPTR_PARAM_MARKING_PROCESSING_MODE, (uint)KkmConstants.MarkingProcessingMode);
                if (position.MarkQuantity != null)
                {
                    LoggerHelper($"\tДробное количество маркированного товара: {position.MarkQuantity.Numerator}/{position.MarkQuantity.Denominator}");
                    // The fraction is sent as text such as "1/4", the same format CheckMarkingCode
                    // uses.
                    driver.setParam(LIBFPTR_PARAM_MARKING_FRACTIONAL_QUANTITY, $"{position.MarkQuantity.Numerator}/{position.MarkQuantity.Denominator}");
                }
            }

            // agentInfo is null when FormAgentInfo found no agent tags, and then the agent type
            // 1222 is not sent either.
            if (agentInfo != null)
            {
                LoggerHelper($"\tПризнак агента по предмету расчета: {position.AgentInfo.Type.ToDescription()}");
                driver.setParam(1222, (uint)position.AgentInfo.Type);
                driver.setParam(1223, agentInfo);
            }

            if (supplierInfo != null)
            {
                // The supplier INN goes as a plain tag 1226 next to the compound tag 1224, not
                // inside it.
                if (!string.IsNullOrEmpty(position.SupplierInfo.INN))
                {
                    LoggerHelper($"\tИНН поставщика: {position.SupplierInfo.INN}");
                    driver.setParam(1226, position.SupplierInfo.INN);
                }

                driver.setParam(1224, supplierInfo);
            }

            if (!string.IsNullOrWhiteSpace(position.CountryOfOrigin))
            {
                LoggerHelper($"\tЦифровой код страны происхождения товара: {position.CountryOfOrigin}");
                driver.setParam(1230, position.CountryOfOrigin);
            }

            if (!string.IsNullOrWhiteSpace(position.CustomsDeclaration))
            {
                LoggerHelper($"\tРегистрационный номер таможенной декларации: {position.CustomsDeclaration}");
                driver.setParam(1231, position.CustomsDeclaration);
            }

            // A zero excise amount is not sent.
            if (position.ExciseAmount != 0)
            {
                LoggerHelper($"\tСумма акциза, включенная в стоимость предмета расчета: {position.ExciseAmount}");
                driver.setParam(1229, (double)position.ExciseAmount);
            }

            if (!string.IsNullOrWhiteSpace(position.UserData))
            {
                // This throws after the position's other parameters are set but before
                // registration, as a plain Exception that ProcessCheck does not catch.
                if (position.UserData.Length > KkmConstants.LengthString64)
                {
                    throw new Exception("Неверная длина данных тега 1191 (Дополнительный реквизит предмета расчета)");
                }

                LoggerHelper("\tДополнительный реквизит предмета расчета, тег 1191: " + position.UserData);
                driver.setParam(1191, position.UserData);
            }

            // Each prepared TLV is set under tag 1260, one call per sectoral item.
            foreach (var item in sectoralProps)
            {
                driver.setParam(1260, item);
            }

            // registration applies every parameter set above as one position.
            driver.registration();
            ProcessError();
        }

        /// <summary>
        /// Проверка кодов маркировки в ФН до открытия чека
        /// </summary>
        private void CheckMarkingCodes(Check check)
        {
            // When no position carries a code, the method returns before any driver call, and the
            // validation results are not cleared.
            if (!check.Positions.Any(x => x.MarkCode != null))
            {
                return;
            }

            // Results left over from an earlier check are cleared first.
            driver.clearMarkingCodeValidationResult();
            ProcessError();

            // Wholesale positions are skipped here, so their codes get no validation result or
            // planned status from this loop.
            foreach (var position in check.Positions.Where(x => x.MarkCode != null && !x.Wholesale))
            {
                LoggerHelper("Начало проверки КМ");

                // A missing measure is replaced on the position itself, and RegisterPosition then
                // sends this same value.
                if (position.MeasurementUnit == null)
                {
                    position.MeasurementUnit = new Measure(0);
                }

                // Each code is checked on its own, and the call waits for the result before the
                // next code is started.
                var validationResult = CheckMarkingCode(position.PlannedStatus, position.Quantity, position.MeasurementUnit, position.MarkCode.GetMarkingCode(), position.MarkQuantity);
                // The result is kept on the position, so the registration can pass it on.
                position.MarkCode.ValidationResult = validationResult;
                // The planned status is also kept on the code as an int.
                position.MarkCode.PlaningMarkingStatus = (int)position.PlannedStatus;
                LoggerHelper($"Статус проверки маркировки: {MarkingCodeParser.GetMarkingCodeStatusDescription((int)validationResult)}");

                // An invalid result stops the check only when RaiseErrorOnInvalidMarking is set.
                // Otherwise the code is accepted anyway. When the check stops, the code is
                // declined first and the KKMException surfaces from ProcessCheck as its return
                // code.
                if (!MarkingCodeParser.IsMarkingCodeValid((int)validationResult) && RaiseErrorOnInvalidMarking)
                {
                    driver.declineMarkingCode();
                    throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.MarkingIsNotVald);
                }

                LoggerHelper("Подтверждение реализации товара с указанным КМ");
                // Each code is accepted right after its own check, before the next code is
                // validated.
                driver.acceptMarkingCode();
                ProcessError();
                LoggerHelper("Конец проверки КМ");
            }
        }

        /// <summary>
        /// Проверка одного кода маркировки в ФН и на сервере ИСМП
        /// </summary>
        /// <returns>Результат проверки (тег 2106)</returns>
        private uint CheckMarkingCode(PlaningMarkingStatus planingMarkingStatus, decimal quantity, Measure measure, byte[] markingCode, MarkQuantity markQuantity, bool notSendToServer = false)
        {
            LoggerHelper($"\tКМ (тег 2000): {BitConverter.ToString(markingCode).Replace("-", " ")}");
            LoggerHelper($"\tПланируемый статус КМ (тег 2003): {(int)planingMarkingStatus}");
            LoggerHelper($"\tРежим обработки кода товара (тег 2102): {KkmConstants.MarkingProcessingMode}");
            LoggerHelper($"\tНе отправлять запрос на сервер: {notSendToServer}");

            // Only the dimensional and partial statuses carry measure, quantity and fraction.
            bool dimensional = planingMarkingStatus == PlaningMarkingStatus.DimensionalProductInRealizationStage || planingMarkingStatus == PlaningMarkingStatus.PartProductReturned || planingMarkingStatus == PlaningMarkingStatus.DimensionalProductIsSold;
            // The measure is read only for dimensional statuses. For every other status, measure
            // is not touched and 0 is used.
            var measureNumberValue = dimensional ? measure.GetNumberValue() : 0;

            // The code type is left to automatic detection.
            driver.setParam(LIBFPTR_PARAM_MARKING_CODE_TYPE, LIBFPTR_MCT12_AUTO);
            driver.setParam(LIBFPTR_PARAM_MARKING_CODE, markingCode);
            driver.setParam(LIBFPTR_PARAM_MARKING_CODE_STATUS, (uint)planingMarkingStatus);
            driver.setParam(LIBFPTR_PARAM_MARKING_PROCESSING_MODE, (uint)KkmConstants.MarkingProcessingMode);
            // For the other statuses, measure, quantity and fraction are not sent at all.
            if (dimensional)
            {
                LoggerHelper($"\tМера количества предмета расчета (тег 2108): {measureNumberValue}");
                LoggerHelper($"\tКоличество товара (тег 1023): {quantity}");
                driver.setParam(LIBFPTR_PARAM_MEASUREMENT_UNIT, (uint)measureNumberValue);
                driver.setParam(LIBFPTR_PARAM_QUANTITY, (double)quantity);
                if (markQuantity != null)
                {
                    LoggerHelper($"\tДробное количество товара (тег 1291): {markQuantity.Numerator}/{markQuantity.Denominator}");
                    driver.setParam(LIBFPTR_PARAM_MARKING_FRACTIONAL_QUANTITY, $"{markQuantity.Numerator}/{markQuantity.Denominator}");
                }
            }

            // Every caller in this file passes the default, so the request to the server is always
            // made.
            driver.setParam(LIBFPTR_PARAM_MARKING_NOT_SEND_TO_SERVER, notSendToServer);
            // The driver is asked to wait for the result. The loop below still polls until the
            // status reports it ready.
            driver.setParam(LIBFPTR_PARAM_MARKING_WAIT_FOR_VALIDATION_RESULT, true);
            driver.beginMarkingCodeValidation();
            ProcessError();

            // The status is polled every 100 ms. The loop has no count or time limit of its own;
            // it ends when the driver reports the result ready.
            while (true)
            {
                driver.getMarkingCodeValidationStatus();
                ProcessError();
                if (driver.getParamBool(LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY))
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }

            // The online validation result (tag 2106) is returned to CheckMarkingCodes, which
            // stores it on the position's code.
            var validationResult = driver.getParamInt(LIBFPTR_PARAM_MARKING_CODE_ONLINE_VALIDATION_RESULT);
            LoggerHelper($"Результат проверки КМ (тег 2106): {validationResult}");
            return validationResult;
        }

        #endregion ПЕЧАТЬ ЧЕКА

        #region РЕКВИЗИТЫ ЧЕКА

        /// <summary>
        /// Тип чека. Значения Intent совпадают с типами чеков драйвера
        /// </summary>
        private void SetReceiptType(Check check)
        {
            LoggerHelper($"Тип чека: {(int)check.Intent}, {check.Intent.ToDescription()}");
            // The intent is cast straight to the driver's receipt type, so its numeric values must
            // match the driver constants.
            driver.setParam(LIBFPTR_PARAM_RECEIPT_TYPE, (uint)check.Intent);
        }

        /// <summary>
        /// Внесение наличных перед чеком, по которому наличные выдаются из кассы, если их не хватает
        /// </summary>
        private void CashIncomeIfNeed(Check check)
        {
            // Only sell returns and buys pay cash out of the drawer. For any other intent, nothing
            // is checked.
            if (check.Intent != Intent.SellReturn && check.Intent != Intent.Buy)
            {
                return;
            }

            // All cash payments are added up. For example, 400 and 600 in cash give 1000 needed.
            var cash = check.Payments.Where(x => x.Type == PaymentType.Cash).Sum(x => x.Sum);
            if (cash <= 0)
            {
                return;
            }

            LoggerHelper("Проверка наличности в кассе");
            // The current cash in the drawer is read back as LIBFPTR_PARAM_SUM.
            driver.setParam(LIBFPTR_PARAM_DATA_TYPE, LIBFPTR_DT_CASH_SUM);
            // A failed read is only logged; the receipt goes on without a cash-in.
            if (driver.queryData() != 0)
            {
                LoggerHelper($"Не удалось получить сумму наличных в кассе: {driver.errorDescription()} ({driver.errorCode()})", true);
                return;
            }

            // Only the shortfall is put in: 1000 needed with 300 in the drawer gives 700.
            decimal cashIncomeValue = cash - (decimal)driver.getParamDouble(LIBFPTR_PARAM_SUM);
            // When the drawer already holds enough, or more, the difference is zero or negative
            // and no cash-in happens.
            if (cashIncomeValue > 0)
            {
                CashIn(cashIncomeValue);
            }
        }

        /// <summary>
        /// Electronic-only receipt when printing is off and the client's phone or email is known;
        /// the contact goes to tag 1008.
        /// </summary>
        private void SetCheckPrintMode(Check check)
        {
            // SetBuyerAddress sends tag 1008 as a side effect. Without a usable contact, the
            // receipt stays printed and tag 1117 is not sent either.
            if (!SetBuyerAddress(check))
            {
                return;
            }

            // With a contact and Print set, the receipt is printed and the contact is still sent.
            if (!check.Print)
            {
                LoggerHelper("Чек будет сформирован в электронном виде");
                driver.setParam(LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY, true);
            }

            // The sender's email is taken from the instance setting, not from the check, and is
            // sent only together with a buyer contact.
            if (!string.IsNullOrEmpty(emailSenderOfReceipt))
            {
                LoggerHelper($"Адрес электронной почты отправителя чека, тег 1117: {emailSenderOfReceipt}");
                driver.setParam(1117, emailSenderOfReceipt);
            }
        }

        /// <summary>
        /// Телефон или электронный адрес покупателя, тег 1008
        /// </summary>
        /// <returns>true, если адрес передан</returns>
        private bool SetBuyerAddress(Check check)
        {
            if (check.Client == null)
            {
                return false;
            }

            string userPhoneOrEmail;
            try
            {
                // GetUserPhoneOrEmail signals a missing contact with a KKMException. Only that
                // exception type is caught here, and it turns into false.
                userPhoneOrEmail = check.Client.GetUserPhoneOrEmail();
            }
            catch (KKMException)
            {
                LoggerHelper("Телефон или электронный адрес покупателя не заполнен");
                return false;
            }

            LoggerHelper("Телефон или электронный адрес покупателя, тег 1008: " + userPhoneOrEmail);
            driver.setParam(1008, userPhoneOrEmail);
            return true;
        }

        /// <summary>
        /// Система налогообложения, тег 1055: бит с номером СНО
        /// </summary>
        private void SetTaxVariant(Check check)
        {
            // Without a company or with no SNO value, tag 1055 is not sent at all.
            if (check.Company == null || check.Company.SNO == null)
            {
                return;
            }

            // The SNO number is turned into a single bit. SNO 0 gives 1, SNO 3 gives 8 and SNO 5
            // gives 32.
            var taxVariant = (uint)Math.Pow(2, check.Company.SNO.Value);
            LoggerHelper("Установка cистемы налогообложения");
            LoggerHelper($"\tСНО: {taxVariant}");
            driver.setParam(1055, taxVariant);
        }

        private void SetPaymentAddress(Check check)
        {
            // An empty or missing address means tag 1187 is not sent.
            if (check.Company == null || string.IsNullOrEmpty(check.Company.PaymentAddress))
            {
                return;
            }

            LoggerHelper("Установка места расчетов, тег 1187");
            LoggerHelper("\tМесто расчетов: " + check.Company.PaymentAddress);
            driver.setParam(1187, check.Company.PaymentAddress);
        }

        /// <summary>
        /// Tag 1192 accepts at most 16 characters; a longer value throws instead of being cut.
        /// </summary>
        private void SetAdditionalCheckProps(Check check)
        {
            if (string.IsNullOrWhiteSpace(check.AdditionalCheckProps))
            {
                return;
            }

            // Whitespace-only values were already skipped above. A value of exactly 16 characters
            // passes.
            if (check.AdditionalCheckProps.Length > KkmConstants.LengthString16)
            {
                throw new Exception("Некорректное значения длины для тега (1192), превышает максимальную длину (16)");
            }

            LoggerHelper("Дополнительный реквизит чека (БСО), тег 1192: " + check.AdditionalCheckProps);
            driver.setParam(1192, check.AdditionalCheckProps);
        }

        private void SetSignOfCalculationOnInternet(Check check)
        {
            if (!check.Internet)
            {
                return;
            }

            LoggerHelper($"Признак расчета в \"Интернет\" (тег 1125): {check.Internet}");
            // Only true is ever sent. A check without the flag sends nothing for tag 1125.
            driver.setParam(1125, true);
        }

        /// <summary>
        /// Покупатель и его ИНН для ФФД 1.05, теги 1227 и 1228
        /// </summary>
        private void SetClient_FFD105(Check check)
        {
            if (check.Client == null)
            {
                return;
            }

            // Name and INN are each sent only when non-empty. This method is used on the 1.05 path
            // only.
            if (!string.IsNullOrEmpty(check.Client.Name))
            {
                LoggerHelper("Покупатель (клиент): " + check.Client.Name);
                driver.setParam(1227, check.Client.Name);
            }

            if (!string.IsNullOrEmpty(check.Client.Inn))
            {
                LoggerHelper("ИНН организации или покупателя (клиента): " + check.Client.Inn);
                driver.setParam(1228, check.Client.Inn);
            }
        }

        /// <summary>
        /// Номер отдела: без команды 1С - настроенный отдел, с командой - отдел позиции
        /// </summary>
        private void SetPositionDepartment(Position position)
        {
            // The configured Department applies when no command is present, and a missing value
            // counts as 0.
            int departmentNumber = Department.HasValue ? Department.Value : 0;

            if (command != null)
            {
                // When a command is present, the configured department is ignored. A position with
                // department 0 or less then sends no department at all.
                departmentNumber = position.Department > 0 ? position.Department : 0;
            }

            // Without a department the device uses its own default one.
            if (departmentNumber > 0)
            {
                LoggerHelper($"\tОтдел: {departmentNumber}");
                driver.setParam(LIBFPTR_PARAM_DEPARTMENT, (uint)departmentNumber);
            }
        }

        /// <summary>
        /// Maps the VAT code to the driver's tax type. An unknown code throws.
        /// </summary>
        private int GetTaxType(Position position)
        {
            // The match is exact and case-sensitive: "No" or "18" fall through to the exception.
            // "105", "107", "110", "120" and "122" are the calculated rates 5/105, 7/107, 10/110,
            // 20/120 and 22/122.
            switch (position.Vat.Number)
            {
                case "no":
                    return LIBFPTR_TAX_NO;
                case "0":
                    return LIBFPTR_TAX_VAT0;
                case "5":
                    return LIBFPTR_TAX_VAT5;
                case "7":
                    return LIBFPTR_TAX_VAT7;
                case "10":
                    return LIBFPTR_TAX_VAT10;
                case "20":
                    return LIBFPTR_TAX_VAT20;
                case "22":
                    return LIBFPTR_TAX_VAT22;
                case "105":
                    return LIBFPTR_TAX_VAT105;
                case "107":
                    return LIBFPTR_TAX_VAT107;
                case "110":
                    return LIBFPTR_TAX_VAT110;
                case "120":
                    return LIBFPTR_TAX_VAT120;
                case "122":
                    return LIBFPTR_TAX_VAT122;
            }

            throw new Exception("НДС для предмета расчета не определен");
        }

        private void SetReceiptCorrectionTax(int taxType, decimal? taxSum, string taxName)
        {
            // A null or zero sum skips the rate, so only rates with an amount reach receiptTax.
            if (taxSum == null || taxSum.Value == 0)
            {
                return;
            }

            LoggerHelper($"\t{taxName}. Сумма: {taxSum.Value}");
            // Tax type and sum are applied by receiptTax as one entry. A call is made for each
            // rate that has a sum.
            driver.setParam(LIBFPTR_PARAM_TAX_TYPE, (uint)taxType);
            driver.setParam(LIBFPTR_PARAM_TAX_SUM, (double)taxSum.Value);
            driver.receiptTax();
            ProcessError();
        }

        /// <summary>
        /// Оплаты по видам. Несколько оплат одного вида складываются
        /// </summary>
        private void SetPaymentsCheck(Check check)
        {
            LoggerHelper("Регистрация оплат");

            // Five model types map to driver payment types. Payments of any other type are left
            // out here, though they still count toward the 1.05 correction total.
            var paymentTypes = new Dictionary<PaymentType, int>
            {
                { PaymentType.Cash, LIBFPTR_PT_CASH },
                { PaymentType.Card, LIBFPTR_PT_ELECTRONICALLY },
                { PaymentType.Prepayment, LIBFPTR_PT_PREPAID },
                { PaymentType.Credit, LIBFPTR_PT_CREDIT },
                { PaymentType.CounterProvisioning, LIBFPTR_PT_OTHER }
            };

            foreach (var paymentType in paymentTypes)
            {
                // Payments of the same type are added up, so two cash payments of 200 and 300
                // become one cash payment of 500.
                var value = check.Payments.Where(x => x.Type == paymentType.Key).Sum(x => x.Sum);
                // Only a total of exactly zero is skipped. A negative total is still sent.
                if (value == 0)
                {
                    continue;
                }

                LoggerHelper($"\tОплата: {value}р. {paymentType.Key.ToDescription()}");
                driver.setParam(LIBFPTR_PARAM_PAYMENT_TYPE, (uint)paymentType.Value);
                driver.setParam(LIBFPTR_PARAM_PAYMENT_SUM, (double)value);
                driver.payment();
                ProcessError();
            }
        }

        /// <summary>
        /// Формат строки скидки на всю ширину ленты
        /// </summary>
        private string DiscountLine(decimal value)
        {
            string leftPart = "Скидка: ";
            string rightPart = " руб.";
            // The amount uses decimal.ToString with the current culture, so the decimal separator
            // follows the system settings.
            string stringValue = value.ToString();

            // For a 32-character line and a discount of 50, the fill is 32 - 8 - 2 - 5 = 17
            // spaces, so the amount sits at the right edge.
            int fillLength = GetLineLength() - leftPart.Length - stringValue.Length - rightPart.Length;
            // When the text is longer than the line, the fill goes negative and at least one space
            // is kept.
            string middlePart = new string(' ', Math.Max(fillLength, 1));

            return string.Concat(leftPart, middlePart, stringValue, rightPart);
        }

        #endregion РЕКВИЗИТЫ ЧЕКА

        #region СОСТАВНЫЕ РЕКВИЗИТЫ

        /// <summary>
        /// Собрать составной реквизит из вложенных: драйвер возвращает его TLV
        /// </summary>
        /// <param name="tags">Пары номер тега - значение, теги могут повторяться</param>
        private byte[] FormTlv(List<KeyValuePair<int, object>> tags)
        {
            // Tags are set in list order. Strings and DateTime go through their own overloads, and
            // every other value (a byte, an enum or a number) is converted to uint, which throws
            // for negative or non-numeric values.
            foreach (var tag in tags)
            {
                if (tag.Value is string)
                {
                    driver.setParam(tag.Key, (string)tag.Value);
                }
                else if (tag.Value is DateTime)
                {
                    driver.setParam(tag.Key, (DateTime)tag.Value);
                }
                else
                {
                    driver.setParam(tag.Key, Convert.ToUInt32(tag.Value));
                }
            }

            // utilFormTlv packs the parameters set so far into one TLV, which is read from
            // LIBFPTR_PARAM_TAG_VALUE. This is the step that clears the parameters set before it,
            // so it must run before a receipt's plain parameters.
            driver.utilFormTlv();
            ProcessError();
            return driver.getParamByteArray(LIBFPTR_PARAM_TAG_VALUE);
        }

        /// <summary>
        /// Основание для коррекции, тег 1174: дата 1178, номер предписания 1179 (для коррекции по предписанию), описание 1177 (ФФД 1.05)
        /// </summary>
        private byte[] FormCorrectionBase(Check check, bool ffd12)
        {
            LoggerHelper("Основание для коррекции");
            var tags = new List<KeyValuePair<int, object>>();

            // The description 1177 is included on 1.05 only and only when it is not blank.
            if (!ffd12 && !string.IsNullOrWhiteSpace(check.Correction.CorrectionDescription))
            {
                LoggerHelper($"\tОписание коррекции, тег 1177: {check.Correction.CorrectionDescription}");
                tags.Add(new KeyValuePair<int, object>(1177, check.Correction.CorrectionDescription));
            }

            LoggerHelper($"\tДата документа основания коррекции, тег 1178: {check.Correction.CorrectionDate}");
            // The date is always added, whatever its value.
            tags.Add(new KeyValuePair<int, object>(1178, check.Correction.CorrectionDate));

            // The prescription number 1179 is added only for a Forced correction that has a
            // non-blank document number.
            if (check.Correction.CorrectionType == CorrectionType.Forced && !string.IsNullOrWhiteSpace(check.Correction.CorrectionDocument))
            {
                LoggerHelper($"\tНомер предписания налогового органа, тег 1179: {check.Correction.CorrectionDocument}");
                tags.Add(new KeyValuePair<int, object>(1179, check.Correction.CorrectionDocument));
            }

            return FormTlv(tags);
        }

        /// <summary>
        /// Tag 1084 wraps name 1085 (1 to 64 chars) and value 1086 (1 to 256 chars); both are
        /// checked before anything is sent.
        /// </summary>
        private byte[] FormAdditionalUserProps(Check check)
        {
            if (check.AdditionalUserProps == null)
            {
                return null;
            }

            // A blank name fails just like one over 64 characters. A 64-character name passes.
            if (string.IsNullOrWhiteSpace(check.AdditionalUserProps.Name) || check.AdditionalUserProps.Name.Length > KkmConstants.LengthString64)
            {
                throw new Exception("Неверная длина данных тега 1085");
            }

            // The value is checked the same way, with a 256-character limit.
            if (string.IsNullOrWhiteSpace(check.AdditionalUserProps.Value) || check.AdditionalUserProps.Value.Length > KkmConstants.LengthString256)
            {
                throw new Exception("Неверная длина данных тега 1086");
            }

            LoggerHelper("Запись дополнительного реквизита пользователя");
            LoggerHelper("\tНаименование дополнительного реквизита пользователя: " + check.AdditionalUserProps.Name);
            LoggerHelper("\tЗначение дополнительного реквизита пользователя: " + check.AdditionalUserProps.Value);

            return FormTlv(new List<KeyValuePair<int, object>>
            {
                new KeyValuePair<int, object>(1085, check.AdditionalUserProps.Name),
                new KeyValuePair<int, object>(1086, check.AdditionalUserProps.Value)
            });
        }

        /// <summary>
        /// Сведения о покупателе, тег 1256 (ФФД 1.2). Блок не передается, если кроме телефона и почты о покупателе ничего не известно
        /// </summary>
        private byte[] FormSalesNotice(Check check)
        {
            if (check.Client == null)
            {
                return null;
            }

            // AddTag drops null or empty values, so only the filled client fields become nested
            // tags.
            var tags = new List<KeyValuePair<int, object>>();
            AddTag(tags, 1227, check.Client.Name, "Покупатель (клиент)");
            AddTag(tags, 1228, check.Client.Inn, "ИНН покупателя (клиента)");
            AddTag(tags, 1243, check.Client.Birthdate, "Дата рождения покупателя (клиента)");
            AddTag(tags, 1244, check.Client.Citizenship, "Гражданство");
            AddTag(tags, 1245, check.Client.DocumentCode, "Код вида документа, удостоверяющего личность");
            AddTag(tags, 1246, check.Client.DocumentData, "Данные документа, удостоверяющего личность");
            AddTag(tags, 1254, check.Client.Address, "Адрес покупателя (клиента)");

            // A client with only a phone or email adds no tags, so the method returns null and tag
            // 1256 is not set.
            if (tags.Count == 0)
            {
                return null;
            }

            LoggerHelper("Сведения о покупателе (клиенте)");
            return FormTlv(tags);
        }

        /// <summary>
        /// Операционный реквизит чека, тег 1270
        /// </summary>
        private byte[] FormOperatingCheckProps(Check check)
        {
            if (check.OperatingCheckProps == null)
            {
                return null;
            }

            LoggerHelper("Операционный реквизит чека");
            var tags = new List<KeyValuePair<int, object>>();
            if (!string.IsNullOrEmpty(check.OperatingCheckProps.Name))
            {
                LoggerHelper("\tИдентификатор операции: " + check.OperatingCheckProps.Name);
                // The identifier is parsed as a byte: "0" gives 0, "300" throws an
                // OverflowException and non-digits throw a FormatException. FormTlv then sends it
                // as uint.
                tags.Add(new KeyValuePair<int, object>(1271, Convert.ToByte(check.OperatingCheckProps.Name)));
            }

            AddTag(tags, 1272, check.OperatingCheckProps.Value, "Данные операции");

            if (!string.IsNullOrEmpty(check.OperatingCheckProps.TimeStamp))
            {
                LoggerHelper("\tДата, время операции: " + check.OperatingCheckProps.TimeStamp);
                // The timestamp string is parsed with Convert.ToDateTime under the current
                // culture, and an unparsable value throws.
                tags.Add(new KeyValuePair<int, object>(1273, Convert.ToDateTime(check.OperatingCheckProps.TimeStamp)));
            }

            // The TLV is formed even when none of the three tags was added.
            return FormTlv(tags);
        }

        /// <summary>
        /// Отраслевой реквизит: чека (тег 1261) или предмета расчета (тег 1260)
        /// </summary>
        private byte[] FormSectoralProps(List<SectoralCheckProps> sectoralProps)
        {
            if (sectoralProps == null)
            {
                return null;
            }

            LoggerHelper("Отраслевой реквизит");
            var tags = new List<KeyValuePair<int, object>>();
            // At check level, all items go into one TLV with tags 1262-1265 repeated in item
            // order. RegisterPosition passes a single item at a time.
            foreach (var item in sectoralProps)
            {
                AddTag(tags, 1262, item.FederalId, "Идентификатор ФОИВ");
                AddTag(tags, 1263, item.Date, "Дата документа основания");
                AddTag(tags, 1264, item.Number, "Номер документа основания");
                AddTag(tags, 1265, item.Value, "Значение отраслевого реквизита");
            }

            return FormTlv(tags);
        }

        /// <summary>
        /// Данные агента, тег 1223
        /// </summary>
        private byte[] FormAgentInfo(AgentInfo agentInfo)
        {
            var tags = GetAgentTags(agentInfo);
            // With no agent tags, null is returned, and RegisterPosition then sends neither 1222
            // nor 1223.
            return tags.Count == 0 ? null : FormTlv(tags);
        }

        /// <summary>
        /// Данные агента на уровне чека (ФФД 1.05): те же реквизиты, но без составного тега
        /// </summary>
        private void SetAgentTags(AgentInfo agentInfo)
        {
            // The cast holds because GetAgentTags only adds string values through AddTag.
            foreach (var tag in GetAgentTags(agentInfo))
            {
                driver.setParam(tag.Key, (string)tag.Value);
            }
        }

        private List<KeyValuePair<int, object>> GetAgentTags(AgentInfo agentInfo)
        {
            var tags = new List<KeyValuePair<int, object>>();
            // The header is logged even when the agent has none of the three sub-blocks and the
            // list stays empty.
            LoggerHelper("Данные агента");

            if (agentInfo.PayingAgent != null)
            {
                AddTag(tags, 1044, agentInfo.PayingAgent.Operation, "Операция банковского платежного агента");
                AddPhones(tags, 1073, agentInfo.PayingAgent.Phones, "Телефон платежного агента");
            }

            if (agentInfo.ReceivePaymentsOperator != null)
            {
                AddPhones(tags, 1074, agentInfo.ReceivePaymentsOperator.Phones, "Телефон оператора по приему платежей");
            }

            if (agentInfo.MoneyTransferOperator != null)
            {
                AddPhones(tags, 1075, agentInfo.MoneyTransferOperator.Phones, "Телефон оператора перевода");
                AddTag(tags, 1026, agentInfo.MoneyTransferOperator.Name, "Наименование оператора перевода");
                AddTag(tags, 1005, agentInfo.MoneyTransferOperator.Address, "Адрес оператора перевода");
                AddTag(tags, 1016, agentInfo.MoneyTransferOperator.Inn, "ИНН оператора перевода");
            }

            return tags;
        }

        /// <summary>
        /// Данные поставщика, тег 1224
        /// </summary>
        private byte[] FormSupplierInfo(SupplierInfo supplierInfo)
        {
            LoggerHelper("Данные поставщика");
            var tags = new List<KeyValuePair<int, object>>();
            // Phones come first and then the name, and each is dropped when empty. The TLV is
            // formed even if both are missing.
            AddPhones(tags, 1171, supplierInfo.Phones, "Телефон поставщика");
            AddTag(tags, 1225, supplierInfo.Name, "Наименование поставщика");
            return FormTlv(tags);
        }

        /// <summary>
        /// Used for check-level phones on 1.05. Each phone is set as its own plain tag, with no
        /// compound TLV.
        /// </summary>
        private void SetPhones(int tag, List<string> phones)
        {
            var tags = new List<KeyValuePair<int, object>>();
            AddPhones(tags, tag, phones, "Телефон");
            foreach (var item in tags)
            {
                driver.setParam(item.Key, (string)item.Value);
            }
        }

        /// <summary>
        /// A single entry holding commas is split into one tag per phone, as "111,222" gives two.
        /// </summary>
        private void AddPhones(List<KeyValuePair<int, object>> tags, int tag, List<string> phones, string description)
        {
            if (phones == null)
            {
                return;
            }

            // Only a list with exactly one entry is split. Parts are not trimmed, so "111, 222"
            // gives "111" and " 222", and an empty part such as the tail of "111," is dropped by
            // AddTag.
            var list = phones.Count == 1 && phones[0].Contains(",") ? phones[0].Split(',').ToList() : phones;
            foreach (var phone in list)
            {
                AddTag(tags, tag, phone, description);
            }
        }

        private void AddTag(List<KeyValuePair<int, object>> tags, int tag, string value, string description)
        {
            // Only null and empty strings are dropped. A whitespace-only value is still logged and
            // added.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            LoggerHelper($"\t{description}, тег {tag}: {value}");
            tags.Add(new KeyValuePair<int, object>(tag, value));
        }

        #endregion СОСТАВНЫЕ РЕКВИЗИТЫ
    }
}
