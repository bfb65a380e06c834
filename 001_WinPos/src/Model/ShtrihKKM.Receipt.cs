/*
 * Builds receipts on the fiscal device through the shared driver object: each step loads driver
 * properties such as Password, TagNumber, TagType and tag values, calls one driver method, then
 * calls ProcessError. ProcessCheck reads the tax mode, chooses a receipt or correction printer by
 * the fiscal data format version, and maps the device mode to SessionStatus afterwards. Composite
 * tags are built as FNBeginSTLVTag, then the nested tags, then the composite number set again,
 * then FNSendSTLVTag. Marking codes are checked with a TLV buffer built from quantity tags, and
 * the time zone is written to a device table chosen by firmware version.
 */
using Atol.Drivers10.Fptr;
using MiscUtil.Conversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using WinPos.Helpers;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
	{
		#region Операционный реквизит чека

		/// <summary>
		/// Sends tag 1270 with its nested tags 1271, 1273 and 1272, each only when its field is
		/// non-empty. A null object sends nothing, while a non-null one with all fields empty still
		/// begins and sends 1270 with no nested tags.
		/// </summary>
		private void SetOperatingCheckProps(Check check)
		{
			if (check.OperatingCheckProps == null)
			{
				return;
			}

			LoggerHelper("Операционный реквизит чека", false);
			driver.TagNumber = 1270;
			driver.FNBeginSTLVTag();
			ProcessError();

			if (!string.IsNullOrEmpty(check.OperatingCheckProps.Name))
			{
				LoggerHelper("	Идентификатор операции: " + check.OperatingCheckProps.Name, false);
				SetTagValue(1271, check.OperatingCheckProps.Name, true, typeof(byte));
			}

			if (!string.IsNullOrEmpty(check.OperatingCheckProps.TimeStamp))
			{
				LoggerHelper("	Дата, время операции: " + check.OperatingCheckProps.TimeStamp, false);
				SetTagValue(1273, check.OperatingCheckProps.TimeStamp, true, null);
			}

			if (!string.IsNullOrEmpty(check.OperatingCheckProps.Value))
			{
				LoggerHelper("	Дата, время операции: " + check.OperatingCheckProps.Value, false);
				SetTagValue(1272, check.OperatingCheckProps.Value, true, null);
			}

			// The nested tags changed TagNumber, so the composite's own number is set again.
			driver.TagNumber = 1270;
			driver.FNSendSTLVTag();
			ProcessError();
		}

		#endregion

		#region Отраслевой реквизит чека

		/// <summary>
		/// Puts every entry of the list into one tag 1261; for each entry the nested tags go in the
		/// order 1263, 1262, 1264, 1265, skipping empty fields. Two entries therefore yield up to
		/// eight nested tags under a single composite, not two composites.
		/// </summary>
		private void SetSectoralCheckProps(Check check)
		{
			if (check.SectoralCheckProps == null)
			{
				return;
			}

			LoggerHelper("Отраслевой реквизит чека", false);
			driver.TagNumber = 1261;
			driver.FNBeginSTLVTag();
			ProcessError();

			foreach (SectoralCheckProps sectoralCheckProps in check.SectoralCheckProps)
			{
				if (!string.IsNullOrEmpty(sectoralCheckProps.Date))
				{
					LoggerHelper("	Дата документа основания: " + sectoralCheckProps.Date, false);
					SetTagValue(1263, sectoralCheckProps.Date, true, null);
				}

				if (!string.IsNullOrEmpty(sectoralCheckProps.FederalId))
				{
					LoggerHelper("	Идентификатор ФОИВ: " + sectoralCheckProps.FederalId, false);
					SetTagValue(1262, sectoralCheckProps.FederalId, true, null);
				}

				if (!string.IsNullOrEmpty(sectoralCheckProps.Number))
				{
					LoggerHelper("	Номер документа основания: " + sectoralCheckProps.Number, false);
					SetTagValue(1264, sectoralCheckProps.Number, true, null);
				}

				if (!string.IsNullOrEmpty(sectoralCheckProps.Value))
				{
					LoggerHelper("	Значение отраслевого реквизита: " + sectoralCheckProps.Value, false);
					SetTagValue(1265, sectoralCheckProps.Value, true, null);
				}
			}

			// The nested tags changed TagNumber, so the composite's own number is set again.
			driver.TagNumber = 1261;
			driver.FNSendSTLVTag();
			ProcessError();
		}

		#endregion

		#region Отраслевой реквизит предмета расчета

		/// <summary>
		/// Same field-to-tag mapping as the check-level version, but each value goes out on its own
		/// through SetOperationTagValue, with no composite begun or sent here.
		/// </summary>
		private void SetSectoralItemProps(Position position)
		{
			if (position.SectoralItemProps == null)
			{
				return;
			}

			LoggerHelper("Отраслевой реквизит предмета расчета", false);
			foreach (SectoralCheckProps sectoralItemProps in position.SectoralItemProps)
			{
				if (!string.IsNullOrEmpty(sectoralItemProps.Date))
				{
					LoggerHelper("	Дата документа основания: " + sectoralItemProps.Date, false);
					SetOperationTagValue(1263, sectoralItemProps.Date);
				}

				if (!string.IsNullOrEmpty(sectoralItemProps.FederalId))
				{
					LoggerHelper("	Идентификатор ФОИВ: " + sectoralItemProps.FederalId, false);
					SetOperationTagValue(1262, sectoralItemProps.FederalId);
				}

				if (!string.IsNullOrEmpty(sectoralItemProps.Number))
				{
					LoggerHelper("	Номер документа основания: " + sectoralItemProps.Number, false);
					SetOperationTagValue(1264, sectoralItemProps.Number);
				}

				if (!string.IsNullOrEmpty(sectoralItemProps.Value))
				{
					LoggerHelper("	Значение отраслевого реквизита: " + sectoralItemProps.Value, false);
					SetOperationTagValue(1265, sectoralItemProps.Value);
				}
			}
		}

		#endregion

		#region Сведения о покупателе

		private void SetSalesNotice(Check check)
		{
			if (check.Client == null)
			{
				return;
			}

			// SetBuyerAddress runs before any other test, so it is reached for every non-null
			// client even when the buyer composite is then skipped.
			SetBuyerAddress(check);

			// Skips tag 1256 when all client properties except Email and Phone are null or empty,
			// so a client with only Phone set gets just the buyer address step. The cast to string
			// assumes every other public property of the client type is a string.
			if (check.Client.GetType().GetProperties()
				.Where(pi => !new List<string> { "Email", "Phone" }.Contains(pi.Name))
				.Select(pi => (string)pi.GetValue(check.Client))
				.All(value => string.IsNullOrEmpty(value)))
			{
				return;
			}

			LoggerHelper("Сведения о покупателе (клиенте)", false);
			// Composite 1256 is sent under the system administrator password, and this method does
			// not set the password back.
			driver.Password = SysadminPassword;
			driver.TagNumber = 1256;
			driver.FNBeginSTLVTag();
			ProcessError();

			if (!string.IsNullOrEmpty(check.Client.Name))
			{
				LoggerHelper("	Покупатель (клиент): " + check.Client.Name, false);
				SetTagValue(1227, check.Client.Name, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Inn))
			{
				LoggerHelper("	ИНН покупателя (клиента): " + check.Client.Inn, false);
				SetTagValue(1228, check.Client.Inn, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Birthdate))
			{
				LoggerHelper("	Дата рождения покупателя (клиента): " + check.Client.Birthdate, false);
				SetTagValue(1243, check.Client.Birthdate, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Citizenship))
			{
				LoggerHelper("	Гражданство: " + check.Client.Citizenship, false);
				SetTagValue(1244, check.Client.Citizenship, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.DocumentCode))
			{
				LoggerHelper("	Код вида документа, удостоверяющего личность: " + check.Client.DocumentCode, false);
				SetTagValue(1245, check.Client.DocumentCode, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.DocumentData))
			{
				LoggerHelper("	Данные документа, удостоверяющего личность: " + check.Client.DocumentData, false);
				SetTagValue(1246, check.Client.DocumentData, true, null);
			}

			if (!string.IsNullOrEmpty(check.Client.Address))
			{
				LoggerHelper("	Адрес покупателя (клиента): " + check.Client.Address, false);
				SetTagValue(1254, check.Client.Address, true, null);
			}

			// Tag 1256 is named again before sending because the nested SetTagValue calls load
			// their own tag numbers.
			driver.TagNumber = 1256;
			driver.FNSendSTLVTag();
			ProcessError();
		}
		#endregion

		/// <summary>
		/// Splits codeString at each case-insensitive match of specialSymbol and joins the pieces
		/// with char 29, the ASCII group separator; the pieces keep their original casing. Example:
		/// "ab&lt;GS&gt;cd" with "&lt;gs&gt;" finds a match at 2, the bounds become [0, 2, 8], the
		/// pieces are "ab" and "cd", and the result is "ab", char 29, "cd". A string with no match
		/// comes back unchanged.
		/// </summary>
		private string ReplaceSpecialSymbol(string codeString, string specialSymbol)
		{
			List<int> specialSymbolIndexes = new List<int>();
			List<string> substrings = new List<string>();
			string codeStringLowerCase = codeString.ToLower();

			int index = 0;
			while (true)
			{
				index = codeStringLowerCase.IndexOf(specialSymbol.ToLower(), index);

				if (index == -1)
				{
					break;
				}

				specialSymbolIndexes.Add(index);
				// Searching resumes past the whole match, so overlapping matches are not counted
				// twice.
				index += specialSymbol.Length;
			}

			// Sentinels at 0 and at the length let the loop below cut the text before the first
			// match and after the last one.
			specialSymbolIndexes.Insert(0, 0);
			specialSymbolIndexes.Add(codeStringLowerCase.Length);

			for (int i = 0; i < specialSymbolIndexes.Count - 1; i++)
			{
				// Every piece after the first starts past the matched symbol, so the symbol itself
				// is dropped from the result.
				int start = specialSymbolIndexes[i] + (i > 0 ? specialSymbol.Length : 0);
				int length = specialSymbolIndexes[i + 1] - start;
				substrings.Add(codeString.Substring(start, length));
			}

			StringBuilder result = new StringBuilder();
			for (int i = 0; i < substrings.Count; i++)
			{
				result.Append(substrings[i]);

				if (i < substrings.Count - 1)
				{
					result.Append((char)29, 1);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Finds anchorString from startIndex and inserts the literal text "&lt;0x1d&gt;" before it
		/// unless the preceding char is already a control character. anchorPosition is updated only
		/// when the anchor is found. An anchor at index 0 has no preceding char and gets no
		/// separator.
		/// </summary>
		private string AddMarkingCodeSeparator(string codeString, string anchorString, int startIndex, ref int anchorPosition)
		{
			var position = codeString.IndexOf(anchorString, startIndex);

			if (position == -1)
			{
				return codeString;
			}

			// After an insertion the anchor moves six characters to the right, so anchorPosition
			// then points at the inserted text rather than at the anchor itself.
			anchorPosition = position;

			if (position > 0 && !Char.IsControl(codeString[position - 1]))
			{
				codeString = codeString.Insert(position, "<0x1d>");
			}

			return codeString;
		}

		/// <summary>
		/// Runs the device check of one marking code and returns (local check result equals 1,
		/// local error equals 0). Only the three planned statuses in the switch get a TLV buffer
		/// with tags 2108, 1023 and, when markQuantity is set, 1291; any other status sends an
		/// empty buffer. notSentToServer is only logged.
		/// </summary>
		private Tuple<bool, bool> BeginCheckingMarkingCode(PlaningMarkingStatus planingMarkingStatus, decimal posQuantity, Measure measure, MarkCode markCode, MarkQuantity markQuantity, bool notSentToServer = false)
		{
			string tlvValues = string.Empty;
			// The code bytes become spaced hex, so bytes 0x30 0x31 give "30 31", the form
			// BarcodeHex is loaded with below.
			string markingCodeHex = BitConverter.ToString(markCode.GetMarkingCode()).Replace("-", " ");
			LoggerHelper("	КМ (тег 2000): " + markingCodeHex);
			LoggerHelper($"	Планируемый статус КМ (тег 2003): {(int)planingMarkingStatus}");
			LoggerHelper($"	Режим обработки кода товара (тег 2102): {0}");
			LoggerHelper($"	Не отправлять запрос на сервер: {notSentToServer} - Не поддерживается в данной версии драйвера");

			switch (planingMarkingStatus)
			{
				case PlaningMarkingStatus.DimensionalProductInRealizationStage: //Товар с нормируемым остатком в стадии реализации
				case PlaningMarkingStatus.PartProductReturned: //Частично реализованный товар возвращен
				case PlaningMarkingStatus.DimensionalProductIsSold: //Штучный товар с нормируемым остатком реализован

					int numberValue = measure.GetNumberValue();
					LoggerHelper("	Мера количества предмета расчета (тег 2108): " + numberValue);

					// Clears the hex buffer so the first GetTagAsTLV result does not carry data
					// from a previous call. Each later tag is appended to tlvValues.
					driver.TLVDataHex = string.Empty;

					driver.TagNumber = 2108;
					driver.TagType = 0;
					driver.TagValueInt = numberValue;

					driver.GetTagAsTLV();
					ProcessError();

					// The first tag assigns tlvValues and the later ones append, so the buffer
					// holds the tags in the order 2108, 1023, 1291.
					tlvValues = driver.TLVDataHex;
					LoggerHelper("	Get_TLVDataHex: " + tlvValues);

					LoggerHelper($"	Количество товара (тег 1023): {posQuantity}");

					driver.TagNumber = 1023;
					driver.TagType = 4;
					driver.TagValueFVLN = posQuantity;
					driver.GetTagAsTLV();
					ProcessError();
					tlvValues += driver.TLVDataHex;
					LoggerHelper("	Get_TLVDataHex: " + tlvValues);

					if (markQuantity != null)
					{
						LoggerHelper("	Дробное количество товара (тег 1291):");
						driver.TagNumber = 1291;
						// Numerator 1293 and denominator 1294 are added as nested tags of 1291,
						// then TagNumber is set back to 1291 so GetTagAsTLV returns the whole
						// composite.
						driver.FNBeginSTLVTag();

						LoggerHelper($"		Числитель: {markQuantity.Numerator}");
						driver.TagNumber = 1293;
						driver.TagType = 3;
						driver.TagValueVLN = markQuantity.Numerator.ToString();
						driver.FNAddTag();
						ProcessError();

						LoggerHelper($"		Знаменатель: {markQuantity.Denominator}");
						driver.TagNumber = 1294;
						driver.TagType = 3;
						driver.TagValueVLN = markQuantity.Denominator.ToString();
						driver.FNAddTag();
						ProcessError();

						driver.TagNumber = 1291;
						driver.GetTagAsTLV();
						ProcessError();
						tlvValues += driver.TLVDataHex;
						LoggerHelper("	Get_TLVDataHex: " + tlvValues);
					}

					break;
			}
			// These four properties are the inputs FNCheckItemBarcode reads; CheckItemMode 0
			// matches the mode 0 logged for tag 2102.
			driver.ItemStatus = (int)planingMarkingStatus;
			driver.TLVDataHex = tlvValues;
			driver.BarcodeHex = markingCodeHex;
			driver.CheckItemMode = 0;

			driver.FNCheckItemBarcode();
			ProcessError();
			LoggerHelper("Результат проверки КМ:");
			LoggerHelper($"	Статус локальной проверки: {driver.CheckItemLocalResult}");
			LoggerHelper($"	Причина ошибки локальной проверки: {driver.CheckItemLocalError}");
			LoggerHelper($"	Распознанный тип КМ, (Тег 2100): {driver.MarkingType2}");
			LoggerHelper($"	Код ответа ФН на команду онлайн-проверки: {driver.KMServerErrorCode}");
			LoggerHelper($"	Результат проверки КМ. (Тег 2106): {driver.KMServerCheckingStatus}");
			LoggerHelper("	TLV реквизитов ответа сервера в виде HEX строки: " + driver.TLVDataHex);

			// The second item is true only when the local check reported error 0. Neither item
			// reflects KMServerCheckingStatus, which is only logged.
			var isChecked = driver.CheckItemLocalResult == 1;
			var isControlled = driver.CheckItemLocalError == 0;

			return Tuple.Create(isChecked, isControlled);
		}

		#region Часовой пояс

		/// <summary>
		/// Writes check.TimeZone into the device table that holds the time zone. The table and
		/// field depend on the firmware version read by GetECRStatus: "C.3" uses TableFiscalStorage
		/// and TableFiscalization, "T.3" uses field 63 of TableRegionalSettings, and any other
		/// version logs and returns without writing.
		/// </summary>
		private void SetTimeZone(Check check)
		{
			driver.Password = SysadminPassword;
			driver.GetECRStatus();
			ProcessError();
			int tableNumber;
			int fieldNumber;
			switch (driver.ECRSoftVersion)
			{
				case "C.3":
					tableNumber = TableFiscalStorage;
					fieldNumber = TableFiscalization;
					break;
				case "T.3":
					tableNumber = TableRegionalSettings;
					fieldNumber = 63;
					break;
				default:
					LoggerHelper("Версия прошивки ККТ не поддерживает изменение часовой зоны", true);
					return;

			}

			driver.Password = SysadminPassword;
			driver.TableNumber = tableNumber;
			driver.FieldNumber = fieldNumber;
			// GetFieldStruct probes that the field exists. Its error is checked directly instead
			// of through ProcessError, so a missing field only logs and returns.
			driver.GetFieldStruct();
			if (driver.ErrorCode != 0)
			{
				LoggerHelper($"Поле '(Rus) часовая зона' в таблице {tableNumber} не найдено", true);
				return;
			}

			LoggerHelper("Текущая часовая зона");
			int currentTimeZone = this.ReadTableDataInt(tableNumber, fieldNumber);
			LoggerHelper($"	Часовая зона: {currentTimeZone}");

			// The current zone is read for the log only; a TimeZone of zero or below leaves the
			// device setting unchanged.
			if (check.TimeZone > 0)
			{
				LoggerHelper("Записываем переданную часовую зону");
				LoggerHelper($"	Часовая зона: {check.TimeZone}");

				WriteTableDataInt(tableNumber, fieldNumber, check.TimeZone);
			}

		}
		#endregion

		#region Печать документов
		/// <summary>
		/// Top-level receipt entry. It returns 0 on success or the KKMException error code caught
		/// here; other exception types, such as the NotImplementedException thrown for older
		/// formats, leave the method. The session status is updated from driver.ECRMode after the
		/// try, on both the success path and the caught-error path.
		/// </summary>
		private int ProcessCheck(Check check, bool checkINN, bool processMarking)
		{
			ReflectionHelper();
			int res = 0;
			try
			{
				LoggerHelper("Формирование чека: старт", false);
				// A non-zero field 14 of the cash type table turns on useCalculatedTax, which
				// PrintCheckFFD_1_0_5 later reads to choose FNCloseCheckEx4.
				useCalculatedTax = Convert.ToBoolean(ReadTableDataInt(TableCashTypeAndMode, 14));
				CheckCurrentStateAndCancelCheck();
				CheckCashChange();
				if (checkINN)
				{
					CheckValidatorHelper.ValidateInn(check, INN);
				}

				// The 1.0.5 printers are defaults, so a version string that matches no case below
				// keeps them.
				DelegateProcessCheck processCheckMethod = PrintCheckFFD_1_0_5;
				DelegateProcessCorrectionCheck processCorrCheckMethod = PrintCorrectionCheckFFD_1_0_5;

				var ffdversion = GetFFDVersion();

				// A "v2" check is accepted only when the device reports FFD 1.2.
				if (ffdversion != "1.2" && check.Version == "v2")
				{
					throw WinPos.Helpers.KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.InvalidCheckVersion);
				}

				UseTaxVat20InsteadOfTaxVat22(check);
				switch (ffdversion)
				{
					case "1.0.5":
						processCheckMethod = PrintCheckFFD_1_0_5;
						processCorrCheckMethod = PrintCorrectionCheckFFD_1_0_5;
						break;
					case "1.1":
						// Under 1.1 the correction delegate keeps its 1.0.5 default, so a
						// BuyCorrection still reaches PrintCorrectionCheckFFD_1_0_5, while a
						// SellCorrection throws here.
						if (check.Intent == Intent.SellCorrection || check.Intent == Intent.SellReturnCorrection)
						{
							throw new NotImplementedException("Чеки коррекции ФФД 1.1 не реализованы в данном релизе");
						}
						processCheckMethod = PrintCheckFFD_1_0_5;
						break;
					case "1.2":
						processCheckMethod = PrintCheckFFD_1_2;
						processCorrCheckMethod = PrintCheckFFD_1_2;
						break;
					case "1.0":
						throw new NotImplementedException("Методы ФФД 1.0 устарели");
				}

				// Only SellCorrection and BuyCorrection go to the correction delegate; every other
				// intent, SellReturnCorrection included, goes to the receipt delegate.
				if (check.Intent == Intent.SellCorrection || check.Intent == Intent.BuyCorrection)
				{
					res = processCorrCheckMethod(check, processMarking);
				}
				else
				{
					res = processCheckMethod(check, processMarking);
				}
			}
			catch (WinPos.Helpers.KKMException ex)
			{
				LoggerHelper($"Формирование чека: ошибка {ex.ErrorCode} ({ex.ErrorDecription})", true);
				res = ex.ErrorCode;
			}

			// ECRMode values other than the three below leave SessionStatus as it was, but the
			// status event is raised either way.
			var ecrMode = driver.ECRMode;
			if (ecrMode == (int)ShtrihKkmMode.CLOSED_SESSION)
			{
				this.SessionStatus = KkmSessionStatus.Closed;
			}
			else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
			{
				this.SessionStatus = KkmSessionStatus.Expired;
			}
			else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION)
			{
				this.SessionStatus = KkmSessionStatus.Opened;
			}

			InvokeSessionStatusEvent();

			return res;
		}

		/// <summary>
		/// Prints one FFD 1.05 receipt. It opens the check, registers each position with
		/// FNOperation and then that position's tags, and adds the check-level details, payments,
		/// tax sums and tax system. It closes with FNCloseCheckEx4 when useCalculatedTax is set and
		/// with FNCloseCheckEx otherwise. It returns 0, and processMarking is not read here.
		/// </summary>
		private int PrintCheckFFD_1_0_5(Check check, bool processMarking = true)
		{
			ReflectionHelper();
			LoggerHelper("Открытие чека ФФД 1.05", false);

			// A per-call copy of the shared template, so VAT sums accumulate for this receipt only
			// and the template itself is not changed.
			var taxValSumm = new Dictionary<int, decimal>(taxValueSumDicttionary);

			driver.Password = 1;
			SetCheckPrintMode(check);
			SetCheckType(check);
			driver.Password = 1;
			driver.OpenCheck();
			ProcessError();
			LoggerHelper("Чек открыт", false);


			LoggerHelper("Регистрация позиций", false);

			foreach (var item in check.Positions)
			{
				LoggerHelper($"Позиция: {check.Positions.IndexOf(item)}");
				driver.Password = 1;
				SetCheckTypeOperation(check);

				string posText = item.Name;
				// Only the printed name is cut to the FFD 1.05 length; the log line below still
				// shows the full name.
				if (posText.Length > KkmConstants.ProductNameLengthFfd105)
				{
					LoggerHelper($"Ограничиваем длину наименования позиции по требованиям ФФД до {KkmConstants.ProductNameLengthFfd105} символов");
					posText = posText.Substring(0, KkmConstants.ProductNameLengthFfd105);
				}
				driver.StringForPrinting = posText;
				driver.CarryStrings = true;
				LoggerHelper($"	Наименование: {item.Name}");

				driver.Price = item.Price;
				LoggerHelper($"	Цена: {item.Price}");

				driver.Quantity = (double)item.Quantity;
				LoggerHelper($"	Количество: {item.Quantity}");

				driver.Summ1Enabled = true;
				driver.Summ1 = item.Total;
				LoggerHelper($"	Сумма: {item.Total}");

				SetPositionDepartment(item);
				driver.TaxValueEnabled = false;
				if (item.Vat != null)
				{
					int taxPosition = GetTaxPosition(item);
					driver.Tax1 = taxPosition;
					LoggerHelper("	Ставка НДС: " + item.Vat.Number);
					driver.TaxValue = item.Vat.Sum;
					LoggerHelper($"	Сумма НДС: {(double)item.Vat.Sum}");
					// GetTaxPosition must return a key already in taxValueSumDicttionary, since +=
					// reads the existing entry first.
					taxValSumm[taxPosition] += item.Vat.Sum;
				}

				// A zero method or subject is replaced by FullPayment or Product, and the new
				// value is written back into the position object.
				item.CalculationMethod = item.CalculationMethod == 0 ? PositionPaymentMode.FullPayment : item.CalculationMethod;
				driver.PaymentTypeSign = (int)item.CalculationMethod;
				LoggerHelper("	Признак способа расчета: " + item.CalculationMethod.ToDescription());

				item.CalculationSubject = item.CalculationSubject == 0 ? PositionItemType.Product : item.CalculationSubject;
				driver.PaymentItemSign = (int)item.CalculationSubject;
				LoggerHelper("	Признак предмета расчета: " + item.CalculationSubject.ToDescription());

				driver.FNOperation();
				ProcessError();

				// The per-item tags from here on are sent with FNSendTagOperation, after
				// FNOperation has registered the position.
				if (item.MeasurementUnit != null)
				{
					LoggerHelper("Единица измерения предмета расчета: " + item.MeasurementUnit.GetPrintValue());
					driver.TagNumber = 1197;
					driver.TagType = 7;
					driver.TagValueStr = item.MeasurementUnit.GetPrintValue();
					driver.FNSendTagOperation();
					ProcessError();
				}

				if (item.AgentInfo != null)
				{
					LoggerHelper("Признак агента по предмету расчета");
					driver.TagNumber = 1222;
					driver.TagType = 0;
					driver.TagValueInt = (int)item.AgentInfo.Type;
					LoggerHelper($"	Признак агента по предмету расчета: {item.AgentInfo.Type.ToDescription()}");
					driver.FNSendTagOperation();
					ProcessError();
					SetAgentInfo(item.AgentInfo, true);
				}

				if (item.SupplierInfo != null)
				{
					LoggerHelper("Данные поставщика");
					if (!string.IsNullOrEmpty(item.SupplierInfo.INN))
					{
						LoggerHelper("ИНН поставщика");
						driver.TagNumber = 1226;
						driver.TagType = 7;
						driver.TagValueStr = item.SupplierInfo.INN;
						LoggerHelper($"	ИНН поставщика: {item.SupplierInfo.INN}");
						driver.FNSendTagOperation();
						ProcessError();
					}
					SetSupplierInfo(item.SupplierInfo);
				}

				if (!string.IsNullOrWhiteSpace(item.CountryOfOrigin))
				{
					driver.TagNumber = 1230;
					driver.TagType = 7;
					driver.TagValueStr = item.CountryOfOrigin;
					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"	Цифровой код страны происхождения товара: {item.CountryOfOrigin}");
				}

				if (!string.IsNullOrWhiteSpace(item.CustomsDeclaration))
				{
					driver.TagNumber = 1231;
					driver.TagType = 7;
					driver.TagValueStr = item.CustomsDeclaration;
					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"	Регистрационный номер таможенной декларации: {item.CustomsDeclaration}");
				}

				if (item.ExciseAmount != decimal.Zero)
				{
					// The excise goes out in hundredths as a 6-byte little-endian value: 12.34
					// becomes 1234, giving the bytes D2 04 00 00 00 00, which windows-1251 turns
					// into a string for TagValueBin. The cast to int drops any fraction below a
					// hundredth.
					var bitConverter = new LittleEndianBitConverter();
					var bufferList = new List<byte[]>(new[] { bitConverter.GetBytes((int)(item.ExciseAmount * 100)) });

					var resultBytes = new byte[6];
					var offset = 0;
					foreach (var bytes in bufferList)
					{
						Buffer.BlockCopy(bytes, 0, resultBytes, offset, bytes.Length);
						offset = bytes.Length;
					}

					var exciseAmount = Encoding.GetEncoding("windows-1251").GetString(resultBytes);

					driver.TagNumber = 1229;
					driver.TagType = 3;
					driver.TagValueBin = exciseAmount;
					driver.TagValueLength = 6;
					driver.FNSendTagOperation();
					ProcessError();
					LoggerHelper($"	Сумма акциза, включенная в стоимость предмета расчета: {item.ExciseAmount}");
				}

				if (item.Discount != decimal.Zero)
				{
					// The discount is only printed as a text line; it does not change the Price or
					// Summ1 sent for the position.
					driver.StringForPrinting = DiscountLine(item.Discount);
					driver.PrintString();
					ProcessError();
					LoggerHelper($"	Размер скидки: {item.Discount}");
				}

				SetAdditionalUserData(item);
				LoggerHelper("Позиция зарегистрирована", false);
			}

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
				LoggerHelper("Признак агента");
				LoggerHelper("	Признак агента: " + check.AgentInfo.Type.ToDescription());
				SetTagValue(1057, (int)check.AgentInfo.Type, false, typeof(byte));
				SetAgentInfo(check.AgentInfo, false);
			}

			if (check.SupplierInfo != null)
			{
				LoggerHelper("Запись данных поставщика");
				if (check.SupplierInfo.Phones != null)
				{
					LoggerHelper("Телефоны поставщика");
					SetPhoneInTag(1171, check.SupplierInfo.Phones);
				}
			}
			driver.Password = 1;
			SetPaymentsCheck(check);

			// taxValSumm now holds the template values plus every position's VAT sum.
			SetTaxSumms(taxValSumm);
			SetTaxVariant(check);

			LoggerHelper("Закрытие чека ФФД 1.05", false);
			driver.StringForPrinting = string.Empty;
			if (useCalculatedTax)
			{
				driver.FNCloseCheckEx4();

			}
			else
			{
				driver.FNCloseCheckEx();
			}
			ProcessError();
			WaitingAdvancedMode();
			AfterFnOperationStateCheck();
			LoggerHelper("Чек закрыт", false);

			return 0;
		}

		/// <summary>
		/// Prints an FFD 1.05 correction receipt under the system administrator password. The steps
		/// are FNBeginCorrectionReceipt, the check details, base document tag 1178, and tag 1179
		/// for forced corrections with a document number. Then come payments, correction type,
		/// calculation sign, tax system and tax, and FNBuildCorrectionReceipt4 closes it. It
		/// catches KKMException itself and returns the error code, so ProcessCheck's catch does not
		/// see those errors. Password goes back to 1 on both paths.
		/// </summary>
		private int PrintCorrectionCheckFFD_1_0_5(Check check, bool processMarking = true)
		{
			ReflectionHelper();
			LoggerHelper("Открытие чека коррекции ФФД 1.05", false);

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
				SetCashlessPaymentsCheck(check);

				LoggerHelper("Основание для коррекции");
				LoggerHelper($"	Дата документа основания коррекции: {check.Correction.CorrectionDate}");
				SetTagValue(1178, check.Correction.CorrectionDate, false, typeof(DateTime));

				if (check.Correction.CorrectionType == CorrectionType.Forced && !string.IsNullOrWhiteSpace(check.Correction.CorrectionDocument))
				{
					LoggerHelper($"	Номер предписания налогового органа: {check.Correction.CorrectionDocument}");
					SetTagValue(1179, check.Correction.CorrectionDocument, false, null);
				}

				SetPaymentsReceiptCorrectionCheck_FFD105(check);

				LoggerHelper("Тип коррекции");
				driver.CorrectionType = (int)check.Correction.CorrectionType;
				LoggerHelper("	 " + check.Correction.CorrectionType.ToDescription());

				LoggerHelper("Признак расчета");
				// SellCorrection maps to Receipt and BuyCorrection to Expense; any other intent
				// leaves CalculationSign as the driver already held it.
				if (check.Intent == Intent.SellCorrection)
				{
					driver.CalculationSign = (int)CorrectionCalculationSign.Receipt;
				}
				if (check.Intent == Intent.BuyCorrection)
				{
					driver.CalculationSign = (int)CorrectionCalculationSign.Expense;
				}

				LoggerHelper("	 " + ((CorrectionCalculationSign)check.Intent).ToDescription());

				SetTaxVariant(check);

				SetReceiptCorrectionTax_FFD105(check);

				LoggerHelper("Закрытие чека коррекции ФФД 1.0.5");
				driver.FNBuildCorrectionReceipt4();

				ProcessError();
				WaitingAdvancedMode();
				AfterFnOperationStateCheck();
				LoggerHelper("Чек закрыт", false);

				driver.Password = 1;


				return 0;

			}
			catch (WinPos.Helpers.KKMException e)
			{
				driver.Password = 1;
				LoggerHelper($"Ошибка при печати чека коррекции: {e.ErrorDecription} ({e.ErrorCode})", true);
				return e.ErrorCode;
			}
		}
		#endregion
	}
}
