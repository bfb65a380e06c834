using Newtonsoft.Json;
using static WinPos.Helpers.KKMException;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    /// <summary>
    /// Информация о физическом лице-клиенте
    /// </summary>
    /// <remarks>Документация по работе драйвера и таблице итогов (ККМ семейства 10 Ф), страница 13</remarks>
    public class ClientV2 : ClientV1
    {
        #region Json-поля (важен регистр)        
        /// <summary>
        /// Адрес электронной почты покупателя (клиента)
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Номер телефона покупателя (клиента)
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        //Следующие используется при продаже подакцизных товаров по направлению нетто.

        /// <summary>
        /// Дата рождения покупателя (клиента). 
        /// </summary>
        /// <remarks>
        /// Устанавливается, если продается подакцизный товар (маркированный алкоголь).
        /// Если продается подакцизный товар, но по направлению нетто - передавать необходимо.
        /// Дата в формате dd.mm.yyyy
        /// </remarks>
        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }

        /// <summary>
        /// Страна гражданства покупателя(клиента)
        /// </summary>
        /// <remarks>
        /// Устанавливается, если продается подакцизный товар (маркированный алкоголь).
        /// Если продается подакцизный товар, но по направлению нетто - передавать необходимо.
        /// Двухбуквенный код страны в соответствии с ОКСМ. В случае неопределенности следует передавать значение «RU».
        /// </remarks>
        [JsonProperty("citizenship")]
        public string Citizenship { get; set; }

        /// <summary>
        /// Код типа документа, удостоверяющего личность покупателя (клиента)
        /// </summary>
        /// <remarks>
        /// Устанавливается, если продается подакцизный товар (маркированный алкоголь).
        /// Если продается подакцизный товар, но по направлению нетто - передавать необходимо.
        /// Возможные значения: 
        /// - «21» - паспорт гражданина Российской Федерации;
        /// - «91» - иностранный паспорт; 
        /// - «10» - паспорт иностранного гражданина.
        /// В случае неопределенности следует передавать значение «10».
        /// </remarks>
        [JsonProperty("document_code")]
        public string DocumentCode { get; set; }

        /// <summary>
        /// Данные документа, удостоверяющего личность покупателя (клиента)
        /// </summary>
        [JsonProperty("document_data")]
        public string DocumentData { get; set; }

        /// <summary>
        /// Адрес места жительства покупателя (клиента)
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }
        #endregion

        /// <summary>
        /// Получить телефон или email пользователя, если они есть, иначе ошибка
        /// </summary>
        /// <returns></returns>
        public string GetUserPhoneOrEmail()
        {
            // IsNullOrEmpty treats null and "" alike; a whitespace-only value still counts as
            // present.
            bool hasPhone = !string.IsNullOrEmpty(Phone);
            bool hasEmail = !string.IsNullOrEmpty(Email);

            //оба поля пустые, отмена фискализации
            if (!hasPhone && !hasEmail)
            {
                // With neither contact present the method throws instead of returning, so the
                // caller's fiscalization stops here.
                throw KKMExceptionExtension.FromCode((int)KkmCustomError.PhoneOrEmailNotFilled);
            }

            // When both are set, email wins and the phone is ignored.
            return hasEmail ? Email : Phone;
        }
    }
}
