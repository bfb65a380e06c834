/*
 * Lists the agent kinds with their snake-case serialised names and gives each a long Russian
 * description of the role the seller acts in as that kind of agent.
 */
using System.Runtime.Serialization;
using System;

namespace WinPos.Model.Enum
{
    /// <summary>
    /// Типы агентов
    /// </summary>
    public enum NumberAgentType
    {
        /// <summary>
        /// Банковский платежный агент
        /// </summary>
        [EnumMember(Value = "bank_payment_agent")]
        BankPaymentAgent = 0,
        /// <summary>
        /// Банковский платежный субагент
        /// </summary>
        [EnumMember(Value = "bank_payment_subagent")]
        BankPaymentSubagent = 2,
        /// <summary>
        /// Платежный агент
        /// </summary>
        [EnumMember(Value = "payment_agent")]
        PaymentAgent = 4,
        /// <summary>
        /// Платежный суагент
        /// </summary>
        [EnumMember(Value = "payment_subagent")]
        PaymentSubagent = 8,
        /// <summary>
        /// Поверенный
        /// </summary>
        [EnumMember(Value = "solicitor")]
        Solicitor = 16,
        /// <summary>
        /// Комиссионер
        /// </summary>
        [EnumMember(Value = "commissionaire")]
        Commissionaire = 32,
        /// <summary>
        /// Агент
        /// </summary>
        [EnumMember(Value = "agent")]
        Agent = 64
    }

    public static class NumberAgentTypeExtensions
    {
        /// <summary>
        /// The values 2 to 64 are powers of two and BankPaymentAgent is 0, but the enum has no
        /// Flags attribute and the switch matches single values only. A combined value such as
        /// PaymentAgent | PaymentSubagent = 12 has no case and returns the fallback.
        /// </summary>
        public static string ToDescription(this NumberAgentType entity)
        {
            // Because 0 is BankPaymentAgent, a field that is never assigned reads as a bank
            // payment agent rather than as no agent.
            switch (entity)
            {
                case NumberAgentType.BankPaymentAgent:
                    // Texts for 0, 2, 4 and 8 describe serving the customer as a bank payment
                    // agent, a bank payment subagent, a payment agent and a payment subagent.
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся банковским платежным агентом";
                case NumberAgentType.BankPaymentSubagent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся банковским платежным субагентом";
                case NumberAgentType.PaymentAgent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся платежным агентом";
                case NumberAgentType.PaymentSubagent:
                    return "Оказание услуг покупателю (клиенту) пользователем, являющимся платежным субагентом";
                case NumberAgentType.Solicitor:
                    // Texts for 16, 32 and 64 describe settling with the customer as an attorney,
                    // a commission agent, or any other agent.
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся поверенным";
                case NumberAgentType.Commissionaire:
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся комиссионером";
                case NumberAgentType.Agent:
                    return "Осуществление расчета с покупателем (клиентом) пользователем, являющимся агентом и не являющимся банковским платежным агентом (субагентом), платежным агентом(субагентом), поверенным, комиссионером";
            }

            return "unknonw";
        }
    }
}
