/*
 * Feeds 1C JSON packages through the RPCCheckConverter.ConvertCheck overloads and checks the Check
 * each one yields: a sale package with fiscal strings, a correction package, and a list of print
 * lines. Package wraps the given fiscal-string JSON in fixed parameters and payments, so each test
 * varies only the positions. The tests cover the VAT text mapping and marking codes, which must be
 * Base64 and are kept as sent. They also cover intent and correction fields chosen from the
 * parameters, and barcode data decoded from Base64 when it can be.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// 1C packages, read the way JsonRPC1CService reads them, turned into Check by RPCCheckConverter.
    /// </summary>
    public class RpcCheckConverterTests
    {
        /// <summary>
        /// The fiscal strings are pasted into the array as they are. Cash 500 and ElectronicPayment
        /// 97.5 match the two positions of the first test.
        /// </summary>
        private static CheckPackage Package(string fiscalStrings) => JsonConvert.DeserializeObject<CheckPackage>(@"{
            ""Parameters"": { ""CashierName"": ""Сидоров С.С."", ""CashierVATIN"": ""500100732259"", ""PaymentType"": 1, ""TaxVariant"": 0,
                              ""CustomerEmail"": ""buyer@example.com"", ""CustomerPhone"": ""+79161234567"" },
            ""Positions"": { ""FiscalString"": [" + fiscalStrings + @"] },
            ""Payments"": { ""Cash"": 500, ""ElectronicPayment"": 97.5, ""AdvancePayment"": 0, ""Credit"": 0, ""CashProvision"": 0 }
        }");

        [Fact]
        public void CheckPackageBecomesCheck()
        {
            var package = Package(@"
                { ""Name"": ""Туфли женские"", ""Quantity"": 1, ""PriceWithDiscount"": 500, ""SumWithDiscount"": 500, ""DiscountSum"": 0,
                  ""Tax"": ""20"", ""VATAmount"": 83.33, ""SignMethodCalculation"": 4, ""SignCalculationObject"": 33,
                  ""MeasurementUnit"": ""шт"", ""MarkingCode"": ""MDEwNDYwMDQzOTkzMTI1NjIxNU5ocjRCcXI4ck0yUw=="" },
                { ""Name"": ""Пакет"", ""Quantity"": 1, ""PriceWithDiscount"": 97.5, ""SumWithDiscount"": 97.5, ""DiscountSum"": 0,
                  ""Tax"": ""none"", ""VATAmount"": 0, ""SignMethodCalculation"": 4, ""SignCalculationObject"": 1 }");

            // The second argument true comes out as Print false.
            var check = RPCCheckConverter.ConvertCheck(7, true, package);

            Assert.Equal(7, check.Id);
            Assert.False(check.Print);
            Assert.Equal(Intent.Sell, check.Intent);
            Assert.Equal("Сидоров С.С.", check.Cashier.Name);
            Assert.Equal("buyer@example.com", check.Client.Email);
            Assert.Equal("+79161234567", check.Client.Phone);

            var shoes = check.Positions[0];
            // Tax "20" keeps its text as the VAT number, while "none" becomes "no" below.
            Assert.Equal("20", shoes.Vat.Number);
            Assert.Equal(83.33m, shoes.Vat.Sum);
            // The unit "шт" maps to the number 0.
            Assert.Equal(0, shoes.MeasurementUnit.GetNumberValue());
            Assert.Equal(PositionPaymentMode.FullPayment, shoes.CalculationMethod);
            // SignMethodCalculation 4 gives FullPayment and SignCalculationObject 33 gives Tm.
            Assert.Equal(PositionItemType.Tm, shoes.CalculationSubject);
            // A valid Base64 marking code is stored in Unknown exactly as sent.
            Assert.Equal("MDEwNDYwMDQzOTkzMTI1NjIxNU5ocjRCcXI4ck0yUw==", shoes.MarkCode.Unknown);
            Assert.Equal("no", check.Positions[1].Vat.Number);
            Assert.Null(check.Positions[1].MarkCode);

            // Cash and ElectronicPayment become Cash and Card. The zero payments are left out,
            // hence exactly two entries.
            Assert.Equal(new List<PaymentType> { PaymentType.Cash, PaymentType.Card }, check.Payments.ConvertAll(p => p.Type));
            Assert.Equal(97.5m, check.Payments[1].Sum);
        }

        [Fact]
        public void MarkingCodeThatIsNotBase64FailsAndAServiceCodeIsDropped()
        {
            // A format template: doubled braces are literal braces, and {0} takes the marking
            // code.
            const string line = @"{{ ""Name"": ""Сигареты"", ""Quantity"": 1, ""PriceWithDiscount"": 180, ""SumWithDiscount"": 180,
                ""Tax"": ""20"", ""VATAmount"": 30, ""SignMethodCalculation"": 4, ""SignCalculationObject"": 1, ""MarkingCode"": ""{0}"" }}";

            // A code with characters outside Base64 makes the conversion throw FormatException.
            Assert.Throws<FormatException>(() => RPCCheckConverter.ConvertCheck(8, false, Package(string.Format(line, "04606203098187o&zWeIyABr8l-nT"))));

            // A code starting with bytes 0,0 is not a printable marking code and is left out.
            var check = RPCCheckConverter.ConvertCheck(9, false, Package(string.Format(line, "AAABAgME")));
            Assert.Null(check.Positions[0].MarkCode);
        }

        [Fact]
        public void CorrectionPackageBecomesCheck()
        {
            const string json = @"{
                ""Parameters"": { ""CashierName"": ""Сидоров С.С."", ""CorrectionType"": 1, ""PaymentType"": 1, ""TaxVariant"": 0,
                                  ""CorrectionBaseName"": ""Предписание ФНС"", ""CorrectionBaseDate"": ""2024-03-05T00:00:00"",
                                  ""CorrectionBaseNumber"": ""12"", ""Sum"": 1200, ""SumTAX20"": 200, ""SumTAX10"": 0 },
                ""Payments"": { ""Cash"": 0, ""ElectronicPayment"": 1200, ""AdvancePayment"": 0, ""Credit"": 0, ""CashProvision"": 0 }
            }";
            // DateParseHandling.None keeps CorrectionBaseDate as text until ToObject maps it onto
            // the package.
            var package = (JsonConvert.DeserializeObject(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject)
                .ToObject<CheckCorrectionPackage>();

            // The correction overload takes only an id, with no print flag.
            var check = RPCCheckConverter.ConvertCheck(10, package);

            Assert.Equal(Intent.SellCorrection, check.Intent);
            // CorrectionType 1 maps to Forced.
            Assert.Equal(CorrectionType.Forced, check.Correction.CorrectionType);
            Assert.Equal(new DateTime(2024, 3, 5), check.Correction.CorrectionDate);
            Assert.Equal("Предписание ФНС", check.Correction.CorrectionDescription);
            Assert.Equal("12", check.Correction.CorrectionDocument);
            Assert.Equal(1200m, check.Correction.Sum);
            Assert.Equal(200m, check.Correction.SumTAX20);
            // SumTAX10 of 0 comes out null rather than 0, while SumTAX20 of 200 is kept.
            Assert.Null(check.Correction.SumTAX10);
            var position = Assert.Single(check.Positions);
            // A single position carries the whole correction Sum of 1200.
            Assert.Equal(1200m, position.Total);
            // Only ElectronicPayment is nonzero, so there is one Card payment.
            Assert.Equal(PaymentType.Card, Assert.Single(check.Payments).Type);

            package.Parameters.PaymentType = 3;
            // PaymentType 1 gives SellCorrection and 3 gives SellReturnCorrection.
            Assert.Equal(Intent.SellReturnCorrection, RPCCheckConverter.ConvertCheck(11, package).Intent);

            package.Parameters.PaymentType = 2;
            // PaymentType 2 has no correction intent, and Assert.Throws demands a plain Exception.
            Assert.Throws<Exception>(() => RPCCheckConverter.ConvertCheck(11, package));

            // Paid by cash and card, the correction line carries the whole sum.
            package.Parameters.PaymentType = 1;
            package.Payments.Cash = 200;
            package.Payments.ElectronicPayment = 1000;
            // Cash 200 plus card 1000 still make one position of 1200.
            Assert.Equal(1200m, Assert.Single(RPCCheckConverter.ConvertCheck(12, package).Positions).Total);
        }

        [Fact]
        public void TextDocumentBecomesPrintLines()
        {
            var lines = JsonConvert.DeserializeObject<List<PrintPosition1C>>(@"[
                { ""LineType"": ""Text"", ""Text"": ""Добро пожаловать!"" },
                { ""LineType"": ""Barcode"", ""BarcodeType"": ""QR"", ""Barcode"": ""aHR0cHM6Ly9leGFtcGxlLmNvbS9yLzE="" },
                { ""LineType"": ""Barcode"", ""BarcodeType"": ""EAN13"", ""Barcode"": ""4600439931256"" }
            ]");

            // The print-line overload takes the id and the list of lines.
            var check = RPCCheckConverter.ConvertCheck(12, lines);

            Assert.Equal(12, check.Id);
            Assert.Equal("Добро пожаловать!", check.PrintPositions[0].Texts);
            // A text line carries no barcode object.
            Assert.Null(check.PrintPositions[0].Barcode);
            Assert.Equal("QR", check.PrintPositions[1].Barcode.BarcodeType);
            // QR data sent as Base64 is decoded to text.
            Assert.Equal("https://example.com/r/1", check.PrintPositions[1].Barcode.BarcodeData);
            // Not Base64: the barcode is taken as it came.
            Assert.Equal("4600439931256", check.PrintPositions[2].Barcode.BarcodeData);
        }
    }
}
