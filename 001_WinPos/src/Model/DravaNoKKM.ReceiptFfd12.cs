/*
 * Drives a fiscal cash register through the KKTDrvLib driver object for three operations: printing
 * an FFD 1.2 receipt, reading register parameters and opening a shift. Most steps set properties
 * on the shared driver, call one driver method, then call ProcessError, so each call depends on
 * the properties set just before it and on values left over from earlier calls. Receipt printing
 * runs in a fixed order: marking codes are checked and accepted, the receipt is opened, each
 * position is registered with its tags, then check-level details, payments and tax totals are sent
 * and the receipt is closed. The two RPC methods return anonymous or expando objects built from
 * driver and table reads.
 */
using KKTDrvLib;
using MiscUtil.Conversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using WinPos.Helpers;
using static WinPos.Helpers.KKMException;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	/// <summary>
	/// Драйвер для ККМ ФФД 1.2
	/// </summary>
	partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
	{
		#region методы

		#region печать чека ФФД 1.2 (1.05)

		/// <summary>
		///  Открытие чека и передача его на печать
		/// </summary>
		/// <param name="check">Чек для печати</param>
		/// <returns>При успешном завершении 0</returns>
		private int PrintCheckFFD_1_2(Check check, bool processMarking = true)
		{
			ReflectionHelper();

			// Проверяем. Если есть маркированные позиции, то сначала отправляем на проверку их.
			if (processMarking && check.Positions.Where(x => x.MarkCode != null).Count() != 0)
			{
				// The marking buffer is cleared once, before any code is checked, and only when
				// marking is processed and at least one position carries a mark code.
				driver.Password = SysadminPassword;
				driver.FNMarkingClearBuffer();
				ProcessError();
			}
			foreach (var position in check.Positions)
			{
				// Wholesale positions skip the server check and acceptance here, but their marking
				// properties are still sent after registration below.
				if (!position.Wholesale && processMarking && position.MarkCode != null)
				{
					LoggerHelper("Начало проверки КМ");

					if (position.MeasurementUnit == null)
					{
						// BeginCheckingMarkingCode takes the unit, so a missing unit is replaced
						// with Measure(0) first; this also changes the caller's position object.
						position.MeasurementUnit = new Measure(0);
					}

					driver.Password = SysadminPassword;
					// Проверка маркировки товара
					BeginCheckingMarkingCode(position.PlannedStatus, position.Quantity, position.MeasurementUnit, position.MarkCode, position.MarkQuantity);
					// The driver status and planned status are stored on the position's mark code,
					// so the caller can read the check result afterwards.
					position.MarkCode.ValidationResult = (uint)driver.KMServerCheckingStatus;
					position.MarkCode.PlaningMarkingStatus = (int)position.PlannedStatus;
					bool checkingStatusIsValid = MarkingCodeParser.IsMarkingCodeValid(driver.KMServerCheckingStatus);
					var checkingStatusMessage = MarkingCodeParser.GetMarkingCodeStatusDescription(driver.KMServerCheckingStatus);
					LoggerHelper($"Статус проверки маркировки: {checkingStatusMessage}");

					// An invalid code only stops the receipt when RaiseErrorOnInvalidMarking is
					// set; otherwise the code is still accepted and sold.
					if (!checkingStatusIsValid && RaiseErrorOnInvalidMarking)
					{
						throw KKMExceptionExtension.FromCode((int)KkmCustomError.MarkingIsNotVald);
					}
					// Подтверждаем реализацию с кодом маркировки
					LoggerHelper("Подтверждение реализации товара с указанным КМ");
					driver.Password = SysadminPassword;
					driver.FNAcceptMakringCode();
					ProcessError();
					LoggerHelper($"	Результат подтверждения КМ. (Тег 2106): {driver.KMServerCheckingStatus}");
					LoggerHelper("Конец проверки КМ");
				}
			}
			//Сумма НДС по позициям
			var taxValueSumDicttionaryLocal = new Dictionary<int, decimal>(taxValueSumDicttionary);

			LoggerHelper("Открытие чека ФФД 1.2");
			SetCheckPrintMode(check);
			SetCheckType(check);
			driver.Password = SysadminPassword;
			// A correction receipt is opened with a different driver call and gets its correction
			// details only after it is open; ProcessError then covers whichever open was used.
			if (check.Correction != null)
			{
				driver.FNOpenCheckCorrection();
				LoggerHelper("Чек коррекции открыт");
				SetCorrectionInfo(check);
			}
			else
			{
				driver.OpenCheck();
				LoggerHelper("Чек открыт");
			}
			ProcessError();

			LoggerHelper("Регистрация позиций");

			foreach (var position in check.Positions)
			{
				LoggerHelper($"Позиция: {check.Positions.IndexOf(position)}");
				// Наименование предмета расчета
				driver.Password = SysadminPassword;
				// The operation type is set again for each position, before the driver properties
				// for that position.
				SetCheckTypeOperation(check);
				string positionName = position.Name;
				// Names longer than KkmConstants.ProductNameLengthFfd105 keep only their first
				// characters up to that length.
				if (positionName.Length > KkmConstants.ProductNameLengthFfd105)
				{
					LoggerHelper("Ограничиваем длину наименования позиции по требованиям ФФД 1.05 до 128 символов");
					positionName = positionName.Substring(0, KkmConstants.ProductNameLengthFfd105);
				}
				driver.StringForPrinting = positionName;
				driver.CarryStrings = true;
				LoggerHelper($"	Наименование: {positionName}");
				// Цена за единицу
				driver.Price = position.Price;
				LoggerHelper($"	Цена: {position.Price}");
				// Количество
				driver.Quantity = (double)position.Quantity;
				LoggerHelper($"	Количество: {position.Quantity}");
				// Стоимость
				driver.Summ1Enabled = true;
				driver.Summ1 = position.Total;
				LoggerHelper($"	Сумма: {position.Total}");
				// сумма налога по строке
				driver.TaxValueEnabled = false;
				if (position.Vat != null)
				{
					int taxPosition = GetTaxPosition(position);
					driver.Tax1 = taxPosition;
					LoggerHelper($"	Ставка НДС: {position.Vat.Number}");
					if (position.Vat.Sum != 0)
					{
						driver.TaxValue = position.Vat.Sum;
						LoggerHelper($"	Сумма НДС: {(double)position.Vat.Sum}");
						taxValueSumDicttionaryLocal[taxPosition] += position.Vat.Sum;
					}
				}
				// признак способа расчета
				position.CalculationMethod = position.CalculationMethod == 0 ? Model.Enum.PositionPaymentMode.FullPayment : position.CalculationMethod;
				driver.PaymentTypeSign = (int)position.CalculationMethod;
				LoggerHelper($"	Признак способа расчета: {position.CalculationMethod.ToDescription()}");
				// Признак предмета расчета
				position.CalculationSubject = position.CalculationSubject == 0 ? Model.Enum.PositionItemType.Product : position.CalculationSubject;
				// маркированный товар
				if (position.MarkCode != null)
				{
					// Any position with a mark code is sent as a marked-goods item, overriding the
					// subject the caller set.
					position.CalculationSubject = Model.Enum.PositionItemType.Tm;
				}
				driver.PaymentItemSign = (int)position.CalculationSubject;
				LoggerHelper($"	Признак предмета расчета: {position.CalculationSubject.ToDescription()}");
				SetPositionDepartment(position);
				//Мера количества предмета расчета
				if (position.MeasurementUnit == null)
				{
					// Positions without marking reach this point with no unit set in the check
					// loop, so the default Measure(0) is needed here as well.
					position.MeasurementUnit = new Measure(0);
				}
				LoggerHelper($"	Мера количества предмета расчета: {position.MeasurementUnit.GetNumberValue()}");
				driver.MeasureUnit = position.MeasurementUnit.GetNumberValue();
				// дробное количество маркированного товара
				if (position.MarkQuantity != null)
				{
					LoggerHelper($"	Дробное количество маркированного товара");
					LoggerHelper($"		Числитель: {position.MarkQuantity.Numerator}");
					LoggerHelper($"		Знаменатель: {position.MarkQuantity.Denominator}");
					// The driver properties keep their values between positions, so
					// DivisionalQuantity is cleared explicitly for positions without a fractional
					// quantity.
					driver.DivisionalQuantity = true;
					driver.Numerator = position.MarkQuantity.Numerator.ToString();
					driver.Denominator = position.MarkQuantity.Denominator.ToString();
				}
				else
				{
					driver.DivisionalQuantity = false;
				}
				// Регистрация предмета расчета
				driver.FNOperation();
				ProcessError();
				// код товара
				if (position.MarkCode != null)
				{
					// The code bytes become space-separated hex, e.g. bytes 0x30 0x31 give "30
					// 31"; an empty byte array gives an empty string and nothing is sent.
					string res = BitConverter.ToString(position.MarkCode.GetMarkingCode()).Replace("-", " ");
					if (!string.IsNullOrEmpty(res))
					{
						LoggerHelper($"	Код товара");
						if (!position.Wholesale)
						{
							LoggerHelper($"	КМ: {res}");
							// A wholesale position before may have left the sign set.
							driver.MCOSUSign = false;
							driver.BarcodeHex = res;
							driver.FNSendItemBarcode();
							ProcessError();
						}
						// если передается МРЦ (ассоциируем в ККТ с оптовыми кодами)
						else
						{
							// Every public property of the mark code that has MarkingAttribute and
							// a non-null value is sent as its own barcode with MCOSUSign set.
							foreach (var properti in position.MarkCode.GetType().GetProperties())
							{
								if (properti.GetValue(position.MarkCode) != null && properti.IsDefined(typeof(MarkingAttribute)))
								{
									string marcingCodeString = MarkingCodeParser.GetMarkingCodeString(properti.GetValue(position.MarkCode));
									LoggerHelper($"	КМ {properti.Name}: {marcingCodeString}");
									driver.MCOSUSign = true;
									driver.BarCode = marcingCodeString;
									driver.FNSendItemBarcode();
									ProcessError();
								}
							}
						}
						// These values are read from the driver after the last FNSendItemBarcode
						// call for this position and are only logged.
						LoggerHelper($"	Расширенный тип маркировки товара: {((Model.Enum.ShtrihMarkingTypeEx)driver.MarkingTypeEx).ToDescription()}");
						LoggerHelper($"	Распознанный тип маркировки товара: {((Model.Enum.ShtrihMarkingType)driver.MarkingType).ToDescription()}");
						LoggerHelper($"	Распознанный тип КМ (Тег 2100 ФФД): {driver.MarkingType2}");
						LoggerHelper($"	Результат проверки КМ:");
						LoggerHelper($"	Статус локальной проверки: {((Model.Enum.ShtrihCheckItemLocalResult)driver.CheckItemLocalResult).ToDescription()}");
						LoggerHelper($"	Причина, по которой не была проведена локальная проверка: {((Model.Enum.ShtrihCheckItemLocalError)driver.CheckItemLocalError).ToDescription()}");
					}
				}
				// признак агента
				if (position.AgentInfo != null)
				{
					LoggerHelper($"	Признак агента по предмету расчета: {position.AgentInfo.Type.ToDescription()}");
					// Tag 1222 is sent as a single byte holding the agent type.
					SetOperationTagValue(1222, (int)position.AgentInfo.Type, typeof(byte));
					SetAgentInfo(position.AgentInfo, true);
				}
				// данные поставщика
				if (position.SupplierInfo != null)
				{
					if (!string.IsNullOrEmpty(position.SupplierInfo.INN))
					{
						LoggerHelper($"	ИНН поставщика: {position.SupplierInfo.INN}");
						SetOperationTagValue(1226, position.SupplierInfo.INN);
					}
					LoggerHelper("Данные поставщика");
					SetSupplierInfo(position.SupplierInfo);
				}
				// код страны происхождения
				if (!string.IsNullOrWhiteSpace(position.CountryOfOrigin))
				{
					LoggerHelper($"	Цифровой код страны происхождения товара: {position.CountryOfOrigin}");
					SetOperationTagValue(1230, position.CountryOfOrigin);
				}
				// номер декларации
				if (!string.IsNullOrWhiteSpace(position.CustomsDeclaration))
				{
					LoggerHelper($"	Регистрационный номер таможенной декларации: {position.CustomsDeclaration}");
					SetOperationTagValue(1231, position.CustomsDeclaration);
				}
				// сумма акциза
				if (position.ExciseAmount != 0)
				{
					LoggerHelper($"	Сумма акциза, включенная в стоимость предмета расчета: {position.ExciseAmount}");
					// The excise sum is sent as tag 1229 in six little-endian bytes of whole
					// kopecks; multiplying by 100 and casting drops any remainder. For example,
					// 12.34 gives 1234 = 0x04D2, so the bytes are D2 04 00 00 00 00. The cast int
					// fills only the first four bytes and the last two stay zero. TagValueBin
					// takes a string, so the bytes are decoded with code page 1251.
					System.Text.Encoding encoding = Encoding.GetEncoding(1251);
					var bitConverter = new LittleEndianBitConverter();
					var buf = new List<byte[]> {
						bitConverter.GetBytes((int)(position.ExciseAmount * 100))
					};
					var bytes = new byte[6];
					var offset = 0;
					foreach (var chunk in buf)
					{
						System.Buffer.BlockCopy(chunk, 0, bytes, offset, chunk.Length);
						offset = chunk.Length;
					}
					var str = encoding.GetString(bytes);

					driver.TagNumber = 1229;
					driver.TagType = TagTypeVLN;
					driver.TagValueBin = str;
					driver.TagValueLength = 6;
					driver.FNSendTagOperation();
					ProcessError();
				}

				SetAdditionalUserData(position);

				SetSectoralItemProps(position);
				// скидка по позиции 
				if (position.Discount != 0)
				{
					// The discount is printed as a text line after the item is registered; the
					// code does not send it to the driver as a separate amount.
					driver.StringForPrinting = DiscountLine(position.Discount);
					driver.PrintString();
					ProcessError();
					LoggerHelper($"	Размер скидки: {position.Discount}");
				}
				LoggerHelper("Позиция зарегистрирована");
			}
			// Check-level details are sent only after all positions are registered and before
			// payments and the close.
			SetCashier(check);
			// адрес отправителя чека
			SetSenderEmail(check);
			// адрес сайта ФНС
			SetPaymentAddress(check);
			// дополнительный реквизит чека (БСО)
			SetAdditionalCheckProps(check);
			// сообщение о скидках
			SetSalesNotice(check);
			// операционный реквизит чека
			SetOperatingCheckProps(check);
			// секторальный реквизит чека
			SetSectoralCheckProps(check);
			// дополнительный реквизит пользователя
			SetAdditionalUserProps(check);
			// признак расчетов в сети Интернет
			SetSignOfCalculationOnInternet(check);
			// безналичные платежи
			SetCashlessPaymentsCheck(check);

			driver.Password = SysadminPassword;
			// Payments, tax totals and the tax system are all set before FNCloseCheckEx.
			SetPaymentsCheck(check);
			SetTaxSumms(taxValueSumDicttionaryLocal);
			// Проставление системы налогообложения
			SetTaxVariant(check);
			LoggerHelper("Закрытие чека ФФД 1.2");
			// Закрываем чек
			driver.StringForPrinting = string.Empty;
			driver.AddTaxesEnabled = true;
			driver.FNCloseCheckEx();
			ProcessError();
			// Переводим ККТ в расширенный режим, иначе не можем контролировать состояние печати документа
			WaitingAdvancedMode();
			AfterFnOperationStateCheck();
			LoggerHelper("Чек закрыт");
			// Returns 0 on every path that reaches the end.
			return 0;
		}

		#endregion
		#region получение данных кассы

		/// <summary>
		/// Получить параметры ККТ
		/// </summary>
		/// <returns></returns>
		private object RPC_GetDataKKT()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Получить параметры ККТ: СТАРТ");
			// Only the offline, service and Internet flags are filled below; the other flags go
			// into the result with these initial false values.
			bool checkPaperPresent = false;
			bool coverStatus = false;
			bool isOfflineMode = false;
			bool iIsInternetMode = false;
			bool iIsServiceMode = false;
			bool isPrinterError = false;
			bool barcodeTruncated = false;
			bool reportPrintingCompleted = false;
			bool isSessionOpened = false;
			bool isWarningDifferences = false;
			bool isBlockOverflowActivatorClosed = false;
			bool isServiceDocumentMode = false;
			bool itsWarningMarkingCode = false;
			bool isWarningNotSent = false;
			bool isWarningSenderEmailIsNecessary = false;
			bool isWarningPaymentsOutrunCalculations = false;
			bool isStorageMode = false;

			ReflectionHelper();
			LoggerHelper("RPC: Получить параметры ККТ");
			driver.Password = SysadminPassword;
			driver.GetECRStatus();
			ProcessError();
			string ecrSoftVersion = driver.ECRSoftVersion;
			string kKTINN = GetKKMINN();
			driver.Password = SysadminPassword;
			driver.FNGetFiscalizationResult();
			ProcessError();
			string kKTRegistrationNumber = driver.KKTRegistrationNumber.Trim();
			// Joins the driver's date and time into one string in the form yyyy-MM-ddTHH:mm:ss.
			string date = driver.Date.ToString("yyyy-MM-dd") + "T" + driver.Time.ToString("HH:mm:ss");
			string documentNumber = driver.DocumentNumber.ToString();
			//Разбор флагов режима кассы: в ответ идут автономный режим, сфера услуг и расчеты в Интернет; прочие флаги режима (и расширенного режима) ответ не содержит
			bool otherWorkModeFlag = false;
			// A single otherWorkModeFlag local receives every ref argument whose value the result
			// does not use.
			GetWorkModeInfo(driver.WorkMode, ref otherWorkModeFlag, ref isOfflineMode, ref otherWorkModeFlag, ref iIsServiceMode, ref otherWorkModeFlag, ref iIsInternetMode, ref otherWorkModeFlag, ref otherWorkModeFlag);
			string fFDVer = GetFFDVersion();
			// KKMVersion and KKTVersion in the result both carry the FFD version string.
			string kKMVersion = fFDVer;
			string organizationName = OrganizationName;
			string organizationAddress = OrganizationAddress;
			// Field 14 of this table is returned under the name FFDVersion, field 13 as S4 and
			// field 15 as S5.
			string tLSSerialNumber = ReadTableData(TableFiscalStorage, 14);
			string tAPPSerialNumber = ReadTableData(TableFiscalStorage, 10);
			string fLASHSerialNumber = ReadTableData(TableFiscalStorage, 12).Trim();
			string s4 = ReadTableData(TableFiscalStorage, 13);
			string senderEmail = ReadTableData(TableFiscalStorage, 15);
			string taxVariantCombined = ReadTableData(TableFiscalStorage, 5);
			string taxVariant = ParseTaxVariant(taxVariantCombined);
			driver.Password = SysadminPassword;
			// FNGetSerial and ReadSerialNumber both put their answer in driver.SerialNumber, so
			// each value is copied right after its own call and the order matters.
			driver.FNGetSerial();
			ProcessError();
			string kKMSerialNumber = driver.SerialNumber;
			driver.ReadSerialNumber();
			ProcessError();
			string serialNumber = driver.SerialNumber;
			driver.FNGetStatus();
			ProcessError();
			// Fiscal mode is true only when the storage life state equals FNStateFiscalMode.
			bool fiscalMode = driver.FNLifeState == FNStateFiscalMode;
			//Получим параметры предупреждений о скором истечении. От ФФДа зависит, при ошибке оставляем пустым.
			string s6 = string.Empty;
			try
			{
				// If this read throws a KKMException, s6 stays empty and the rest of the result is
				// still returned.
				s6 = ReadTableData(TableFiscalization, 12);
			}
			catch (KKMException)
			{
			}

			//Получим параметры агента. От ФФДа зависит, при ошибке оставляем пустым.
			string agentModes = string.Empty;
			try
			{
				// taxVariantCombined is reused for the agent field; taxVariant was parsed earlier
				// and does not change.
				taxVariantCombined = ReadTableData(TableFiscalStorage, 16);
				ProcessError();
				agentModes = ParseAgent(taxVariantCombined);
			}
			catch (KKMException)
			{
			}
			var result = new { KKTRegistrationNumber = kKTRegistrationNumber, SerialNumber = serialNumber, EcrSoftVersion = ecrSoftVersion, FiscalMode = fiscalMode, IsStorageMode = isStorageMode, KKMVersion = kKMVersion, KKTVersion = fFDVer, KKMSerialNumber = kKMSerialNumber, DocumentNumber = documentNumber, CurrentTime = date, OrganizationName = organizationName, KKTINN = kKTINN, OrganizationAddress = organizationAddress, FFDVersion = tLSSerialNumber, TaxVariant = taxVariant, IsSessionOpened = isSessionOpened, CheckPaperPresent = checkPaperPresent, CoverStatus = coverStatus, IsOfflineMode = isOfflineMode, IIsInternetMode = iIsInternetMode, IsServiceMode = iIsServiceMode, AgentModes = agentModes, IsPrinterError = isPrinterError, BarcodeTruncated = barcodeTruncated, ReportPrintingCompleted = reportPrintingCompleted, WarningDifferences = isWarningDifferences, S6 = s6, TAPPSerialNumber = tAPPSerialNumber, FLASHSerialNumber = fLASHSerialNumber, BlockOverflowActivatorClosed = isBlockOverflowActivatorClosed, IsServiceDocumentMode = isServiceDocumentMode, ItsWarningMarkingCode = itsWarningMarkingCode, IsWarningNotSent = isWarningNotSent, IsWarningSenderEmailIsNecessary = isWarningSenderEmailIsNecessary, IsWarningPaymentsOutrunCalculations = isWarningPaymentsOutrunCalculations, S4 = s4, S5 = senderEmail };
			LoggerHelper("RPC: Получить параметры ККТ: СТОП");
			return result;
		}

		#endregion

		#region открытие смены
		private object RPC_OpenSession(Entities.Command command)
		{
			ReflectionHelper();

			LoggerHelper("RPC: Открытие смены");
			// Any current receipt is dealt with first. The sessionOpened field, read right after
			// WhetherSessionOpened, decides whether an open shift is closed before the new one
			// begins.
			CheckCurrentStateAndCancelCheck();
			WhetherSessionOpened();

			if (sessionOpened)
			{
				CloseSession();
			}

			// Если печатаем непосредственно из кассы, то тогда признак работы с БД выключаем
			if (UseElectronicSessionDocuments || !command.PrintRequired)
			{
				// Electronic session documents are chosen when UseElectronicSessionDocuments is
				// set or the command asks for no print.
				SetPrintDocumentModeElectronic();
			}

			driver.Password = SysadminPassword;
			driver.FNBeginOpenSession();
			ProcessError();
			// The cashier is set between FNBeginOpenSession and FNOpenSession, so the
			// shift-opening document carries it.
			SetCashier(CommandCashierToCheckCashier(command));
			driver.FNOpenSession();
			ProcessError();
			WaitingAdvancedMode();
			AfterFnOperationStateCheck();
			// Session state is refreshed after the driver reports the shift open.
			// ShiftIsOpenFrom1C is then set and ShiftIsOpenFrom1CChanged is raised with the new
			// value.
			WhetherSessionOpened();
			ShiftIsOpenFrom1C = true;
			ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);
			LoggerHelper("Смена открыта");
			LoggerHelper($"	номер смены: {driver.SessionNumber}");

			dynamic result = new ExpandoObject();
			// Session and document numbers are read from the driver after the open, so they
			// describe the shift that has just been opened.
			result.SessionNumber = driver.SessionNumber;
			result.DocumentNumber = driver.DocumentNumber;

			bool urgentReplacementFN = false;
			bool memoryOverflowFN = false;
			bool resourcesExhaustionFN = false;
			bool ofdTimeout = false;
			// The ref arguments go in this order: urgent replacement, resource exhaustion, memory
			// overflow, then OFD timeout. This differs from the order of the locals above.
			GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref ofdTimeout);
			dynamic FNWarningFlags = new ExpandoObject();
			FNWarningFlags.UrgentReplacementFN = urgentReplacementFN;
			FNWarningFlags.MemoryOverflowFN = memoryOverflowFN;
			FNWarningFlags.ResourcesExhaustionFN = resourcesExhaustionFN;
			FNWarningFlags.OFDtimeout = ofdTimeout;
			FNWarningFlags.FNValidityDate = GetExpireDate();
			result.OutputParameters = FNWarningFlags;
			return result;
		}
        #endregion
        #endregion
    }
}
