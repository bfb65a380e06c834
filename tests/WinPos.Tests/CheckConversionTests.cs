/*
 * Feeds raw cloud task JSON through Newtonsoft.Json into CheckV1 or CheckV2, hands the result to
 * the matching Check constructor, and checks how fields land. Beyond plain copying, the tests pin
 * down derived values. These include measure codes from text or numbers, mark codes kept verbatim,
 * Base64-decoded or taken as digits, and per-rate totals on corrections. Unknown units and empty
 * mark codes do not fail conversion; the error appears only when the unit or code is read. The
 * last test calls NormolizeStrings directly on a Check built in code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// Cloud tasks, read the way the queue reads them (JsonConvert into CheckV1/CheckV2), turned into Check.
    /// </summary>
    public class CheckConversionTests
    {
        [Fact]
        public void V1TaskBecomesCheck()
        {
            // A v1 task keeps cashier, cashier_inn, inn and sno flat at the top level, with
            // correction data under "correction". The first position carries a mark code; the
            // second has none.
            const string task = @"{
                ""id"": 1001, ""version"": ""v1"", ""inn"": ""7707083893"", ""sno"": 1,
                ""intent"": ""sellCorrection"", ""print"": true,
                ""cashier"": ""Иванова А.А."", ""cashier_inn"": ""500100732259"",
                ""user"": ""buyer@example.com"",
                ""positions"": [
                    { ""name"": ""Молоко 3,2%"", ""price"": 89.90, ""quantity"": 2, ""total"": 179.80,
                      ""vat"": { ""number"": ""10"", ""sum"": 16.35 }, ""measure_name"": ""шт."",
                      ""calculation_method"": ""advance"", ""calculation_subject"": ""product_practical"",
                      ""nomenclature_code"": { ""code_restored"": ""04606203098187o&zWeIyABr8l/nT"" } },
                    { ""name"": ""Картофель"", ""price"": 45.00, ""quantity"": 1.5, ""total"": 67.50,
                      ""vat"": { ""number"": ""no"", ""sum"": 0 }, ""measure_name"": ""кг"" }
                ],
                ""payments"": [ { ""type"": ""cash"", ""sum"": 200.00 }, { ""type"": ""card"", ""sum"": 47.30 } ],
                ""correction"": { ""type"": ""self"", ""date"": ""2024-03-05T00:00:00"", ""document"": ""17"", ""description"": ""Не пробит чек"" }
            }";

            // As the asserts show, the constructor regroups the flat v1 fields into Cashier,
            // Client and Company objects.
            var check = new Check(JsonConvert.DeserializeObject<CheckV1>(task));

            Assert.Equal("v1", check.Version);
            Assert.Equal(Intent.SellCorrection, check.Intent);
            Assert.Equal("Иванова А.А.", check.Cashier.Name);
            Assert.Equal("500100732259", check.Cashier.Inn);
            // The v1 "user" value lands in Client.Email. With no phone given, Phone stays null.
            Assert.Equal("buyer@example.com", check.Client.Email);
            Assert.Null(check.Client.Phone);
            Assert.Equal("7707083893", check.Company.Inn);
            Assert.Equal(1, check.Company.SNO);

            var milk = check.Positions[0];
            Assert.Equal("Молоко 3,2%", milk.Name);
            Assert.Equal("10", milk.Vat.Number);
            Assert.Equal(16.35m, milk.Vat.Sum);
            // The text "шт." maps to unit code 0, and the second position's "кг" maps to 11.
            Assert.Equal(0, milk.MeasurementUnit.GetNumberValue());
            // Snake-case calculation_method and calculation_subject strings become
            // PositionPaymentMode and PositionItemType values.
            Assert.Equal(PositionPaymentMode.Advance, milk.CalculationMethod);
            Assert.Equal(PositionItemType.ProductPractical, milk.CalculationSubject);
            // A code_restored value is kept verbatim in MarkCode.Unknown. A position without
            // nomenclature_code gets a null MarkCode.
            Assert.Equal("04606203098187o&zWeIyABr8l/nT", milk.MarkCode.Unknown);
            Assert.Equal(11, check.Positions[1].MeasurementUnit.GetNumberValue());
            Assert.Null(check.Positions[1].MarkCode);

            // Payments keep their JSON order and types.
            Assert.Equal(new List<PaymentType> { PaymentType.Cash, PaymentType.Card }, check.Payments.ConvertAll(p => p.Type));
            Assert.Equal(47.30m, check.Payments[1].Sum);

            // Rates with a tax amount total Vat.Sum; "no" and "0" total the positions' sums.
            Assert.Equal(CorrectionType.Self, check.Correction.CorrectionType);
            Assert.Equal("17", check.Correction.CorrectionDocument);
            Assert.Equal(new DateTime(2024, 3, 5), check.Correction.CorrectionDate);
            // Worked numbers: the milk is the only position at "10", so SumTAX10 is its Vat.Sum of
            // 16.35. The potatoes are the only "no" position, so SumTAXNone is their total of
            // 67.50 (1.5 × 45.00). No position is at "20", so SumTAX20 stays null rather than 0.
            Assert.Equal(16.35m, check.Correction.SumTAX10);
            Assert.Equal(67.50m, check.Correction.SumTAXNone);
            Assert.Null(check.Correction.SumTAX20);
        }

        [Fact]
        public void V2TaskBecomesCheck()
        {
            // A v2 task nests cashier, company and client as objects and gives vat as a plain rate
            // string. Correction data sits under "correction_info", with base_date in
            // day.month.year form.
            const string task = @"{
                ""id"": 2002, ""version"": ""v2"", ""intent"": ""sellCorrection"",
                ""cashier"": { ""name"": ""Петров П.П."", ""inn"": ""771234567890"" },
                ""company"": { ""inn"": ""7707083893"", ""sno"": 0, ""email"": ""shop@example.com"",
                               ""place_address"": ""shop.example.com"", ""payment_address"": ""Москва, ул. Тверская, 1"" },
                ""client"": { ""phone"": ""+79161234567"" },
                ""positions"": [
                    { ""name"": ""Туфли женские"", ""price"": 4990, ""quantity"": 1, ""total"": 4990, ""vat"": ""0"",
                      ""measure"": 0, ""payment_object"": ""tm"", ""planned_status"": 1,
                      ""mark_code"": { ""gs1m"": ""MDEwNDYwMDQzOTkzMTI1NjIxNU5ocjRCcXI4ck0yUw=="" } },
                    { ""name"": ""Доставка"", ""price"": 300, ""quantity"": 1, ""total"": 300, ""vat"": ""no"", ""payment_object"": ""service"" },
                    { ""name"": ""Шоколад"", ""price"": 120, ""quantity"": 1, ""total"": 120, ""vat"": ""20"",
                      ""mark_code"": { ""ean8"": ""46012345"" } }
                ],
                ""payments"": [ { ""type"": ""card"", ""sum"": 5410 } ],
                ""correction_info"": { ""type"": ""forced"", ""base_date"": ""05.03.2024"", ""base_number"": ""Предписание 12"" }
            }";

            var check = new Check(JsonConvert.DeserializeObject<CheckV2>(task));

            Assert.Equal("v2", check.Version);
            Assert.Equal(Intent.SellCorrection, check.Intent);
            Assert.Equal("Петров П.П.", check.Cashier.Name);
            Assert.Equal("771234567890", check.Cashier.Inn);
            Assert.Equal("+79161234567", check.Client.Phone);
            // With no email in client, Email is an empty string, unlike the null Phone in the v1
            // case.
            Assert.Equal(string.Empty, check.Client.Email);
            Assert.Equal("shop@example.com", check.Company.Email);

            var shoes = check.Positions[0];
            Assert.Equal("0", shoes.Vat.Number);
            // The numeric measure 0 prints as "шт.".
            Assert.Equal("шт.", shoes.MeasurementUnit.GetPrintValue());
            Assert.Equal(PositionItemType.Tm, shoes.CalculationSubject);
            // The number planned_status 1 becomes PieceProductIsSold.
            Assert.Equal(PlaningMarkingStatus.PieceProductIsSold, shoes.PlannedStatus);
            // A gs1m value is taken as Base64. GetMarkingCode must return its decoded bytes, which
            // are expected to equal the UTF-8 bytes of the text given here.
            Assert.Equal(Encoding.UTF8.GetBytes("0104600439931256215Nhr4Bqr8rM2S"), shoes.MarkCode.GetMarkingCode());
            // A v2 position without "measure" still gets a unit: code 0.
            Assert.Equal(0, check.Positions[1].MeasurementUnit.GetNumberValue());

            // Assert.Single also fails if the one payment turned into several.
            Assert.Equal(PaymentType.Card, Assert.Single(check.Payments).Type);

            Assert.Equal(CorrectionType.Forced, check.Correction.CorrectionType);
            // The day.month.year base_date parses to a DateTime at midnight, as the v1 ISO date
            // does.
            Assert.Equal(new DateTime(2024, 3, 5), check.Correction.CorrectionDate);
            Assert.Equal("Предписание 12", check.Correction.CorrectionDocument);
            // Worked numbers: the shoes are the only "0" position, so SumTAX0 is 4990. Delivery is
            // the only "no" position, so SumTAXNone is 300.
            Assert.Equal(4990m, check.Correction.SumTAX0);
            Assert.Equal(300m, check.Correction.SumTAXNone);

            // An EAN-8 is plain digits, though valid Base64; v2 gives no tax sum and may leave
            // out the planned status.
            var chocolate = check.Positions[2];
            // The ean8 code comes back as the UTF-8 bytes of its digits, not Base64-decoded.
            Assert.Equal(Encoding.UTF8.GetBytes("46012345"), chocolate.MarkCode.GetMarkingCode());
            // Expected 20 equals 120 × 20 / 120, the tax contained in the chocolate's total of 120
            // at the 20 rate.
            Assert.Equal(20m, check.Correction.SumTAX20);
            // With planned_status absent, the status is ProductStatusNotChanged.
            Assert.Equal(PlaningMarkingStatus.ProductStatusNotChanged, chocolate.PlannedStatus);
        }

        [Fact]
        public void CorrectionWithoutPositionsHasNoRateTotals()
        {
            // A correction with payments but no positions array at all.
            const string task = @"{ ""id"": 2005, ""version"": ""v2"", ""intent"": ""sellCorrection"", ""company"": { ""sno"": 0 },
                ""payments"": [ { ""type"": ""cash"", ""sum"": 100 } ],
                ""correction_info"": { ""type"": ""self"", ""base_date"": ""05.03.2024"", ""base_number"": ""1"" } }";

            var check = new Check(JsonConvert.DeserializeObject<CheckV2>(task));

            // With nothing to sum, rate totals stay null, not 0.
            Assert.Null(check.Correction.SumTAX20);
            Assert.Null(check.Correction.SumTAXNone);
        }

        [Fact]
        public void MeasureTextGivesItsUnitsCode()
        {
            // "Шт." gives 0 just as "шт." does in the v1 test, so a capital first letter does not
            // change the code.
            Assert.Equal(73, new Measure("с").GetNumberValue());
            Assert.Equal(0, new Measure("Шт.").GetNumberValue());
            Assert.Equal(80, new Measure("Кбайт").GetNumberValue());
        }

        [Fact]
        public void UnknownMeasureFailsWhenItsUnitIsRead()
        {
            // Measure 99 names no unit. Since the Check is built outside Assert.Throws, conversion
            // itself must not throw.
            const string task = @"{ ""id"": 2003, ""version"": ""v2"", ""intent"": ""sell"", ""company"": { ""sno"": 0 },
                ""positions"": [ { ""name"": ""Кабель"", ""price"": 120, ""quantity"": 3, ""total"": 360, ""vat"": ""20"", ""measure"": 99 } ] }";

            var check = new Check(JsonConvert.DeserializeObject<CheckV2>(task));

            // The failure comes only when the unit's print value is read: a KKMException carrying
            // the UndefinedMeasure code.
            var e = Assert.Throws<KKMException>(() => check.Positions[0].MeasurementUnit.GetPrintValue());
            Assert.Equal((int)KkmCustomError.UndefinedMeasure, e.ErrorCode);
        }

        [Fact]
        public void MarkCodeWithoutACodeFailsWhenRead()
        {
            // The mark_code object is present, but its only code is empty.
            const string task = @"{ ""id"": 2004, ""version"": ""v2"", ""intent"": ""sell"", ""company"": { ""sno"": 0 },
                ""positions"": [ { ""name"": ""Сигареты"", ""price"": 180, ""quantity"": 1, ""total"": 180, ""vat"": ""20"",
                                   ""mark_code"": { ""unknown"": """" } } ] }";

            var check = new Check(JsonConvert.DeserializeObject<CheckV2>(task));

            // Reading the bytes of the empty code throws with NotFoundMartkingCode, although
            // building the Check did not.
            var e = Assert.Throws<KKMException>(() => check.Positions[0].MarkCode.GetMarkingCode());
            Assert.Equal((int)KkmCustomError.NotFoundMartkingCode, e.ErrorCode);
        }

        [Fact]
        public void NormolizeStringsCleansEachNamedCollection()
        {
            // Built in code, so text sits in three places: a position name, a print text and a
            // barcode's data.
            var check = new Check
            {
                Positions = new List<Position> { new Position { Name = "Чай зелёный ☕" } },
                Payments = new List<Payment> { new Payment { Type = PaymentType.Cash, Sum = 10m } },
                PrintPositions = new List<PrintPosition>
                {
                    new PrintPosition { Texts = "Спасибо за покупку 🙂", Barcode = new Barcode { BarcodeData = "ИНН 7707083893 ✓" } }
                }
            };

            // A payment carries no text; walking it must simply not fail.
            check.NormolizeStrings();

            // The emoji and the check mark are dropped, while the space before each stays.
            // Cyrillic letters, ё included, and digits are kept.
            Assert.Equal("Чай зелёный ", check.Positions[0].Name);
            Assert.Equal("Спасибо за покупку ", check.PrintPositions[0].Texts);
            Assert.Equal("ИНН 7707083893 ", check.PrintPositions[0].Barcode.BarcodeData);
        }
    }
}
