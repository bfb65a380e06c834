using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using WinPos.Model.Enum;
using System.Xml.Serialization;
using System.Windows;
using System;

namespace WinPos.Model
{
	/// <summary>
	/// Позиция в чеке версия 1.05
	/// </summary>
	public class PositionV1
	{
		/// <summary>
		/// Описание - Наименование предмета расчета
		/// </summary>
		[JsonProperty("name", Required = Required.Always)]
		public string Name { get; set; }
		
		/// <summary>
		/// Описание - Цена за единицу предмета расчета с учетом скидок и наценок
		/// </summary>
		[JsonProperty("price", Required = Required.Always)]
		public decimal Price { get; set; }
        
		/// <summary>
		/// Описание - Количество предмета расчета
		/// </summary>
		[JsonProperty("quantity", Required = Required.Always)]
		public decimal Quantity { get; set; }
        
		/// <summary>
		/// Описание - Стоимость предмета расчета с учетом скидок и наценок
		/// </summary>
		[JsonProperty("total", Required = Required.Always)]
		public decimal Total { get; set; }
        
		/// <summary>
		/// Описание - Размер скидки на позицию из-за округления цены при расчете сдачи. Используется для ситуаций, 
		/// когда сумма расчета не кратна минимальному номиналу денег обслуживаемого диапазона (например, 
		/// когда денег 1 коп., а обслуживаемый диапазон 5 коп.). Передается в виде скидки на позицию
		/// </summary>
		[JsonProperty("discount")]
		public decimal Discount { get; set; }

		/// <summary>
		/// Описание - Передается тэг с налогом
		/// </summary>
		[JsonProperty("vat", Required = Required.Always)]
		public Vat Vat { get; set; }

