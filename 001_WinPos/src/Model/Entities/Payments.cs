/*
 * Data classes that carry payment amounts, supplier and agent details, marking codes, barcodes,
 * sectoral and operational attributes, customer data and electronic-payment lists in JSON via
 * Newtonsoft.Json. Each JsonProperty name equals its C# property name, so renaming a property
 * leaves the JSON key unchanged. OperationCounters has no attributes and is exposed through
 * ToObject instead.
 */
using System;
using System.Collections.Generic;

namespace WinPos.Model.Entities
{
    /// <summary>
    /// Amounts per payment kind; an amount that is never set stays 0, since these decimal fields
    /// cannot be null.
    /// </summary>
    public class Payments
    {
        [Newtonsoft.Json.JsonProperty("Cash")]
        public decimal Cash { get; set; }
        [Newtonsoft.Json.JsonProperty("ElectronicPayment")]
        public decimal ElectronicPayment { get; set; }
        [Newtonsoft.Json.JsonProperty("AdvancePayment")]
        public decimal AdvancePayment { get; set; }
        [Newtonsoft.Json.JsonProperty("Credit")]
        public decimal Credit { get; set; }
        [Newtonsoft.Json.JsonProperty("CashProvision")]
        public decimal CashProvision { get; set; }
    }    

    /// <summary>
    /// Supplier contact fields; the VATIN is kept as a string.
    /// </summary>
    public class Purveyor
    {
        [Newtonsoft.Json.JsonProperty("PurveyorPhone")]
        public string PurveyorPhone { get; set; }
        [Newtonsoft.Json.JsonProperty("PurveyorName")]
        public string PurveyorName { get; set; }
        [Newtonsoft.Json.JsonProperty("PurveyorVATIN")]
        public string PurveyorVATIN { get; set; }
    }

    public class Agent
    {
        [Newtonsoft.Json.JsonProperty("PayingAgentOperation")]
        public string PayingAgentOperation { get; set; }
        [Newtonsoft.Json.JsonProperty("PayingAgentPhone")]
        public string PayingAgentPhone { get; set; }
        [Newtonsoft.Json.JsonProperty("ReceivePaymentsOperatorPhone")]
        public string ReceivePaymentsOperatorPhone { get; set; }
        [Newtonsoft.Json.JsonProperty("MoneyTransferOperatorPhone")]
        public string MoneyTransferOperatorPhone { get; set; }
        [Newtonsoft.Json.JsonProperty("MoneyTransferOperatorName")]
        public string MoneyTransferOperatorName { get; set; }
        [Newtonsoft.Json.JsonProperty("MoneyTransferOperatorAddress")]
        public string MoneyTransferOperatorAddress { get; set; }
        [Newtonsoft.Json.JsonProperty("MoneyTransferOperatorVATIN")]
        public string MoneyTransferOperatorVATIN { get; set; }
    }    

    public class GoodCodeData
    {
        [Newtonsoft.Json.JsonProperty("MarkingCode")]
        public string MarkingCode { get; set; }

        /// <summary>
        /// Newtonsoft calls ShouldSerializeMarkingCode by convention, so a null or empty code
        /// leaves the MarkingCode key out of the output.
        /// </summary>
        public bool ShouldSerializeMarkingCode()
        {
            return !String.IsNullOrEmpty(MarkingCode);
        }
    }

    /// <summary>
    /// Barcode and its type are both free strings; the type is not mapped to an enum here.
    /// </summary>
    public class BarcodePosition
    {
        [Newtonsoft.Json.JsonProperty("BarcodeType")]
        public string BarcodeType { get; set; }

        [Newtonsoft.Json.JsonProperty("Barcode")]
        public string Barcode { get; set; }
    }

    public class OperationCounters
    {
        public int CheckCount { get; set; }
        public decimal TotalChecksAmount { get; set; }
        public int CorrectionCheckCount { get; set; }
        public decimal TotalCorrectionChecksAmount { get; set; }

        /// <summary>
        /// Builds an anonymous object whose members take the property names, so it serializes as
        /// CheckCount, TotalChecksAmount, CorrectionCheckCount and TotalCorrectionChecksAmount; the
        /// values are read at call time.
        /// </summary>
        public object ToObject()
        {
            return new
            {
                CheckCount,
                TotalChecksAmount,
                CorrectionCheckCount,
                TotalCorrectionChecksAmount,
            };
        }
    }

    /// <summary>
    /// Dates and numbers are kept as strings; no format is checked here.
    /// </summary>
    public class IndustryAttribute
    {
        [Newtonsoft.Json.JsonProperty("IdentifierFOIV")]
        public string IdentifierFOIV { get; set; }
        [Newtonsoft.Json.JsonProperty("DocumentDate")]
        public string DocumentDate { get; set; }
        [Newtonsoft.Json.JsonProperty("DocumentNumber")]
        public string DocumentNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("AttributeValue")]
        public string AttributeValue { get; set; }
    }

    /// <summary>
    /// Nothing in this class relates the two values or rejects a zero Denominator.
    /// </summary>
    public class FractionalQuantity
    {
        [Newtonsoft.Json.JsonProperty("Numerator")]
        public int Numerator { get; set; }
        [Newtonsoft.Json.JsonProperty("Denominator")]
        public int Denominator { get; set; }
    }

    public class OperationalAttribute
    {
        /// <summary>
        /// Inside this class the name DateTime means this string property, so the System.DateTime
        /// type must be written in full here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DateTime")]
        public string DateTime { get; set; }
        [Newtonsoft.Json.JsonProperty("OperationID")]
        public int OperationID { get; set; }
        [Newtonsoft.Json.JsonProperty("OperationData")]
        public string OperationData { get; set; }
    }

    public class CustomerDetail
    {
        [Newtonsoft.Json.JsonProperty("Info")]
        public string Info { get; set; }
        [Newtonsoft.Json.JsonProperty("INN")]
        public string INN { get; set; }
        [Newtonsoft.Json.JsonProperty("DateOfBirth")]
        public string DateOfBirth { get; set; }
        [Newtonsoft.Json.JsonProperty("Citizenship")]
        public string Citizenship { get; set; }
        /// <summary>
        /// Nullable, so an absent document type differs from code 0; with default serializer
        /// settings, null is written as JSON null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DocumentTypeCode")]
        public int? DocumentTypeCode { get; set; }
        [Newtonsoft.Json.JsonProperty("DocumentData")]
        public string DocumentData { get; set; }
        [Newtonsoft.Json.JsonProperty("Address")]
        public string Address { get; set; }
    }    

    public class ElectronicPaymentInfo
    {
        /// <summary>
        /// The list sits under the key ElectronicPayment, the same name as its element type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ElectronicPayment")]
        public List<ElectronicPayment> ElectronicPayment { get; set; }
    }    

    public class ElectronicPayment
    {
        /// <summary>
        /// Nullable, like PaymentMethod, so a missing amount is not read as 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Amount")]
        public decimal? Amount  { get; set; }
        [Newtonsoft.Json.JsonProperty("PaymentMethod")]
        public int? PaymentMethod { get; set; }
        [Newtonsoft.Json.JsonProperty("Identifiers")]
        public string Identifiers { get; set; }
        [Newtonsoft.Json.JsonProperty("AdditionalInformation")]
        public string AdditionalInformation { get; set; }
    }
}
