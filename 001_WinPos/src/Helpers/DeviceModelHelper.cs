/*
 * Translates in both directions between the numeric model keys and display names of a fixed device
 * table. Each direction uses a linear scan, and an unknown input gets a fallback value instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinPos.Helpers
{
    public static class DeviceModelHelper
    {
        #region Private Members

        /// <summary>
        /// The table is static and shared by both lookups. Its keys need not be in order, since
        /// every lookup scans all entries.
        /// </summary>
        static Dictionary<int, string> devices = new Dictionary<int, string>() {
                                                                                    { 0, "ЭЛВЕС-МИКРО-Ф" },
                                                                                    { 13, "Триум-Ф" },
                                                                                    { 14, "ФЕЛИКС-Р Ф" },
                                                                                    { 15, "ФЕЛИКС-02К / ЕНВД" },
                                                                                    { 16, "МЕРКУРИЙ-140Ф" },
                                                                                    { 17, "МЕРКУРИЙ-114.1Ф" },
                                                                                    { 18, "ШТРИХ-ФР-Ф" },
                                                                                    { 19, "ЭЛВЕС-МИНИ-ФР-Ф" },
                                                                                    { 20, "ТОРНАДО-Ф" },
                                                                                    { 23, "ТОРНАДО-К" },
                                                                                    { 24, "ФЕЛИКС-РК / ЕНВД" },
                                                                                    { 25, "ШТРИХ-ФР-К/ ПТК" },
                                                                                    { 26, "ЭЛВЕС-ФР-К" },
                                                                                    { 27, "ФЕЛИКС-3СК" },
                                                                                    { 28, "ШТРИХ-МИНИ-ФР-К/ ПТК" },
                                                                                    { 30, "FPrint-02K / ЕНВД" },
                                                                                    { 31, "FPrint-03K / ЕНВД" },
                                                                                    { 32, "FPrint-88K / ЕНВД" },
                                                                                    { 33, "BIXOLON-01K" },
                                                                                    { 35, "FPrint-5200K / ЕНВД" },
                                                                                    { 41, "PayVKP-80K" },
                                                                                    { 42, "Аура-01ФР-KZ" },
                                                                                    { 43, "PayVKP-80KZ" },
                                                                                    { 45, "PayPPU-700K" },
                                                                                    { 46, "PayCTS-2000K" },
                                                                                    { 47, "FPrint-55 ПТК / K / ЕНВД" },
                                                                                    { 50, "Wincor Nixdorf TH-230K" },
                                                                                    { 51, "FPrint-11 ПТК / К/ ЕНВД" },
                                                                                    { 52, "FPrint-22 ПТК / K / ЕНВД" },
                                                                                    { 53, "Fprint-77 ПТК / ЕНВД" },
                                                                                    { 54, "FprintPay-01ПТК" },
                                                                                    { 57, "АТОЛ 25Ф" },
                                                                                    { 61, "АТОЛ 30Ф" },
                                                                                    { 62, "АТОЛ 55Ф" },
                                                                                    { 63, "АТОЛ 22Ф / FPrint-22 ПТК" },
                                                                                    { 64, "АТОЛ 52Ф" },
                                                                                    { 67, "АТОЛ 11Ф" },
                                                                                    { 69, "АТОЛ 77Ф" },
                                                                                    { 72, "АТОЛ 90Ф" },
                                                                                    { 74, "Эвотор СТ2Ф" },
                                                                                    { 75, "АТОЛ 60Ф" },
                                                                                    { 76, "Казначей ФА" },
                                                                                    { 77, "АТОЛ 42ФС" },
                                                                                    { 78, "АТОЛ 15Ф" },
                                                                                    { 101, "POSPrint FP410K" },
                                                                                    { 102, "МSTAR-Ф" },
                                                                                    { 103, "Мария-301 МТМ" },
                                                                                    { 104, "ПРИМ-88ТК" },
                                                                                    { 105, "ПРИМ-08ТК" },
                                                                                    { 106, "СП101ФР-К/СП402ФР-К" },
                                                                                    { 107, "ШТРИХ-КОМБО-ФР-К" },
                                                                                    { 108, "ПРИМ-07К" },
                                                                                    { 109, "МИНИ-ФП6" },
                                                                                    { 110, "ШТРИХ-М-ФР-К/ПТК" },
                                                                                    { 111, "MSTAR-TK.1" },
                                                                                    { 113, "ШТРИХ-LIGHT-ФР-К/ ПТК" },
                                                                                    { 114, "КРИСТАЛЛ СЕРВИС: ПИРИТ ФР01К" },
                                                                                    { 115, "NCR-001K" },
                                                                                    { 116, "IKC-E260T/РФ 2160" },
                                                                                    { 117, "ПОРТ FP-300/FP-550/FP-1000" },
                                                                                    { 121, "ШТРИХ-ФР-Ф (БЕЛАРУСЬ)" },
                                                                                    { 123, "Datecs: FP3530T" },
                                                                                    { 125, "ПОРТ FP-60" },
                                                                                    { 126, "Мебиус-2К/3К" },
                                                                                    { 127, "Spark-801T/115K" },
                                                                                    { 128, "ШТРИХ-ФР-К-KZ" },
                                                                                    { 118, "Штрих-М: ПТК RR-01К,02К,04К" },
                                                                                    { 119, "Штрих-М: ПТК Retail-01К" },
                                                                                    { 120, "Кристалл Сервис: PiritK" }
                                                                                };

        #endregion

        #region Public Methods

        /// <summary>
        /// First throws InvalidOperationException when no key matches; the catch turns that into
        /// the fallback name. The fallback is not in the table, so passing it back to the name
        /// lookup gives -1.
        /// </summary>
        public static string GetDeviceModel(int model)
        {
            try
            {
                return devices.Where(x => x.Key == model).First().Value;
            }
            catch (InvalidOperationException)
            {
                return "Не известное устройство";
            }
        }

        /// <summary>
        /// Names must match exactly (ordinal, case-sensitive, spaces included). A null or unknown
        /// name gives -1; 0 cannot mark "not found" because it is a real key.
        /// </summary>
        public static int GetDeviceModel(string model)
        {
            try
            {
                return devices.Where(x => x.Value == model).First().Key;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        #endregion
    }
}
