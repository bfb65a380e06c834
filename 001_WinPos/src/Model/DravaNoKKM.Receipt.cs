/*
 * Builds fiscal receipts on a fiscal register through the shared `driver` object, which works by
 * setting properties and then calling a command, with `ProcessError` run after most commands.
 * `ProcessCheck` is the entry point: it reads a device table flag, clears any open receipt, picks
 * a print routine for the device's fiscal document format version and runs it. The routine for
 * format 1.05 opens a receipt, registers each position and its tags, adds receipt-level details,
 * payments and taxes, and then closes it. The helpers write nested tag blocks and check marking
 * codes. They rely on tag numbers and values being set on `driver` just before each command call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using WinPos.Helpers;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	internal partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Puts every sectoral item into one 1261 block: the block is opened once, tags 1262 to
		/// 1265 are added for each item, and the block is sent once at the end. A null list writes
		/// nothing. An empty list still opens and sends an empty block.
		/// </summary>
		private void SetSectoralCheckProps(Check check)
		{
			if (check.SectoralCheckProps == null)
				return;

			LoggerHelper("Отраслевой реквизит чека");

			driver.TagNumber = 1261;
			driver.FNBeginSTLVTag();
			ProcessError();

			foreach (var item in check.SectoralCheckProps)
			{
				// Each field is checked on its own, so an item with only some fields set adds only
				// those tags.
				if (!string.IsNullOrEmpty(item.Date))
				{
					LoggerHelper($"\tДата документа основания: {item.Date}");
					SetTagValue(1263, item.Date, true, null);
				}

				if (!string.IsNullOrEmpty(item.FederalId))
				{
					LoggerHelper($"\tИдентификатор ФОИВ: {item.FederalId}");
					SetTagValue(1262, item.FederalId, true, null);
				}

				if (!string.IsNullOrEmpty(item.Number))
				{
					LoggerHelper($"\tНомер документа основания: {item.Number}");
					SetTagValue(1264, item.Number, true, null);
				}

				if (!string.IsNullOrEmpty(item.Value))
				{
					LoggerHelper($"\tЗначение отраслевого реквизита: {item.Value}");
					SetTagValue(1265, item.Value, true, null);
				}
			}

			// The nested tags changed TagNumber, so the block's own number is set again.
			driver.TagNumber = 1261;
			driver.FNSendSTLVTag();
			ProcessError();
		}

		/// <summary>
		/// Unlike the check-level version, this opens no 1261 block. Each non-empty field goes
		/// through `SetOperationTagValue` as its own tag on the current operation, and several
		/// items simply add their tags one after another.
		/// </summary>
		private void SetSectoralItemProps(Position position)
		{
			if (position.SectoralItemProps == null)
				return;

			LoggerHelper("Отраслевой реквизит предмета расчета");
			foreach (var item in position.SectoralItemProps)
			{
				if (!string.IsNullOrEmpty(item.Date))
				{
					LoggerHelper($"\tДата документа основания: {item.Date}");
					SetOperationTagValue(1263, item.Date, null);
				}

				if (!string.IsNullOrEmpty(item.FederalId))
				{
					LoggerHelper($"\tИдентификатор ФОИВ: {item.FederalId}");
					SetOperationTagValue(1262, item.FederalId, null);
				}

				if (!string.IsNullOrEmpty(item.Number))
				{
					LoggerHelper($"\tНомер документа основания: {item.Number}");
					SetOperationTagValue(1264, item.Number, null);
				}

				if (!string.IsNullOrEmpty(item.Value))
				{
					LoggerHelper($"\tЗначение отраслевого реквизита: {item.Value}");
					SetOperationTagValue(1265, item.Value, null);
				}
			}
		}

		/// <summary>
		/// `SetBuyerAddress` runs whenever a client exists, even if the 1256 block below is
		/// skipped.
		/// </summary>
		private void SetSalesNotice(Check check)
		{
			if (check.Client == null)
				return;

			SetBuyerAddress(check);

			// Reads every property of the client by reflection except `Email` and `Phone`, casting
			// each to string. If all of them are null or empty, no 1256 block is opened. So a
			// client that has only an email or phone never produces this block.
			if (!check.Client.GetType().GetProperties().Where(pi => !new List<string> { "Email", "Phone" }.Contains(pi.Name)).Select(pi => (string)pi.GetValue(check.Client)).Any(value => !string.IsNullOrEmpty(value)))
				return;

			LoggerHelper("Сведения о покупателе (клиенте)");

			// The block is opened with the sysadmin password set, and all nested tags 1227 to 1254
			// are added between `FNBeginSTLVTag` and `FNSendSTLVTag`.
			driver.Password = SysadminPassword;
			driver.TagNumber = 1256;
			driver.FNBeginSTLVTag();
			ProcessError();

			if (!string.IsNullOrEmpty(check.Client.Name))
			{
				LoggerHelper($"\tПокупатель (клиент): {check.Client.Name}");
				SetTagValue(1227, check.Client.Name, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Inn))
			{
				LoggerHelper($"\tИНН покупателя (клиента): {check.Client.Inn}");
				SetTagValue(1228, check.Client.Inn, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Birthdate))
			{
				LoggerHelper($"\tДата рождения покупателя (клиента): {check.Client.Birthdate}");
				SetTagValue(1243, check.Client.Birthdate, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Citizenship))
			{
				LoggerHelper($"\tГражданство: {check.Client.Citizenship}");
				SetTagValue(1244, check.Client.Citizenship, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.DocumentCode))
			{
				LoggerHelper($"\tКод вида документа, удостоверяющего личность: {check.Client.DocumentCode}");
				SetTagValue(1245, check.Client.DocumentCode, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.DocumentData))
			{
				LoggerHelper($"\tДанные документа, удостоверяющего личность: {check.Client.DocumentData}");
				SetTagValue(1246, check.Client.DocumentData, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Address))
			{
				LoggerHelper($"\tАдрес покупателя (клиента): {check.Client.Address}");
				SetTagValue(1254, check.Client.Address, true, null);
			}

			// The nested `SetTagValue` calls change `TagNumber`, so 1256 is set again before the
			// block is sent.
			driver.TagNumber = 1256;
			driver.FNSendSTLVTag();
			ProcessError();
		}

		/// <summary>
		/// Asks the fiscal storage to check one marking code. It returns a pair: Item1 is true when
		/// the local check result equals 1, and Item2 is true when the local error code equals 0.
		/// The `notSentToServer` flag is only logged.
		/// </summary>
		private Tuple<bool, bool> BeginCheckingMarkingCode(PlaningMarkingStatus planingMarkingStatus, decimal posQuantity, Measure measure, MarkCode markCode, MarkQuantity markQuantity, bool notSentToServer = false)
		{
			var tlvValues = string.Empty;
			// `BitConverter.ToString` gives dash-separated hex, and dashes become spaces. For
			// example, bytes 0x01 and 0xAB become "01 AB", which is the form passed to
			// `BarcodeHex`.
			var markingCodeHex = BitConverter.ToString(markCode.GetMarkingCode()).Replace("-", " ");

			LoggerHelper($"\tКМ (тег 2000): {markingCodeHex}");
			LoggerHelper($"\tПланируемый статус КМ (тег 2003): {(int)planingMarkingStatus}");
			LoggerHelper($"\tРежим обработки кода товара (тег 2102): {0}");
			LoggerHelper($"\tНе отправлять запрос на сервер: {notSentToServer} - Не поддерживается в данной версии драйвера");

			// The extra TLV data (measure, quantity and an optional fraction) is built only for
			// these three statuses. For any other status, `tlvValues` stays empty and the check
			// sends no extra TLV.
			if (planingMarkingStatus == PlaningMarkingStatus.DimensionalProductInRealizationStage || planingMarkingStatus == PlaningMarkingStatus.PartProductReturned || planingMarkingStatus == PlaningMarkingStatus.DimensionalProductIsSold)
			{
				var measureNumberValue = measure.GetNumberValue();
				LoggerHelper($"\tМера количества предмета расчета (тег 2108): {measureNumberValue}");

				// `TLVDataHex` is cleared first so that the first `GetTagAsTLV` result is not
				// mixed with data left from an earlier call.
				driver.TLVDataHex = string.Empty;
				driver.TagNumber = 2108;
				driver.TagType = TagTypeByte;
				driver.TagValueInt = measureNumberValue;

				driver.GetTagAsTLV();
				ProcessError();

				// Each `GetTagAsTLV` call leaves only the latest tag's hex in `TLVDataHex`. The
				// hex strings are concatenated here to build the full TLV sequence in order: 2108,
				// then 1023, then 1291.
				tlvValues = driver.TLVDataHex;
				LoggerHelper($"\tGet_TLVDataHex: {tlvValues}");

				LoggerHelper($"\tКоличество товара (тег 1023): {posQuantity}");
				driver.TagNumber = 1023;
				driver.TagType = TagTypeFVLN;
				driver.TagValueFVLN = posQuantity;

				driver.GetTagAsTLV();
				ProcessError();

				tlvValues += driver.TLVDataHex;
				LoggerHelper($"\tGet_TLVDataHex: {tlvValues}");

				// The fraction is built as a 1291 block holding numerator 1293 and denominator
				// 1294. `TagNumber` is set back to 1291 so that `GetTagAsTLV` encodes the whole
				// block rather than the last nested tag.
				if (markQuantity != null)
				{
					LoggerHelper($"\tДробное количество товара (тег 1291):");
					driver.TagNumber = 1291;
					driver.FNBeginSTLVTag();

					LoggerHelper($"\t\tЧислитель: {markQuantity.Numerator}");
					driver.TagNumber = 1293;
					driver.TagType = TagTypeVLN;
					driver.TagValueVLN = markQuantity.Numerator.ToString();

					driver.FNAddTag();
					ProcessError();

					LoggerHelper($"\t\tЗнаменатель: {markQuantity.Denominator}");
					driver.TagNumber = 1294;
					driver.TagType = TagTypeVLN;
					driver.TagValueVLN = markQuantity.Denominator.ToString();

					driver.FNAddTag();
					ProcessError();

					driver.TagNumber = 1291;
					driver.GetTagAsTLV();
					ProcessError();

					tlvValues += driver.TLVDataHex;
					LoggerHelper($"\tGet_TLVDataHex: {tlvValues}");
				}
			}

			driver.ItemStatus = (int)planingMarkingStatus;
			// This replaces whatever the last `GetTagAsTLV` left in `TLVDataHex` with the
			// concatenated sequence.
			driver.TLVDataHex = tlvValues;
			driver.BarcodeHex = markingCodeHex;
			driver.CheckItemMode = 0;

			driver.FNCheckItemBarcode();
			ProcessError();

			LoggerHelper($"Результат проверки КМ:");
			LoggerHelper($"\tСтатус локальной проверки: {driver.CheckItemLocalResult}");
			LoggerHelper($"\tПричина ошибки локальной проверки: {driver.CheckItemLocalError}");
			LoggerHelper($"\tРаспознанный тип КМ, (Тег 2100): {driver.MarkingType2}");
			LoggerHelper($"\tКод ответа ФН на команду онлайн-проверки: {driver.KMServerErrorCode}");
			LoggerHelper($"\tРезультат проверки КМ. (Тег 2106): {driver.KMServerCheckingStatus}");
			LoggerHelper($"\tTLV реквизитов ответа сервера в виде HEX строки: {driver.TLVDataHex}");

			var needMarkModeOn = (driver.CheckItemLocalResult == 1);
			var isControlled = (driver.CheckItemLocalError == 0);
			return Tuple.Create(needMarkModeOn, isControlled);
		}

		/// <summary>
		/// Returns 0 on success, or the error code of a `KKMException` raised while preparing or
		/// printing. Other exception types, such as `NotImplementedException` for unsupported
		/// formats, are not caught here and reach the caller.
		/// </summary>
		private int ProcessCheck(Check check, bool checkINN, bool processMarking)
		{
			ReflectionHelper();

			int safeResult = 0;

			try
			{
				LoggerHelper("Формирование чека: старт");
				// Column 14 of the cash type and mode table is read as a number and stored as the
				// `useCalculatedTax` flag, with any non-zero value meaning true.
				useCalculatedTax = Convert.ToBoolean(ReadTableDataInt(TableCashTypeAndMode, 14));

				// Any open receipt is dealt with before a new one is started, and the cash change
				// check runs before the receipt is built.
				CheckCurrentStateAndCancelCheck();
				CheckCashChange();

				if (checkINN)
				{
					CheckValidatorHelper.ValidateInn(check, INN);
				}

				// The delegates default to the 1.05 routines. A version string that matches no
				// case in the switch keeps these defaults.
				var processCheckMethod = new DelegateProcessCheck(PrintCheckFFD_1_0_5);
				var processCorrCheckMethod = new DelegateProcessCorrectionCheck(PrintCorrectionCheckFFD_1_0_5);

				var ffdversion = GetFFDVersion();

				// A "v2" check can only be printed when the device reports format 1.2. Any other
				// format makes this throw the `InvalidCheckVersion` error.
				if (ffdversion != "1.2" && check.Version == "v2")
					throw KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.InvalidCheckVersion);

				UseTaxVat20InsteadOfTaxVat22(check);

				switch (ffdversion)
				{
					case "1.0.5":
						processCheckMethod = new DelegateProcessCheck(PrintCheckFFD_1_0_5);
						processCorrCheckMethod = new DelegateProcessCorrectionCheck(PrintCorrectionCheckFFD_1_0_5);
						break;
					case "1.1":
						// For format 1.1, these two correction intents are rejected. The
						// correction delegate keeps its 1.05 default, and only normal receipts
						// switch to the 1.05 routine.
						if (check.Intent == Intent.SellCorrection || check.Intent == Intent.SellReturnCorrection)
						{
							throw new NotImplementedException("Чеки коррекции ФФД 1.1 не реализованы в данном релизе");
						}

						processCheckMethod = new DelegateProcessCheck(PrintCheckFFD_1_0_5);
						break;
					case "1.2":
						processCheckMethod = new DelegateProcessCheck(PrintCheckFFD_1_2);
						// For format 1.2, `PrintCheckFFD_1_2` handles both normal and correction
						// receipts.
						processCorrCheckMethod = new DelegateProcessCorrectionCheck(PrintCheckFFD_1_2);
						break;
					case "1.0":
						throw new NotImplementedException("Методы ФФД 1.0 устарели");
				}

				// Only `SellCorrection` and `BuyCorrection` go to the correction routine. Every
				// other intent is printed as a normal receipt.
				if (check.Intent == Intent.SellCorrection || check.Intent == Intent.BuyCorrection)
				{
					safeResult = processCorrCheckMethod(check, processMarking);
				}
				else
				{
					safeResult = processCheckMethod(check, processMarking);
				}
			}
			catch (KKMException ex)
			{
				LoggerHelper($"Формирование чека: ошибка {ex.ErrorCode} ({ex.ErrorDecription})", true);
				safeResult = ex.ErrorCode;
			}

			// The session status is refreshed from `ECRMode` after both success and a caught
			// error. Any mode other than these three leaves `SessionStatus` unchanged, but the
			// event is still raised.
			var ecrMode = driver.ECRMode;

			if (ecrMode == (int)ShtrihKkmMode.CLOSED_SESSION)
				SessionStatus = KkmSessionStatus.Closed;
			else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
				SessionStatus = KkmSessionStatus.Expired;
			else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION)
				SessionStatus = KkmSessionStatus.Opened;

			InvokeSessionStatusEvent();

			return safeResult;
		}

		private int PrintCheckFFD_1_0_5(Check check, bool processMarking = true)
		{
			ReflectionHelper();
			LoggerHelper("Открытие чека ФФД 1.05");

			// The shared per-rate tax totals are copied, so adding this receipt's VAT amounts does
			// not change `taxValueSumDicttionary` itself.
			var taxValueSummDifferenceDictionary = new Dictionary<int, decimal>(taxValueSumDicttionary);

			SetCheckPrintMode(check);
			SetCheckType(check);

			driver.Password = SysadminPassword;
			driver.OpenCheck();
			ProcessError();

			LoggerHelper("Чек открыт");

			LoggerHelper("Регистрация позиций");
			foreach (var position in check.Positions)
			{
				LoggerHelper($"Позиция: {check.Positions.IndexOf(position)}");

				// The password and operation type are set again for each position, before its
				// fields are loaded into `driver`.
				driver.Password = SysadminPassword;
				SetCheckTypeOperation(check);

				string name = position.Name;

				// A name longer than `ProductNameLengthFfd105` is cut to that length for the
				// device. The log still shows the full name.
				if (name.Length > KkmConstants.ProductNameLengthFfd105)
				{
					LoggerHelper($"Ограничиваем длину наименования позиции по требованиям ФФД до {KkmConstants.ProductNameLengthFfd105} символов");
					name = name.Substring(0, KkmConstants.ProductNameLengthFfd105);
				}

				driver.StringForPrinting = name;

				driver.CarryStrings = true;

				LoggerHelper($"\tНаименование: {position.Name}");

				driver.Price = position.Price;
				LoggerHelper($"\tЦена: {position.Price}");

				driver.Quantity = (double)position.Quantity;
				LoggerHelper($"\tКоличество: {position.Quantity}");

				driver.Summ1Enabled = true;
				driver.Summ1 = position.Total;
				LoggerHelper($"\tСумма: {position.Total}");

				SetPositionDepartment(position);

				driver.TaxValueEnabled = false;
				if (position.Vat != null)
				{
					var tax = GetTaxPosition(position);
					driver.Tax1 = tax;
					LoggerHelper($"\tСтавка НДС: {position.Vat.Number}");

					driver.TaxValue = position.Vat.Sum;
					LoggerHelper($"\tСумма НДС: {(double)position.Vat.Sum}");

					// The VAT sum for each position is added to the copy under the tax number that
					// `GetTaxPosition` returns. `SetTaxSumms` later sends these totals.
					taxValueSummDifferenceDictionary[tax] += position.Vat.Sum;
				}

				// A calculation method left at the enum default is replaced with `FullPayment`,
				// and this value is written back to the position object.
				position.CalculationMethod = position.CalculationMethod == default(PositionPaymentMode) ? PositionPaymentMode.FullPayment : position.CalculationMethod;

				driver.PaymentTypeSign = (int)position.CalculationMethod;
				LoggerHelper($"\tПризнак способа расчета: {position.CalculationMethod.ToDescription()}");

				position.CalculationSubject = position.CalculationSubject == default(PositionItemType) ? PositionItemType.Product : position.CalculationSubject;

				driver.PaymentItemSign = (int)position.CalculationSubject;
				LoggerHelper($"\tПризнак предмета расчета: {position.CalculationSubject.ToDescription()}");

				// `FNOperation` registers the position. The tags sent below with
				// `FNSendTagOperation` come after it and belong to this position.
				driver.FNOperation();
				ProcessError();

				if (position.MeasurementUnit != null)
				{
					LoggerHelper($"Единица измерения предмета расчета: {position.MeasurementUnit.GetPrintValue()}");

					driver.TagNumber = 1197;
					driver.TagType = TagTypeString;
					driver.TagValueStr = position.MeasurementUnit.GetPrintValue();

					driver.FNSendTagOperation();
					ProcessError();
				}

				if (position.AgentInfo != null)
				{
					LoggerHelper($"Признак агента по предмету расчета");

					driver.TagNumber = 1222;
					driver.TagType = TagTypeByte;
					driver.TagValueInt = (int)position.AgentInfo.Type;
					LoggerHelper($"\tПризнак агента по предмету расчета: {position.AgentInfo.Type.ToDescription()}");

					driver.FNSendTagOperation();
					ProcessError();

					SetAgentInfo(position.AgentInfo, true);
				}

				if (position.SupplierInfo != null)
				{
					LoggerHelper($"Данные поставщика");
					if (!string.IsNullOrEmpty(position.SupplierInfo.INN))
					{
						LoggerHelper($"ИНН поставщика");
						driver.TagNumber = 1226;
						driver.TagType = TagTypeString;
						driver.TagValueStr = position.SupplierInfo.INN;
						LoggerHelper($"\tИНН поставщика: {position.SupplierInfo.INN}");
						driver.FNSendTagOperation();
						ProcessError();
					}

					SetSupplierInfo(position.SupplierInfo);
				}

				if (!string.IsNullOrWhiteSpace(position.CountryOfOrigin))
				{
					driver.TagNumber = 1230;
					driver.TagType = TagTypeString;
					driver.TagValueStr = position.CountryOfOrigin;
					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"\tЦифровой код страны происхождения товара: {position.CountryOfOrigin}");
				}

				if (!string.IsNullOrWhiteSpace(position.CustomsDeclaration))
				{
					driver.TagNumber = 1231;
					driver.TagType = TagTypeString;
					driver.TagValueStr = position.CustomsDeclaration;
					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"\tРегистрационный номер таможенной декларации: {position.CustomsDeclaration}");
				}

				if (position.ExciseAmount != 0)
				{
					// The excise amount is turned into whole hundredths and written as a
					// little-endian int into a zero-filled 6-byte buffer. For example, 12.34 gives
					// 1234, which is stored as bytes D2 04 00 00, followed by two zero bytes.
					var converter = new MiscUtil.Conversion.LittleEndianBitConverter();
					var list = new List<byte[]>
					{
						converter.GetBytes((int)(position.ExciseAmount * 100))
					};

					var data = new byte[6];
					var idx = 0;
					foreach (var t in list)
					{
						Buffer.BlockCopy(t, 0, data, idx, t.Length);
						idx = t.Length;
					}

					// Windows-1251 is a single-byte code page, so each byte becomes one character
					// in the string passed as `TagValueBin`. The length of 6 matches the buffer.
					var encoding = Encoding.GetEncoding("windows-1251");
					var str = encoding.GetString(data);

					driver.TagNumber = 1229;
					driver.TagType = TagTypeVLN;
					driver.TagValueBin = str;
					driver.TagValueLength = 6;

					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"\tСумма акциза, включенная в стоимость предмета расчета: {position.ExciseAmount}");
				}

				// A discount is only printed as a text line built by `DiscountLine`. It is not
				// sent as a fiscal tag.
				if (position.Discount != 0)
				{
					driver.StringForPrinting = DiscountLine(position.Discount);
					driver.PrintString();
					ProcessError();

					LoggerHelper($"\tРазмер скидки: {position.Discount}");
				}

				SetAdditionalUserData(position);
				LoggerHelper("Позиция зарегистрирована");
			}

			// The receipt-level details are written after all positions have been registered and
			// before payments and taxes.
			SetCashier(check);
			SetSenderEmail(check);
			SetPaymentAddress(check);
			SetBuyerAddress(check);
			SetClient_FFD105(check);
			SetAdditionalCheckProps(check);
			SetAdditionalUserProps(check);
			SetSignOfCalculationOnInternet(check);
			SetCashlessPaymentsCheck(check);

			if (check.AgentInfo != null)
			{
				LoggerHelper($"Признак агента");
				LoggerHelper($"\tПризнак агента: {check.AgentInfo.Type.ToDescription()}");
				SetTagValue(1057, (int)check.AgentInfo.Type, false, typeof(byte));
				SetAgentInfo(check.AgentInfo, false);
			}

			if (check.SupplierInfo != null)
			{
				LoggerHelper($"Запись данных поставщика");
				if (check.SupplierInfo.Phones != null)
				{
					LoggerHelper("Телефоны поставщика");
					SetPhoneInTag(1171, check.SupplierInfo.Phones);
				}
			}

			// Payments, then the accumulated tax totals, then the tax system are set on `driver`
			// before the close command.
			driver.Password = SysadminPassword;
			SetPaymentsCheck(check);
			SetTaxSumms(taxValueSummDifferenceDictionary);
			SetTaxVariant(check);

			LoggerHelper("Закрытие чека ФФД 1.05");

			// `StringForPrinting` still holds the last position name or discount line, so it is
			// cleared before the receipt is closed.
			driver.StringForPrinting = string.Empty;
			driver.AddTaxesEnabled = true;

			// After closing, `WaitingAdvancedMode` and `AfterFnOperationStateCheck` run before 0
			// is returned.
			driver.FNCloseCheckEx();
			ProcessError();
			WaitingAdvancedMode();
			AfterFnOperationStateCheck();
			LoggerHelper("Чек закрыт");
			return 0;
		}

		/// <summary>
		/// Catches its own `KKMException` and returns the error code. This means `ProcessCheck`
		/// receives the code as a return value, not through its catch block, and still refreshes
		/// the session status.
		/// </summary>
		private int PrintCorrectionCheckFFD_1_0_5(Check check, bool processMarking = true)
		{
			ReflectionHelper();
			LoggerHelper($"Открытие чека коррекции ФФД 1.05");

			try
			{
				driver.Password = SysadminPassword;
				driver.FNBeginCorrectionReceipt();
				ProcessError();

				SetCashier(check);
				SetBuyerAddress(check);
				SetPaymentAddress(check);
				SetAdditionalUserProps(check);
				SetSignOfCalculationOnInternet(check);

				LoggerHelper($"Основание для коррекции");
				LoggerHelper($"\tДата документа основания коррекции: {check.Correction.CorrectionDate}");
				// Tag 1178 is always written from `CorrectionDate`. Tag 1179 is written only for a
				// forced correction that has a non-blank document number.
				SetTagValue(1178, check.Correction.CorrectionDate, false, typeof(DateTime));

				if (check.Correction.CorrectionType == CorrectionType.Forced && !string.IsNullOrWhiteSpace(check.Correction.CorrectionDocument))
				{
					LoggerHelper($"\tНомер предписания налогового органа: {check.Correction.CorrectionDocument}");
					SetTagValue(1179, check.Correction.CorrectionDocument, false, null);
				}

				SetPaymentsReceiptCorrectionCheck_FFD105(check);

				LoggerHelper($"Тип коррекции");
				driver.CorrectionType = (int)check.Correction.CorrectionType;
				LoggerHelper($"\t {check.Correction.CorrectionType.ToDescription()}");

				LoggerHelper($"Признак расчета");

				// `SellCorrection` sets the Receipt sign and `BuyCorrection` sets the Expense
				// sign. For any other intent, `CalculationSign` is left as it was.
				if (check.Intent == Intent.SellCorrection)
				{
					driver.CalculationSign = (int)CorrectionCalculationSign.Receipt;
				}

				if (check.Intent == Intent.BuyCorrection)
				{
					driver.CalculationSign = (int)CorrectionCalculationSign.Expense;
				}

				LoggerHelper($"\t {((CorrectionCalculationSign)check.Intent).ToDescription()}");
				SetTaxVariant(check);
				SetReceiptCorrectionTax_FFD105(check);

				LoggerHelper("Закрытие чека коррекции ФФД 1.0.5");

				driver.AddTaxesEnabled = true;

				// The correction receipt is built only after the correction type, calculation
				// sign, tax system and correction tax have all been set on `driver`.
				driver.FNBuildCorrectionReceipt2();
				ProcessError();
				WaitingAdvancedMode();
				AfterFnOperationStateCheck();
				LoggerHelper("Чек закрыт");
				return 0;
			}
			catch (KKMException e)
			{
				LoggerHelper($"Ошибка при печати чека коррекции: {e.ErrorDecription} ({e.ErrorCode})", true);
				return e.ErrorCode;
			}
		}
	}
}
