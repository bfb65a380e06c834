using System;

namespace WinPos.Helpers
{
    public static class MathUtil
    {
        /// <summary>
        /// Инкремент или декремент числа, с проверкой мин/макс
        /// </summary>
        /// <param name="num">Входное число</param>
        /// <param name="minValue">Минимальное значаение (меньше 0 возвращает 0)</param>
        /// <param name="maxVal">Максимальное значение</param>
        /// <param name="increment">Флаг инкремента числа</param>
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            // The input is clamped to [minValue, maxValue] first; text that does not parse becomes
            // 0 without being clamped.
            var validvalue = ValidateNumber(num, minValue, maxVal);

            if (increment)
            {
                // An increment never goes past maxVal: with max 10, 10 stays 10.
                validvalue = Math.Min(validvalue + 1, maxVal);
            }
            else
            {
                // A decrement stops at minValue, and never goes below 0: with min 5, 5 stays 5.
                validvalue = Math.Max(validvalue - 1, Math.Max(minValue, 0));
            }

            return validvalue;
        }

        /// <summary>
        /// Проверка числа на границы
        /// </summary>
        /// <param name="newNum">Число в виде строки</param>
        /// <param name="minValue">Минимальное значаение (меньше 0 возвращает 0)</param>
        /// <param name="maxValue">Максмальное значение</param>
        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int num;
            if (!Int32.TryParse(newNum, out num))
            {
                // Unparseable text returns 0 directly, even when 0 lies outside the given range.
                return 0;
            }

            return ValidateNumber(num, minValue, maxValue);
        }

        /// <summary>
        /// Проверка числа на границы
        /// </summary>
        /// <param name="newNum">Число</param>
        /// <param name="minValue">Минимальное значаение (меньше 0 возвращает 0)</param>
        /// <param name="maxValue">Максмальное значение</param>
        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            // Clamping applies min before max, so if minValue > maxValue the result is always
            // maxValue.
            newNum = Math.Max(newNum, minValue);
            newNum = Math.Min(newNum, maxValue);
            return newNum;
        }
    }
}
