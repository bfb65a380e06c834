using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using static WinPos.Helpers.KKMException;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	/// <summary>
	/// Представляет единицу измерения
	/// </summary>
	public class Measure
	{
		/// <summary>
		/// Числовое значение единицы измерения
		/// </summary>
		[JsonProperty] private int? numberValue;

		/// <summary>
		/// Текстовое значение единицы измерения
		/// </summary>
		[JsonProperty] private string printValue;

		/// <summary>
		/// Справочник валидных значений единиц измерения
		/// </summary>
		private readonly Dictionary<int, string> validMeasureunits =
			new Dictionary<int, string>
			{
				{ 0, "шт." },	//■	единица измерения – штука;
				{ 10, "г" },	//■	единица измерения – грамм;
				{ 11, "кг" },	//■	единица измерения – килограмм;
				{ 12, "т" },	//■	единица измерения – тонна;
				{ 20, "см" },	//■	единица измерения – сантиметр;
				{ 21, "дм" },	//■	единица измерения – дециметр;
				{ 22, "м" },	//■	единица измерения – метр;
				{ 30, "кв. см"},//■	единица измерения – квадратный сантиметр;
				{ 31, "кв. дм"},//■	единица измерения – квадратный дециметр;
				{ 32, "кв. м"},	//■	единица измерения – квадратный метр;
				{ 40, "мл" },	//■	единица измерения – миллилитр;
				{ 41, "л" },	//■	единица измерения – литр;
				{ 42, "куб. м"},//■	единица измерения – кубический метр;
				{ 50, "кВт · ч"},//■	единица измерения – киловатт-час;
				{ 51, "Гкал"},	//■	единица измерения – Гкал;
				{ 70, "сутки"},	//■	единица измерения – сутки (день);
				{ 71, "час" },	//■	единица измерения – час;
				{ 72, "мин" },	//■	единица измерения – минута;
				{ 73, "с" },	//■	единица измерения – секунда;
				{ 80, "Кбайт"},	//■	единица измерения – килобайт;
				{ 81, "Мбайт"},	//■	единица измерения – мегабайт;
				{ 82, "Гбайт"},	//■	единица измерения – гигабайт;
				{ 83, "Тбайт"},	//■	единица измерения – терабайт (1024 гигабайта);
				{ 255, string.Empty }//■	единица измерения по умолчанию.
			};

		/// <summary>
		/// Инициирует новый экземпляр <see cref="Measure"/> используя целочисленное значение
		/// </summary>
		/// <param name="numberValue">Целочисленое значение единицы измерения</param>
		[JsonConstructor]
		public Measure(int? numberValue, string printValue)
		{
			// Used by Json.NET to restore both fields, so a stored Measure keeps its text and code
			// exactly as saved.
			this.numberValue = numberValue;
			this.printValue = printValue;
		}

		/// <summary>
		/// Only the code is set; the text stays null, so GetPrintValue must find the code in the
		/// table.
		/// </summary>
		public Measure(int? value)
		{
			numberValue = value;
		}

		/// <summary>
		/// Инициирует новый экземпляр <see cref="Measure"/> используя целочисленное значение или текст единицы измерения
		/// </summary>
		/// <param name="value">Текста или число с единицы измерения</param>
		public Measure(string value)
		{
			// A numeric string is kept as a code and any other string as the printed text; "11"
			// becomes code 11 with no text, "кг" becomes text with no code.
			if (int.TryParse(value, out var code)) numberValue = code;
			else printValue = value;
		}

		/// <summary>
		/// Возвращает текст единицы измерения
		/// </summary>
		/// <returns></returns>
		public string GetPrintValue()
		{
			// Explicit text always wins over the code, so a Measure built from both prints the
			// text even if the code disagrees.
			if (!string.IsNullOrEmpty(printValue)) return printValue;

			// A missing code or one absent from the table fails with -10015 rather than printing a
			// blank unit; code 255 passes and prints an empty string.
			if (!numberValue.HasValue || !validMeasureunits.ContainsKey(numberValue.Value))
				throw KKMExceptionExtension.FromCode((int)KkmCustomError.UndefinedMeasure);

			return validMeasureunits[numberValue.Value];
		}

		/// <summary>
		/// Возвращает числовое значения единицы измерения
		/// и проверяет по справочнику, нет ли опечатки в строке
		/// </summary>
		/// <returns></returns>
		/// <exception cref="KKMException"></exception>
		public int GetNumberValue()
		{
			// A code is returned as is, without checking it against the table.
			if (numberValue.HasValue) return numberValue.Value;

			// Neither code nor text given: nothing to look up, so the same -10015 error as in
			// GetPrintValue.
			if (string.IsNullOrEmpty(printValue)) throw KKMExceptionExtension.FromCode((int)KkmCustomError.UndefinedMeasure);

			// A trailing dot is cut and text without a dot is lowered; "шт." becomes "шт", "КГ"
			// becomes "кг". The table is searched ignoring case, so "Шт." and "Кбайт" match too.
			var tempValue = printValue.EndsWith(".")
				? printValue.Substring(0, printValue.Length - 1)
				: printValue.ToLower();

			try
			{
				// An entry equal to the text wins ("с" gives 73, not 20 for "см"); otherwise the
				// first entry in table order that starts with the text: "к" gives 11 (кг) before
				// кв. см or куб. м. The 255 entry is an empty string, so only an empty search text
				// could match it, and that case was rejected above.
				var item = validMeasureunits
					.OrderByDescending(x => string.Equals(x.Value, tempValue, System.StringComparison.OrdinalIgnoreCase))
					.First(x => x.Value.StartsWith(tempValue, System.StringComparison.OrdinalIgnoreCase));
				return item.Key;
			}
			catch (System.InvalidOperationException)
			{
				// Unknown text does not fail but maps to the default unit 255.
				return 255;
			}
		}
	}
}
