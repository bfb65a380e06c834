/*
 * Turns incoming check packages into Model.Check objects. The three ConvertCheck overloads cover
 * different inputs. The first builds a print-only document from text and barcode lines. The second
 * builds a standalone sell or sell-return correction from correction parameters and payments. The
 * third builds a full fiscal check with cashier, client, company, agent, supplier, positions and
 * payments. The correction and fiscal overloads share GeneratePaimentsListFromPayments and the
 * static paymentTypesMapping table. ConvertAgentInfo, ConvertSupplierInfo and
 * IsMarkingValidAndPrintable serve only the fiscal overload, and every overload calls
 * NormolizeStrings on the finished check just before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Helpers
{
    public static class RPCCheckConverter
    {
        /// <summary>
        /// Keys are property names of Model.Entities.Payments, read by reflection in
        /// GeneratePaimentsListFromPayments. A property with a non-zero sum whose name has no key
        /// here makes that lookup throw KeyNotFoundException, so renaming a Payments property needs
        /// the matching key renamed too.
        /// </summary>
        static Dictionary<string, PaymentType> paymentTypesMapping = new Dictionary<string, PaymentType>
        {
            {"Cash", PaymentType.Cash },
            {"ElectronicPayment", PaymentType.Card },
            {"CashProvision", PaymentType.CounterProvisioning },
            {"Credit", PaymentType.Credit },
            {"AdvancePayment", PaymentType.Prepayment }
        };

        /// <summary>
        /// Builds a check that carries only print lines, with no intent, payments or positions set.
        /// Each incoming line keeps its type and text, and the lines are added in the order
        /// received.
        /// </summary>
        public static Model.Check ConvertCheck(int id, List<PrintPosition1C> jsonCheck)
        {
            var check = new Model.Check
            {
                Id = id,
                PrintPositions = new List<PrintPosition>()
            };
            foreach (var jsoncheckPosition in jsonCheck)
            {
                var printpositionline  = new PrintPosition
                {
                    Type = jsoncheckPosition.LineType,
                    Texts = jsoncheckPosition.Text
                };
                // The comparison is exact and case-sensitive, so a line typed "barcode" stays a
                // plain text line with no Barcode object.
                if (printpositionline.Type == "Barcode")
                {
                    printpositionline.Barcode = new Barcode();
                    printpositionline.Barcode.BarcodeType = jsoncheckPosition.BarcodeType;
                    try
                    {
                        // Barcode data is expected as Base64 of UTF-8 text; for example "QUJD"
                        // decodes to the bytes 65, 66, 67 and so to "ABC".
                        var barcodeData = Convert.FromBase64String(jsoncheckPosition.Barcode);
                        printpositionline.Barcode.BarcodeData = System.Text.Encoding.UTF8.GetString(barcodeData);

                    }
                    catch (Exception) {
                        // Any decoding failure, such as text that isn't valid Base64 or a null
                        // field, falls back to the raw value unchanged, so a barcode sent as plain
                        // text still gets printed.
                        printpositionline.Barcode.BarcodeData = jsoncheckPosition.Barcode;
                    }
                }
                check.PrintPositions.Add(printpositionline);
            }
            check.NormolizeStrings();
            return check;
        }
        /// <summary>
        /// Payments are converted first because the single synthetic position built below takes its
        /// price and total from their sum.
        /// </summary>
        public static Model.Check ConvertCheck(int id, CheckCorrectionPackage check1C)
        {
            var check = new Model.Check
            {
                Id = id,
                Payments = GeneratePaimentsListFromPayments(check1C.Payments)
            };
            check.Correction = new Correction();
            //  2	   Расход
            //  4	   Возврат расхода
            if (check1C.Parameters.PaymentType == 2 || check1C.Parameters.PaymentType == 4)
            {
                // Types 2 and 4 are rejected before the switch, so they get this message built
                // from the CorrectionCalculationSign description rather than the generic one in
                // the default branch.
                throw new Exception("Коррекция с типом расчета \"" + ((CorrectionCalculationSign)check1C.Parameters.PaymentType).ToDescription() + "\" не возможна с применением ФФД");
            }
            // Only 1 and 3 pass; any other value, for example 0 or 5, reaches the default branch
            // and throws.
            switch (check1C.Parameters.PaymentType)
            {
                //    1	   Приход
                case 1:
                    check.Intent = Intent.SellCorrection;
                    break;
                //    3	   Возврат прихода
                case 3:
                    check.Intent = Intent.SellReturnCorrection;
                    break;
                default:
                    throw new Exception($"Некорректное значение типа расчета для чека коррекции: PaymentType = {check1C.Parameters.PaymentType}");
            }
            // DateTime.Parse uses the current culture and throws FormatException for text it can't
            // read, so the base date has to be in a format the machine's culture accepts.
            check.Correction.CorrectionDate = DateTime.Parse(check1C.Parameters.CorrectionBaseDate);
            check.Correction.CorrectionDescription = check1C.Parameters.CorrectionBaseName;
            check.Correction.CorrectionDocument = check1C.Parameters.CorrectionBaseNumber;
            // The integer is cast straight to CorrectionType, so a number with no matching member
            // is kept as that raw number.
            check.Correction.CorrectionType = (CorrectionType)check1C.Parameters.CorrectionType;
            check.Correction.Sum = check1C.Parameters.Sum;
            // Each tax sum is copied only when non-zero, so a zero leaves the field at whatever a
            // new Correction starts with instead of writing an explicit 0.
            if (check1C.Parameters.SumTAX10 != decimal.Zero)
            {
                check.Correction.SumTAX10 = check1C.Parameters.SumTAX10;
            }
            if (check1C.Parameters.SumTAX20 != decimal.Zero)
            {
                check.Correction.SumTAX20 = check1C.Parameters.SumTAX20;
            }
            if (check1C.Parameters.SumTAX0 != decimal.Zero)
            {
                check.Correction.SumTAX0 = check1C.Parameters.SumTAX0;
            }
            if (check1C.Parameters.SumTAXNone != decimal.Zero)
            {
                check.Correction.SumTAXNone = check1C.Parameters.SumTAXNone;
            }
            if (check1C.Parameters.SumTAX110 != decimal.Zero)
            {
                check.Correction.SumTAX110 = check1C.Parameters.SumTAX110;
            }
            if (check1C.Parameters.SumTAX120 != decimal.Zero)
            {
                check.Correction.SumTAX120 = check1C.Parameters.SumTAX120;
            }
            if (check1C.Parameters.SumTAX22 != decimal.Zero)
            {
                check.Correction.SumTAX22 = check1C.Parameters.SumTAX22;
            }
            if (check1C.Parameters.SumTAX122 != decimal.Zero)
            {
                check.Correction.SumTAX122 = check1C.Parameters.SumTAX122;
            }
            // Only SNO is set on the company; this overload fills in no cashier, client or
            // addresses.
            check.Company = new Company
            {
                SNO = check1C.Parameters.TaxVariant
            };
            // Example: payments of Cash 100 and ElectronicPayment 50 give one position with
            // quantity 1, price 150 and total 150.
            check.Positions = new List<Position>();
            // The correction is printed as one line whose price is the total of the payments.
            var position = new Position
            {
                Name = "Коррекция",
                Quantity = 1m,
                Price = check.Payments.Sum(x => x.Sum),
                Total = check.Payments.Sum(x => x.Sum)
            };
            check.Positions.Add(position);
            check.NormolizeStrings();
            return check;
        }
        /// <summary>
        /// Builds a full fiscal check, where isElectornic only decides Print, so true gives Print =
        /// false. Header data comes from Parameters, lines from Positions.FiscalString, and
        /// payments from Payments and ElectronicPaymentInfo.
        /// </summary>
        public static Model.Check ConvertCheck(int id, bool isElectornic, Model.Entities.CheckPackage check1C)
        {
            var check = new Model.Check
            {
                Id = id,
                Print = !isElectornic,
                Cashier = new Cashier()
                {
                    Name = check1C.Parameters.CashierName,
                    Inn = check1C.Parameters.CashierVATIN
                }
            };
            var isCorrection = false;
            // A non-null CorrectionData is stored as given and switches each intent below to its
            // correction variant.
            if (check1C.Parameters.CorrectionData != null)
            {
                isCorrection = true;
                check.Correction = check1C.Parameters.CorrectionData;
            }

            // PaymentType 1 to 4 map to sell, buy, sell return and buy return. Any other value
            // matches no case and leaves Intent at its default without an error, unlike the
            // correction overload, which throws.
            switch (check1C.Parameters.PaymentType)
            {
                case 1:
                    check.Intent = isCorrection ? Intent.SellCorrection : Intent.Sell;
                    break;
                case 2:
                    check.Intent = isCorrection ? Intent.BuyCorrection : Intent.Buy;
                    break;
                case 3:
                    check.Intent = isCorrection ? Intent.SellReturnCorrection : Intent.SellReturn;
                    break;
                case 4:
                    check.Intent = isCorrection ? Intent.BuyReturnCorrection : Intent.BuyReturn;
                    break;
            }
            check.Client = new ClientV2();
            // Structured customer details, when present, take precedence over the flat
            // CustomerInfo and CustomerINN fields; email and phone come from the flat fields in
            // both branches.
            if (check1C.Parameters.CustomerDetail != null)
            {
                check.Client.Name = check1C.Parameters.CustomerDetail.Info;
                check.Client.Inn = check1C.Parameters.CustomerDetail.INN;
                check.Client.Birthdate = check1C.Parameters.CustomerDetail.DateOfBirth;
                check.Client.Citizenship = check1C.Parameters.CustomerDetail.Citizenship;
                check.Client.DocumentData = check1C.Parameters.CustomerDetail.DocumentData;
                check.Client.Address = check1C.Parameters.CustomerDetail.Address;
                // DocumentCode is a string, so the numeric type code is turned into text only when
                // it has a value and otherwise stays unset.
                if (check1C.Parameters.CustomerDetail.DocumentTypeCode.HasValue) {
                    check.Client.DocumentCode = check1C.Parameters.CustomerDetail.DocumentTypeCode.Value.ToString();
                }
                
            }
            else
            {
                check.Client.Name = check1C.Parameters.CustomerInfo;
                check.Client.Inn = check1C.Parameters.CustomerINN;
            }
            check.Client.Email = check1C.Parameters.CustomerEmail;
            check.Client.Phone = check1C.Parameters.CustomerPhone;
            check.Company = new Company();
            check.Company.SNO = (int)check1C.Parameters.TaxVariant;
            check.Company.Email = check1C.Parameters.SenderEmail;
            check.Company.PlaceAddress = check1C.Parameters.PlaceSettle;
            check.Company.PaymentAddress = check1C.Parameters.AddressSettle;
            // Agent info is built when either the sign or the data is present, so a sign alone
            // still yields an AgentInfo with only its Type filled in.
            if (check1C.Parameters.AgentData != null || check1C.Parameters.AgentSign != null)
            {
                check.AgentInfo = ConvertAgentInfo(check1C.Parameters.AgentSign, check1C.Parameters.AgentData);
            }

            if (check1C.Parameters.PurveyorData != null)
            {
                check.SupplierInfo = ConvertSupplierInfo(check1C.Parameters.PurveyorData);
            }

            if (check1C.Parameters.UserAttribute != null)
            {
                check.AdditionalUserProps = check1C.Parameters.UserAttribute;
            }

            // Unlike the user attribute above, the additional attribute is copied even when it is
            // null.
            check.AdditionalCheckProps = check1C.Parameters.AdditionalAttribute;
            if (check1C.Parameters.OperationalAttribute != null)
            {
                check.OperatingCheckProps =  new OperatingCheckProps();
                check.OperatingCheckProps.TimeStamp = check1C.Parameters.OperationalAttribute.DateTime;
                check.OperatingCheckProps.Name = check1C.Parameters.OperationalAttribute.OperationID.ToString();
                check.OperatingCheckProps.Value = check1C.Parameters.OperationalAttribute.OperationData;
            }

            if (check1C.Parameters.IndustryAttribute != null)
            {
                // The single IndustryAttribute becomes a one-element list.
                check.SectoralCheckProps = new List<SectoralCheckProps> {
                    new SectoralCheckProps {FederalId = check1C.Parameters.IndustryAttribute.IdentifierFOIV,
                    Date = check1C.Parameters.IndustryAttribute.DocumentDate, 
                    Number = check1C.Parameters.IndustryAttribute.DocumentNumber,
                    Value= check1C.Parameters.IndustryAttribute.AttributeValue}
                };
            }

            // Both nullable values are copied only when set, so absent ones leave the check's own
            // defaults.
            if (check1C.Parameters.OperationOnline != null)
            {
                check.Internet = check1C.Parameters.OperationOnline.Value;
            }
            if (check1C.Parameters.TimeZone != null)
            {
                check.TimeZone = check1C.Parameters.TimeZone.Value;
            }

            check.Positions = new List<Position>();
            // Each fiscal string becomes one position in input order. Positions and its
            // FiscalString must be non-null, or the loop throws NullReferenceException.
            foreach (var fiscalString in check1C.Positions.FiscalString)
            {
                var position = new Position();
                position.Name = fiscalString.Name;
                // Price and Total take the values after discount, while DiscountSum is kept
                // separately in Discount.
                position.Quantity = (decimal)fiscalString.Quantity;
                position.Price = (decimal)fiscalString.PriceWithDiscount;
                position.Total = (decimal)fiscalString.SumWithDiscount;
                position.Discount = fiscalString.DiscountSum;
                position.Department = fiscalString.Department;
                position.Vat = new Vat(fiscalString.Tax, Convert.ToDecimal(fiscalString.TaxSum));
                // Both sign numbers are cast directly to the PositionPaymentMode and
                // PositionItemType enums, so the incoming codes must use the same numbering as
                // those enums.
                position.CalculationMethod = (PositionPaymentMode)fiscalString.SignMethodCalculation;
                position.CalculationSubject = (PositionItemType)fiscalString.SignCalculationObject;
                if (fiscalString.AgentData != null || fiscalString.SignSubjectCalculationAgent != null)
                {
                    position.AgentInfo = ConvertAgentInfo(fiscalString.SignSubjectCalculationAgent, fiscalString.AgentData);
                }
                if (fiscalString.PurveyorData != null)
                {
                    position.SupplierInfo = ConvertSupplierInfo(fiscalString.PurveyorData);
                }
                if (!string.IsNullOrEmpty(fiscalString.MeasurementUnit))
                {
                    position.MeasurementUnit = new Measure(fiscalString.MeasurementUnit);
                }
                if (fiscalString.FractionalQuantity != null)
                {
                    position.MarkQuantity = new MarkQuantity 
                    { 
                        Numerator = fiscalString.FractionalQuantity.Numerator,
                        Denominator = fiscalString.FractionalQuantity.Denominator
                    };
                }
                // A marking code can arrive in two places and both are tested. When both pass, the
                // position-level MarkingCode below replaces the one taken from GoodCodeData.
                if (fiscalString.GoodCodeData != null && IsMarkingValidAndPrintable(fiscalString.GoodCodeData.MarkingCode))
                {
                    // The Base64 text is stored in Unknown exactly as received, not the decoded
                    // bytes.
                    position.MarkCode = new MarkCode
                    {
                        Unknown = fiscalString.GoodCodeData.MarkingCode
                    };
                }
                if (IsMarkingValidAndPrintable(fiscalString.MarkingCode))
                {
                    position.MarkCode = new MarkCode
                    {
                        Unknown = fiscalString.MarkingCode
                    };
                }
                position.CountryOfOrigin = fiscalString.CountryOfOrigin;
                position.CustomsDeclaration = fiscalString.CustomsDeclaration;
                position.UserData = fiscalString.AdditionalAttribute;
                position.ExciseAmount = fiscalString.ExciseAmount;

                if (fiscalString.IndustryAttribute != null)
                {
                    position.SectoralItemProps = new List<SectoralCheckProps> {
                        new SectoralCheckProps {FederalId = fiscalString.IndustryAttribute.IdentifierFOIV,
                        Date = fiscalString.IndustryAttribute.DocumentDate,
                        Number = fiscalString.IndustryAttribute.DocumentNumber,
                        Value= fiscalString.IndustryAttribute.AttributeValue}
                    };
                }
                // Every position gets the not-changed planned marking status, whatever its data.
                position.PlannedStatus = PlaningMarkingStatus.ProductStatusNotChanged;
                check.Positions.Add(position);
            }

            // Only payment kinds with a non-zero sum end up in this list.
            check.Payments = GeneratePaimentsListFromPayments(check1C.Payments);

            // Cashless details are added alongside Payments. Each entry must carry Amount and
            // PaymentMethod, because .Value on an empty nullable throws InvalidOperationException.
            if (check1C.ElectronicPaymentInfo != null)
            {
                check.CashlessPayments = new List<CashlessPayment>();
                foreach (var comingPayment in check1C.ElectronicPaymentInfo.ElectronicPayment)
                {
                    var cashlessPayment = new CashlessPayment();
                    cashlessPayment.Sum = comingPayment.Amount.Value;
                    cashlessPayment.Id = comingPayment.Identifiers;
                    cashlessPayment.Method = comingPayment.PaymentMethod.Value;
                    cashlessPayment.AdditionalInfo = comingPayment.AdditionalInformation;
                    check.CashlessPayments.Add(cashlessPayment);
                }
            }
            check.NormolizeStrings();
            return check;
        }


        /// <summary>
        /// Walks every public property of Payments by reflection. A new property there becomes a
        /// payment kind here, provided it is a decimal and has a key in paymentTypesMapping.
        /// Example: Cash = 100, ElectronicPayment = 50 and the rest 0 give two entries, Cash 100
        /// and Card 50.
        /// </summary>
        private static List<Payment> GeneratePaimentsListFromPayments(Model.Entities.Payments payments)
        {
            var output = new List<Payment>();
            foreach (var payment in payments.GetType().GetProperties())
            {
                // Only need values with a non-zero sum
                decimal currentValue = (decimal)payment.GetValue(payments);
                if (currentValue != 0)
                {
                    var currentPayment = new Payment
                    {
                        Type = paymentTypesMapping[payment.Name],
                        Sum = currentValue,
                    };
                    output.Add(currentPayment);
                }
            }
            return output;
        }

        /// <summary>
        /// Copies the supplier name and INN, and splits a comma-separated phone string into a list.
        /// For example "111,222" gives two entries; parts are not trimmed, so "111, 222" keeps a
        /// leading space on the second.
        /// </summary>
        static SupplierInfo ConvertSupplierInfo(Model.Entities.Purveyor purveyorData)
        {
            SupplierInfo supplierInfo = new SupplierInfo();
            if (!String.IsNullOrEmpty(purveyorData.PurveyorPhone))
            {
                supplierInfo.Phones = new List<string>(purveyorData.PurveyorPhone.Split(new char[] { ','}));
            }
            supplierInfo.Name = purveyorData.PurveyorName;
            supplierInfo.INN = purveyorData.PurveyorVATIN;
            return supplierInfo;
        }

        static AgentInfo ConvertAgentInfo(int? signSubjectCalculationAgent, Model.Entities.Agent agentData)
        {
            AgentInfo agentInfo = new AgentInfo();
            // Type is built as a power of two: sign 3 gives 8 and sign 1 gives 2. A null sign or a
            // sign of 0 gives 0 rather than 1.
            agentInfo.Type = (NumberAgentType)(!signSubjectCalculationAgent.HasValue || signSubjectCalculationAgent == 0 ? 0 : (int)Math.Pow(2, signSubjectCalculationAgent.Value));
            // Without data, only Type is filled in, which is how a sign-only call returns.
            if (agentData == null)
            {
                return agentInfo;
            }
            // Each sub-object is created only when at least one of its source fields has text, so
            // with no text it stays null rather than being an empty object.
            if (!String.IsNullOrEmpty(agentData.PayingAgentOperation) || !String.IsNullOrEmpty(agentData.PayingAgentPhone))
            {
                agentInfo.PayingAgent = new PayingAgentInfo();
                agentInfo.PayingAgent.Operation = agentData.PayingAgentOperation;
                if (!String.IsNullOrEmpty(agentData.PayingAgentPhone))
                {
                    agentInfo.PayingAgent.Phones = new List<string>(agentData.PayingAgentPhone.Split(new char[] { ','}));
                }
            }
            if (!String.IsNullOrEmpty(agentData.ReceivePaymentsOperatorPhone))
            {
                agentInfo.ReceivePaymentsOperator = new ReceivePaymentsOperatorInfo();
                agentInfo.ReceivePaymentsOperator.Phones = new List<string>(agentData.ReceivePaymentsOperatorPhone.Split(new char[] { ','}));
            }
            if (!String.IsNullOrEmpty(agentData.MoneyTransferOperatorPhone) || 
                !String.IsNullOrEmpty(agentData.MoneyTransferOperatorName) ||
                !String.IsNullOrEmpty(agentData.MoneyTransferOperatorAddress) ||
                !String.IsNullOrEmpty(agentData.MoneyTransferOperatorVATIN))
            {
                agentInfo.MoneyTransferOperator = new MoneyTransferOperatorInfo();
                if (!String.IsNullOrEmpty(agentData.MoneyTransferOperatorPhone))
                {
                    agentInfo.MoneyTransferOperator.Phones = new List<string>(agentData.MoneyTransferOperatorPhone.Split(new char[] { ','}));
                }
                agentInfo.MoneyTransferOperator.Name = agentData.MoneyTransferOperatorName;
                agentInfo.MoneyTransferOperator.Address = agentData.MoneyTransferOperatorAddress;
                agentInfo.MoneyTransferOperator.Inn = agentData.MoneyTransferOperatorVATIN;
            }
            return agentInfo;
        }

        /// <summary>
        /// Returns false for a null or empty code and for a code whose first two decoded bytes
        /// equal one of the listed pairs. Anything else returns true, including a code that decodes
        /// to fewer than two bytes. Text that isn't valid Base64 makes FromBase64String throw
        /// FormatException, which is not caught here and ends the whole ConvertCheck call.
        /// </summary>
        static bool IsMarkingValidAndPrintable(string markCode)
        { 
            if (string.IsNullOrEmpty(markCode))
            {
                return false;
            }
            // Take(2) gives a shorter array for one-byte input, and that array then matches none
            // of the pairs.
            var decodedMarking = Convert.FromBase64String(markCode).Take(2).ToArray();
            if (decodedMarking.SequenceEqual(new byte[] { 0, 0 }) || 
                decodedMarking.SequenceEqual(new byte[] { 69, 8 }) ||
                decodedMarking.SequenceEqual(new byte[] { 69, 13 }) ||
                decodedMarking.SequenceEqual(new byte[] { 73, 14 }))
            {
                return false;
            }
            return true;
        }


    }
}