		/// <summary>
		/// Описание - Cпособ подсчета
		/// </summary>
		[JsonProperty("calculation_method", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(PositionPaymentMode.FullPayment)]
		public PositionPaymentMode CalculationMethod { get; set; }
        
		/// <summary>
		/// Описание - Cпособ расчета
		/// </summary>
		[JsonProperty("calculation_subject", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(PositionItemType.Product)]
		public PositionItemType CalculationSubject { get; set; }

		/// <summary>
		/// Описание - Агентские данные
		/// </summary>
		[JsonProperty("agent_info")]
		public AgentInfo AgentInfo { get; set; }
        
		/// <summary>
		/// Описание - Данные поставщика
		/// </summary>
		[JsonProperty("supplier_info")]
		public SupplierInfo SupplierInfo { get; set; }

		/// <summary>
		/// Описание - Единица измерения
		/// </summary>
		[JsonProperty("measure_name")]
		public string MeasurementUnit { get; set; }
        
		/// <summary>
		/// Описание - Код товарной номенклатуры
		/// </summary>
		[JsonProperty("nomenclature_code")]
		public NomenclatureCode NomenclatureCode { get; set; }
        
		/// <summary>
		/// Описание - Код страны происхождения
		/// </summary>
		[JsonProperty("country_code")]
		public string CountryOfOrigin { get; set; }
        
		/// <summary>
		/// Описание - Номер таможенной декларации
		/// </summary>
		[JsonProperty("declaration_number")]
		public string CustomsDeclaration { get; set; }
        
		/// <summary>
		/// Описание - Акцизная сумма
		/// </summary>
		[JsonProperty("excise")]
		public decimal ExciseAmount { get; set; }
        
		/// <summary>
		/// Описание - Дополнительный реквизит предмета расчета
		/// </summary>
		[JsonProperty("user_data")]
		public string UserData { get; set; }
        
		/// <summary>
		/// Описание - Секция, по которой осуществлялась регистрация в ККТ
		/// </summary>
		[JsonProperty("department")]
		public int Department { get; set; }
	}

	/// <summary>
	/// Позиция в чеке версия 2.0
	/// </summary>
	public class PositionV2
	{
		/// <summary>
		/// Описание - Наименование предмета расчета
		/// </summary>
		[JsonProperty("name", Required = Required.Always)]
		public string Name { get; set; }

		/// <summary>
		/// Описание - Цена за единицу предмета расчета с учетом скидок и наценок
		/// </summary>
		[JsonProperty("price", Required = Required.Always)]
		public decimal Price { get; set; }

		/// <summary>
		/// Описание - Количество предмета расчета
		/// </summary>
		[JsonProperty("quantity", Required = Required.Always)]
		public decimal Quantity { get; set; }

		/// <summary>
		/// Описание - Стоимость предмета расчета с учетом скидок и наценок
		/// </summary>
		[JsonProperty("total", Required = Required.Always)]
		public decimal Total { get; set; }

		/// <summary>
		/// Описание - Размер скидки на позицию из-за округления цены при расчете сдачи. Используется для ситуаций, 
		/// когда сумма расчета не кратна минимальному номиналу денег обслуживаемого диапазона (например, 
		/// когда денег 1 коп., а обслуживаемый диапазон 5 коп.). Передается в виде скидки на позицию
		/// </summary>
		[JsonProperty("discount")]
		public decimal Discount { get; set; }

		/// <summary>
		/// Описание - Бирка налога
		/// </summary>
		[JsonProperty("vat", Required = Required.Always)]
		public string Vat { get; set; }

		/// <summary>
		/// Описание - Cпособ подсчета
		/// </summary>
		[JsonProperty("payment_method", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(PositionPaymentMode.FullPayment)]
		public PositionPaymentMode PaymentMethod { get; set; }

		/// <summary>
		/// Описание - Cпособ расчета
		/// </summary>
		[JsonProperty("payment_object", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(PositionItemType.Product)]
		public PositionItemType PaymentObject { get; set; }

		/// <summary>
		/// Описание - Агентские данные
		/// </summary>
		[JsonProperty("agent_info")]
		public AgentInfo AgentInfo { get; set; }

		/// <summary>
		/// Описание - Данные поставщика
		/// </summary>
		[JsonProperty("supplier_info")]
		public SupplierInfo SupplierInfo { get; set; }

		/// <summary>
		/// Описание - Код единицы измерения
		/// </summary>
		[JsonProperty("measure")]
		public int? Measure { get; set; }

		/// <summary>
		/// Описание - Код страны происхождения
		/// </summary>
		[JsonProperty("country_code")]
		public string CountryOfOrigin { get; set; }

		/// <summary>
		/// Описание - Номер таможенной декларации
		/// </summary>
		[JsonProperty("declaration_number")]
		public string CustomsDeclaration { get; set; }

		/// <summary>
		/// Описание - Акцизная сумма
		/// </summary>
		[JsonProperty("excise")]
		public decimal ExciseAmount { get; set; }

		/// <summary>
		/// Описание - Дополнительный реквизит предмета расчета
		/// </summary>
		[JsonProperty("user_data")]
		public string UserData { get; set; }

		/// <summary>
		/// Описание - Отраслевой реквизит предмета расчета
		/// </summary>
		[JsonProperty("sectoral_item_props")]
		public List<SectoralCheckProps> SectoralItemProps { get; set; }

		/// <summary>
		/// Описание - Дробное количество товара
		/// </summary>
		[JsonProperty("mark_quantity")]
		public MarkQuantity MarkQuantity { get; set; }

		/// <summary>
		/// Описание - Код маркировки
		/// </summary>
		[JsonProperty("mark_code")]
		public MarkCode MarkCode { get; set; }

		/// <summary>
		/// Описание - Секция, по которой осуществлялась регистрация в ККТ
		/// </summary>
		[JsonProperty("department")]
		public int Department { get; set; }

		/// <summary>
		/// Описание - Является ли данный товар частью опта
		/// </summary>
		[JsonProperty("wholesale", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(false)]
		public bool Wholesale { get; set; }

		/// <summary>
		/// Описание - Код кода проверки - необязательно, по умолчанию - 255
		/// </summary>
		[JsonProperty("planned_status", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue((int)PlaningMarkingStatus.ProductStatusNotChanged)]
		public int PlannedStatus { get; set; } = (int)PlaningMarkingStatus.ProductStatusNotChanged;
	}

	/// <summary>
	/// Позиция в чеке, для вывода на печать. Независимо от версии
	/// </summary>
	public class PrintPosition
	{
		/// <summary>
		/// Описание - Тип
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// Описание - Тексты
		/// </summary>
		public string Texts { get; set; }
		/// <summary>
		/// Описание - Barcode
		/// </summary>
		public Barcode Barcode { get; set; }
	}

	/// <summary>
	/// Описание - Barcode
	/// </summary>
	public class Barcode
	{
		/// <summary>
		/// Описание - Тип
		/// </summary>
		public string BarcodeType { get; set; }
		/// <summary>
		/// Описание - Данные
		/// </summary>
		public string BarcodeData { get; set; }
	}


	/// <summary>
	/// Агент
	/// </summary>
	public class AgentInfo
	{
		/// <summary>
		/// Описание - тип агента
		/// </summary>
		[JsonProperty("type")]
		public NumberAgentType Type { get; set; }

		/// <summary>
		/// Описание - платежный агент
		/// </summary>
		[JsonProperty("paying_agent")]
		public PayingAgentInfo PayingAgent { get; set; }

		/// <summary>
		/// Описание - оператор по приему платежей
		/// </summary>
		[JsonProperty("receive_payments_operator")]
		public ReceivePaymentsOperatorInfo ReceivePaymentsOperator { get; set; }

		/// <summary>
		/// Описание - оператор по переводу
		/// </summary>
		[JsonProperty("money_transfer_operator")]
		public MoneyTransferOperatorInfo MoneyTransferOperator { get; set; }
	}

	/// <summary>
	/// Представляет данные об агенте
	/// </summary>
	public class PayingAgentInfo
	{
		/// <summary>
		/// Описание - операция
		/// </summary>
		[JsonProperty("operation")]
		public string Operation { get; set; }

		/// <summary>
		/// Описание - телефоны
		/// </summary>
		[JsonProperty("phones")]
		public List<string> Phones { get; set; }
	}

	/// <summary>
	/// Представляет данные об получении платежей
	/// </summary>
	public class ReceivePaymentsOperatorInfo
	{
		/// <summary>
		/// Описание - телефоны
		/// </summary>
		[JsonProperty("phones")]
		public List<string> Phones { get; set; }
	}

	/// <summary>
	/// Представляет информацию об операторе, который перевел деньги платежному субагенту или получил деньги от платежного агента
	/// </summary>
	public class MoneyTransferOperatorInfo
	{
		/// <summary>
		/// Описание - наименование
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Описание - Адрес
		/// </summary>
		[JsonProperty("address")]
		public string Address { get; set; }

		/// <summary>
		/// Описание - ИНН
		/// </summary>
		[JsonProperty("inn")]
		public string Inn { get; set; }

		/// <summary>
		/// Описание - телефоны
		/// </summary>
		[JsonProperty("phones")]
		public List<string> Phones { get; set; }
	}

	/// <summary>
	/// Представляет данные о поставщике
	/// </summary>
	public class SupplierInfo
	{
		/// <summary>
		/// Телефоны поставщика
		/// </summary>
		[JsonProperty("phones")]
		public List<string> Phones { get; set; }

		/// <summary>
		/// Наименование поставщика
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Описание - инн поставщика
		/// </summary>
		[JsonProperty("inn")]
		public string INN { get; set; }

	}

	/// <summary>
	/// Представляет код товарной номенклатуры
	/// </summary>
	public class NomenclatureCode
	{
		/// <summary>
		/// Значение в шестнадцатиричном строковом представлении
		/// </summary>
		[JsonProperty("hex_code")]
		public string HexCodeString { get; set; }

		/// <summary>
		///  Значение в строковом формате
		/// </summary>
		[JsonProperty("code")]
		public string CodeString { get; set; }

		/// <summary>
		///  Значение в строковом формате
		/// </summary>
		[JsonProperty("code_restored")]
		public string CodeStringRestored { get; set; }
	}

	/// <summary>
	/// Маркировочный атрибут
	/// </summary>
	public class MarkingAttribute : System.Attribute
	{

	}

	/// <summary>
	/// Представляет маркировочный код
	/// </summary>
	public class MarkCode
	{
		/// <summary>
		/// Код неизвестного формата
		/// </summary>
		[JsonProperty("unknown")]
		[Marking]
		public string Unknown { get; set; }

		/// <summary>
		/// Код EAN8
		/// </summary>
		[JsonProperty("ean8")]
		[Marking]
		public string Ean8 { get; set; }

		/// <summary>
		/// Код EAN13
		/// </summary>
		[JsonProperty("ean13")]
		[Marking]
		public string Ean13 { get; set; }

		/// <summary>
		/// Код ITF-14
		/// </summary>
		[JsonProperty("itf14")]
		[Marking]
		public string Itf14 { get; set; }

		/// <summary>
		/// Код GS10
		/// </summary>
		[JsonProperty("gs10")]
		[Marking]
		public string Gs10 { get; set; }

		/// <summary>
		/// Код GS1M
		/// </summary>
		[JsonProperty("gs1m")]
		[Marking]
		public string Gs1m { get; set; }

		/// <summary>
		/// Код короткой упаковки
		/// </summary>
		[JsonProperty("short")]
		[Marking]
		public string Short { get; set; }

		/// <summary>
		/// Код ФУР
		/// </summary>
		[JsonProperty("fur")]
		[Marking]
		public string Fur { get; set; }

		/// <summary>
		/// Код ЕГАИС-2.0
		/// </summary>
		[JsonProperty("egais20")]
		[Marking]
		public string Egais20 { get; set; }

		/// <summary>
		/// Код ЕГАИС-3.0
		/// </summary>
		[JsonProperty("egais30")]
		[Marking]
		public string Egais30 { get; set; }

		/// <summary>
		/// Код формата F1
		/// </summary>
		[JsonProperty("f1")]
		[Marking]
		public string F1 { get; set; }

		/// <summary>
		/// Код формата F2
		/// </summary>
		[JsonProperty("f2")]
		[Marking]
		public string F2 { get; set; }

		/// <summary>
		/// Код формата F3
		/// </summary>
		[JsonProperty("f3")]
		[Marking]
		public string F3 { get; set; }

		/// <summary>
		/// Код формата F4
		/// </summary>
		[JsonProperty("f4")]
		[Marking]
		public string F4 { get; set; }

		/// <summary>
		/// Код формата F5
		/// </summary>
		[JsonProperty("f5")]
		[Marking]
		public string F5 { get; set; }

		/// <summary>
		/// Код формата F6
		/// </summary>
		[JsonProperty("f6")]
		[Marking]
		public string F6 { get; set; }

		/// <summary>
		/// Результат валидации
		/// </summary>
		public uint ValidationResult { get; set; }

		/// <summary>
		/// Код проверки маркировочного кода
		/// </summary>
		public int PlaningMarkingStatus { get; set; }

		/// <summary>
		/// Возвращает бинарные данные кода маркировки
		/// </summary>
		/// <returns></returns>
		public byte[] GetMarkingCode()
		{
			// Every property marked [Marking] is tried in the order reflection returns them, and
			// the first non-empty one wins; other filled codes are ignored. That order is not
			// guaranteed by the runtime, so set only one code per MarkCode.
			foreach (var p in this.GetType().GetProperties().Where(p => System.Attribute.IsDefined(p, typeof(MarkingAttribute))))
			{
				var value = p.GetValue(this, null) as string;
				if (!string.IsNullOrEmpty(value))
				{
					byte[] result;
					try
					{
						// A code that is valid Base64 and decodes to marking code text is sent
						// decoded; anything else, such as an EAN-8 "46012345", as its UTF-8 text.
						result = System.Convert.FromBase64String(value);
						if (!Helpers.MarkingCodeParser.IsMarkingCodeText(result))
							result = System.Text.Encoding.UTF8.GetBytes(value);
					}
					catch
					{
						result = System.Text.Encoding.UTF8.GetBytes(value);
					}
					// Returns at the first filled property, so later formats are never read.
					return result;
				}
			}

			// No marked property holds a value: the position has no marking code, and the caller
			// gets error -10018.
			throw Helpers.KKMException.KKMExceptionExtension.FromCode((int)KkmCustomError.NotFoundMartkingCode);
		}
	}
	
	/// <summary>
	/// Представляет дробное количество товара
	/// </summary>
	public class MarkQuantity
	{
		/// <summary>
		/// Числитель
		/// </summary>
		[JsonProperty("numerator")]
		public int Numerator { get; set; }

		/// <summary>
		/// Знаменатель
		/// </summary>
		[JsonProperty("denominator")]
		public int Denominator { get; set; }
	}

	/// <summary>
	/// Представляет код ставки НДС
	/// </summary>
	public class Vat
	{
		/// <summary>
		/// Код ставки НДС
		/// </summary>
		[JsonProperty("number")]
		public string Number { get; set; }

		/// <summary>
		/// Сумма НДС
		/// </summary>
		[JsonProperty("sum")]
		public decimal Sum { get; set; }


		/// <summary>
		/// Parameterless constructor used when deserializing the "vat" object from JSON.
		/// </summary>
		public Vat()
		{
		}

		/// <summary>
		/// Converts a rate name from the incoming document: "none" becomes "no", and a value with a
		/// slash keeps only the part after the first slash, e.g. "a/b" gives "b". A null rate
		/// throws at Contains.
		/// </summary>
		public Vat(string vatRate1C, decimal taxSumm)
		{
			// Ordinal, case-sensitive comparison, so "None" is not mapped and is stored unchanged.
			if (string.Equals("none", vatRate1C))
				Number = "no";
			else if (vatRate1C.Contains("/"))
				Number = vatRate1C.Substring(vatRate1C.IndexOf('/') + 1);
			else
				Number = vatRate1C;
			// The tax sum is stored as given; no rounding or check against the rate is done here.
			Sum = taxSumm;
		}
	}
}
