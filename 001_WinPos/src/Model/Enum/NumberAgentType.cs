using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Признак агента по предмету расчета
    /// </summary>
    public enum NumberAgentType
    {
        /// <summary>
        /// Values are single bits (1, 2, 4 ... 64) so they can be combined in one field.
        /// </summary>
        BankPaymentAgent = 1,
        BankPaymentSubagent = 2,
        // Платежный агент:ФФД>=1.05
        PaymentAgent = 4,
        //Платежный субагент
        PaymentSubagent = 8,
        //Поверенный
        Solicitor = 16,
        //Комиссионер
        Commissionaire = 32,
        Agent = 64,
    }

    /// <summary>
    /// Captions describe one agent kind each.
    /// </summary>
    public static class NumberAgentTypeExtensions
    {
        /// <summary>
        /// Only single-bit values match a case; a combined value such as 3 gets the fallback text.
        /// </summary>
        public static string ToDescription(this NumberAgentType entity)
        {
            switch (entity)
            {
                case NumberAgentType.BankPaymentAgent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся банковским платежным агентом";
                case NumberAgentType.BankPaymentSubagent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся банковским платежным субагентом";
                case NumberAgentType.PaymentAgent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся платежным агентом";
                case NumberAgentType.PaymentSubagent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся платежным субагентом";
                case NumberAgentType.Solicitor:
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся поверенным";
                case NumberAgentType.Commissionaire:
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся комиссионером";
                case NumberAgentType.Agent:
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся агентом и не являющимся банковским платежным агентом (субагентом), платежным агентом(субагентом), поверенным, комиссионером";
            }

            // Fallback for combined or undefined values.
            return "unknonw";
        }
    }
}
