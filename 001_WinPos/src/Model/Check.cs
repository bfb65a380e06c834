/*
 * Holds one receipt in a single internal shape, and builds that shape from two incoming formats.
 * The CheckV1 and CheckV2 constructors copy field by field into new objects, and most nested
 * string fields that are null or empty become String.Empty. Each constructor then builds the
 * correction totals from the converted positions and finally strips unwanted characters from the
 * strings it can reach through NormolizeStrings. The correction totals are read from Positions, so
 * that list must be filled before the correction is created. CreateCashInCheck builds a minimal
 * one-position check instead, and ToJson writes the result with Newtonsoft.Json under the
 * JsonProperty names below.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WinPos.Model.Enum;
using WinPos.Model.Entities;
using System.Text.RegularExpressions;
using Atol.Drivers10.Fptr;

namespace WinPos.Model
{
    public class Check
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Set to "v1" or "v2" by the converting constructors to record which input shape the check
        /// came from; CreateCashInCheck and the parameterless constructor leave it null.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// When the "print" key is absent on read, Json.NET populates the declared default false
        /// for this property.
        /// </summary>
        [JsonProperty("print", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool Print { get; set; }

        /// <summary>
        /// Read and written as the enum member's name rather than its number.
        /// </summary>
        [JsonProperty("intent"), JsonConverter(typeof(StringEnumConverter))]
        public Intent Intent { get; set; }

        [JsonProperty("cashier")]
        public Cashier Cashier { get; set; }

        [JsonProperty("agent_info")]
        public AgentInfo AgentInfo { get; set; }

        [JsonProperty("supplier_info")]
        public SupplierInfo SupplierInfo { get; set; }

        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }

        [JsonProperty("cashless_payments")]
        public List<CashlessPayment> CashlessPayments { get; set; }

        /// <summary>
        /// Like Print, a missing "internet" key reads as false.
        /// </summary>
        [JsonProperty("internet", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool Internet { get; set; }

        [JsonProperty("timezone")]
        public int TimeZone { get; set; }

        /// <summary>
        /// Filled from the source positions by both constructors; it stays null when the source has
        /// none, and then every per-rate correction total comes out null.
        /// </summary>
        [JsonProperty("positions")]
        public List<Position> Positions { get; set; }

        /// <summary>
        /// Neither converting constructor fills this list, but NormolizeStrings still walks its
        /// items if it is set.
        /// </summary>
        [JsonProperty("print_positions")]
        public List<PrintPosition> PrintPositions { get; set; }

        [JsonProperty("correction")]
        public Correction Correction { get; set; }

        /// <summary>
        /// Typed as ClientV2 for both inputs; the v1 constructor fills only Name, Inn and one of
        /// Phone or Email.
        /// </summary>
        [JsonProperty("client")]
        public ClientV2 Client { get; set; }

        [JsonProperty("company")]
        public Company Company { get; set; }

        [JsonProperty("additional_user_props")]
        public AdditionalUserProps AdditionalUserProps { get; set; }

        /// <summary>
        /// A plain string held on Check itself, so it is cleaned by the string pass at the end of
        /// NormolizeStrings.
        /// </summary>
        [JsonProperty("additional_check_props")]
        public string AdditionalCheckProps { get; set; }

        [JsonProperty("operating_check_props")]
        public OperatingCheckProps OperatingCheckProps { get; set; }

        /// <summary>
        /// The list type comes from outside the WinPos.exe module and is not among the lists
        /// NormolizeStrings names, so the strings inside its items are not cleaned.
        /// </summary>
        [JsonProperty("sectoral_check_props")]
        public List<SectoralCheckProps> SectoralCheckProps { get; set; }

        /// <summary>
        /// Builds a check with one position whose Total is cashInSumm and every other position
        /// field at its default. Version, Intent and the payment lists are left unset, and
        /// NormolizeStrings is not called, so the cashier strings keep any characters the
        /// converting constructors would strip.
        /// </summary>
        public static Check CreateCashInCheck(Command command, decimal cashInSumm)
        {
            return new Check()
            {
                Cashier = new Cashier
                {
                    Name = command.Cashier,
                    Inn = command.CashierVATIN,
                },
                Print = command.PrintRequired,
                Positions = new List<Position> { new Position { Total = cashInSumm } }
            };
        }

        /// <summary>
        /// Every property starts at its default, so all lists and nested records are null until
        /// set.
        /// </summary>
        public Check()
        {
        }

        /// <summary>
        /// Converts a v1 receipt, where the cashier, client contact and company data arrive as flat
        /// strings on the check itself. The order of the steps matters: positions come before the
        /// correction, and NormolizeStrings runs last so that it sees every copied string.
        /// </summary>
        public Check(CheckV1 check)
        {
            this.Id = check.Id;
            this.Version = "v1";
            this.Print = check.Print;
            this.Intent = check.Intent;

            // A null or empty cashier name leaves Cashier null instead of creating an empty
            // record, and the cashier INN is then dropped as well.
            if (String.IsNullOrEmpty(check.Cashier) == false)
            {
                this.Cashier = new Cashier
                {
                    Name = check.Cashier,
                    Inn = check.CashierINN
                };
            }

            // Each agent sub-record is created only when the source has it. A null or empty
            // Operation, Address, Inn or Name becomes String.Empty, while Phones is assigned
            // straight through, null included.
            if (check.AgentInfo != null)
            {
                this.AgentInfo = new AgentInfo();
                this.AgentInfo.Type = check.AgentInfo.Type;
                if (check.AgentInfo.PayingAgent != null)
                {
                    this.AgentInfo.PayingAgent = new PayingAgentInfo
                    {
                        Operation = String.IsNullOrEmpty(check.AgentInfo.PayingAgent.Operation) == false ?
                                       check.AgentInfo.PayingAgent.Operation : String.Empty,
                        Phones = check.AgentInfo.PayingAgent.Phones != null ? check.AgentInfo.PayingAgent.Phones : null
                    };
                }
                if (check.AgentInfo.ReceivePaymentsOperator != null)
                {
                    this.AgentInfo.ReceivePaymentsOperator = new ReceivePaymentsOperatorInfo
                    {
                        Phones = check.AgentInfo.ReceivePaymentsOperator.Phones != null ? check.AgentInfo.ReceivePaymentsOperator.Phones : null
                    };
                }
                if (check.AgentInfo.MoneyTransferOperator != null)
                {
                    this.AgentInfo.MoneyTransferOperator = new MoneyTransferOperatorInfo()
                    {
                        Phones = check.AgentInfo.MoneyTransferOperator.Phones != null ? check.AgentInfo.MoneyTransferOperator.Phones : null,
                        Address = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Address) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Address : String.Empty,
                        Inn = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Inn) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Inn : String.Empty,
                        Name = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Name) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Name : String.Empty
                    };
                }
            }

            // INN and Name are tested for null only; the result matches the IsNullOrEmpty tests
            // used elsewhere, because an empty string stays empty either way.
            if (check.SupplierInfo != null)
            {
                this.SupplierInfo = new Model.SupplierInfo()
                {
                    Phones = check.SupplierInfo.Phones != null ? check.SupplierInfo.Phones : null,
                    INN = check.SupplierInfo.INN != null ? check.SupplierInfo.INN : String.Empty,
                    Name = check.SupplierInfo.Name != null ? check.SupplierInfo.Name : String.Empty
                };
            }

            if (check.Client != null)
            {
                this.Client = new ClientV2()
                {
                    Name = String.IsNullOrEmpty(check.Client.Name) == false ? check.Client.Name : String.Empty,
                    Inn = String.IsNullOrEmpty(check.Client.Inn) == false ? check.Client.Inn : String.Empty
                };
            }

            // check.User holds either a phone or an email. With every '+' removed, a value made
            // only of digits, such as "+123456", is stored unchanged as Phone, '+' included.
            // Anything else, such as "12-34" or a lone "+", goes to Email. A Client is created for
            // it if the source had none.
            if (String.IsNullOrEmpty(check.User) == false)
            {
                if (this.Client == null)
                    this.Client = new ClientV2();

                if (Regex.IsMatch(check.User.Replace("+", String.Empty), "^[0-9]+$"))
                    this.Client.Phone = check.User;
                else
                    this.Client.Email = check.User;
            }

            this.AdditionalCheckProps = check.AdditionalCheckProps;

            if (check.AdditionalUserProps != null)
            {
                this.AdditionalUserProps = new AdditionalUserProps()
                {
                    Name = String.IsNullOrEmpty(check.AdditionalUserProps.Name) == false ?
                                        check.AdditionalUserProps.Name : String.Empty,
                    Value = String.IsNullOrEmpty(check.AdditionalUserProps.Value) == false ?
                                        check.AdditionalUserProps.Value : String.Empty
                };
            }
            // Company is created unconditionally, so a converted v1 check never has a null
            // Company, even when all the source fields are empty.
            this.Company = new Company()
            {
                Email = String.IsNullOrEmpty(check.SenderEmail) == false ?
                            check.SenderEmail : String.Empty,
                PaymentAddress = string.IsNullOrEmpty(check.PaymentAddress) == false ?
                            check.PaymentAddress : String.Empty,
                PlaceAddress = String.IsNullOrEmpty(check.PlaceAddress) == false ?
                            check.PlaceAddress : String.Empty,
                Inn = String.IsNullOrEmpty(check.Inn) == false ?
                            check.Inn : String.Empty,
                SNO = check.Sno
            };
            this.Internet = check.Internet;
            this.TimeZone = check.TimeZone;

            if (check.Positions != null)
            {
                this.Positions = new List<Position>();
                foreach (PositionV1 p in check.Positions)
                {
                    // Each field is copied onto a new Position. The v1 Vat object is taken as
                    // given, while v2 rebuilds it from a rate string.
                    Position position = new Position();
                    position.Name = p.Name;
                    position.Price = p.Price;
                    position.Quantity = p.Quantity;
                    position.Total = p.Total;
                    position.Discount = p.Discount;
                    position.CalculationMethod = p.CalculationMethod;
                    position.CalculationSubject = p.CalculationSubject;
                    position.CountryOfOrigin = p.CountryOfOrigin;
                    position.CustomsDeclaration = p.CustomsDeclaration;
                    position.ExciseAmount = p.ExciseAmount;
                    position.UserData = p.UserData;
                    position.Vat = p.Vat;
                    position.Department = p.Department;
                    // v1 carries no planned marking status, so every converted v1 position is
                    // marked as unchanged.
                    position.PlannedStatus = PlaningMarkingStatus.ProductStatusNotChanged;

                    if (p.AgentInfo != null)
                    {
                        position.AgentInfo = new AgentInfo();
                        position.AgentInfo.Type = p.AgentInfo.Type;
                        if (p.AgentInfo.PayingAgent != null)
                        {
                            position.AgentInfo.PayingAgent = new PayingAgentInfo
                            {
                                Operation = String.IsNullOrEmpty(p.AgentInfo.PayingAgent.Operation) == false ?
                                       p.AgentInfo.PayingAgent.Operation : String.Empty,
                                Phones = p.AgentInfo.PayingAgent.Phones != null ? p.AgentInfo.PayingAgent.Phones : null
                            };
                        }
                        if (p.AgentInfo.ReceivePaymentsOperator != null)
                        {
                            position.AgentInfo.ReceivePaymentsOperator = new ReceivePaymentsOperatorInfo
                            {
                                Phones = p.AgentInfo.ReceivePaymentsOperator.Phones != null ? p.AgentInfo.ReceivePaymentsOperator.Phones : null
                            };
                        }
                        if (p.AgentInfo.MoneyTransferOperator != null)
                        {
                            position.AgentInfo.MoneyTransferOperator = new MoneyTransferOperatorInfo()
                            {
                                Phones = p.AgentInfo.MoneyTransferOperator.Phones != null ? p.AgentInfo.MoneyTransferOperator.Phones : null,
                                Address = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Address) == false ?
                                       p.AgentInfo.MoneyTransferOperator.Address : String.Empty,
                                Inn = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Inn) == false ?
                                       p.AgentInfo.MoneyTransferOperator.Inn : String.Empty,
                                Name = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Name) == false ?
                                       p.AgentInfo.MoneyTransferOperator.Name : String.Empty
                            };
                        }
                    }

                    if (p.SupplierInfo != null)
                    {
                        position.SupplierInfo = new Model.SupplierInfo()
                        {
                            Phones = p.SupplierInfo.Phones != null ? p.SupplierInfo.Phones : null,
                            INN = p.SupplierInfo.INN != null ? p.SupplierInfo.INN : String.Empty,
                            Name = p.SupplierInfo.Name != null ? p.SupplierInfo.Name : String.Empty
                        };
                    }

                    // An absent or empty unit string falls back to Measure(0), so MeasurementUnit
                    // is never null after conversion.
                    if (String.IsNullOrEmpty(p.MeasurementUnit) == false)
                    {
                        position.MeasurementUnit = new Measure(p.MeasurementUnit);
                    }
                    else
                    {
                        position.MeasurementUnit = new Measure(0);
                    }

                    // The restored code string is put into MarkCode.Unknown; no other MarkCode
                    // field is set.
                    if (p.NomenclatureCode != null)
                    {
                        position.MarkCode = new MarkCode()
                        {
                            Unknown = p.NomenclatureCode.CodeStringRestored
                        };
                    }

                    this.Positions.Add(position);
                }
            }

            // New Payment objects carry only Sum and Type, and the new list is separate from the
            // source list.
            if (check.Payments != null)
            {
                this.Payments = new List<Payment>();
                foreach (Payment p in check.Payments)
                {
                    this.Payments.Add(new Payment
                    {
                        Sum = p.Sum,
                        Type = p.Type
                    });
                }
            }

            // Copied the same way. CashlessPayments is not one of the lists NormolizeStrings
            // walks, so the strings in these items are kept as received.
            if (check.CashlessPayments != null)
            {
                this.CashlessPayments = new List<CashlessPayment>();
                foreach (var p in check.CashlessPayments)
                {
                    this.CashlessPayments.Add(new CashlessPayment
                    {
                        Sum = p.Sum,
                        Id = p.Id,
                        Method = p.Method,
                        AdditionalInfo = p.AdditionalInfo
                    });
                }
            }
            // This runs after Positions is filled because the per-rate totals are read from
            // this.Positions. CreateCorrectionObject also sets this.Correction itself, so the
            // assignment here stores the same object.
            if (check.Correction != null)
            {
                this.Correction = CreateCorrectionObject(check.Correction, this.Positions);
            }

            // This is the last step, so every string copied above is cleaned, including the
            // strings inside positions and payments.
            NormolizeStrings();
        }

        /// <summary>
        /// Converts a v2 receipt, where the cashier, client and company arrive as nested objects
        /// and each position gives its VAT as a rate string. check.Company is read without a null
        /// test, so a v2 input must carry a company or a NullReferenceException is thrown.
        /// </summary>
        public Check(CheckV2 check)
        {
            this.Id = check.Id;
            this.Version = "v2";
            this.Print = check.Print;
            this.Intent = check.Intent;

            // Unlike v1, the cashier is kept whenever the object exists, even if its name is
            // empty.
            if (check.Cashier != null)
            {
                this.Cashier = new Cashier
                {
                    Name = check.Cashier.Name,
                    Inn = check.Cashier.Inn,
                };
            }

            if (check.AgentInfo != null)
            {
                this.AgentInfo = new AgentInfo();
                this.AgentInfo.Type = check.AgentInfo.Type;
                if (check.AgentInfo.PayingAgent != null)
                {
                    this.AgentInfo.PayingAgent = new PayingAgentInfo
                    {
                        Operation = String.IsNullOrEmpty(check.AgentInfo.PayingAgent.Operation) == false ?
                                       check.AgentInfo.PayingAgent.Operation : String.Empty,
                        Phones = check.AgentInfo.PayingAgent.Phones != null ? check.AgentInfo.PayingAgent.Phones : null
                    };
                }
                if (check.AgentInfo.ReceivePaymentsOperator != null)
                {
                    this.AgentInfo.ReceivePaymentsOperator = new ReceivePaymentsOperatorInfo
                    {
                        Phones = check.AgentInfo.ReceivePaymentsOperator.Phones != null ? check.AgentInfo.ReceivePaymentsOperator.Phones : null
                    };
                }
                if (check.AgentInfo.MoneyTransferOperator != null)
                {
                    this.AgentInfo.MoneyTransferOperator = new MoneyTransferOperatorInfo()
                    {
                        Phones = check.AgentInfo.MoneyTransferOperator.Phones != null ? check.AgentInfo.MoneyTransferOperator.Phones : null,
                        Address = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Address) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Address : String.Empty,
                        Inn = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Inn) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Inn : String.Empty,
                        Name = String.IsNullOrEmpty(check.AgentInfo.MoneyTransferOperator.Name) == false ?
                                       check.AgentInfo.MoneyTransferOperator.Name : String.Empty
                    };
                }
            }

            if (check.SupplierInfo != null)
            {
                this.SupplierInfo = new Model.SupplierInfo()
                {
                    Phones = check.SupplierInfo.Phones != null ? check.SupplierInfo.Phones : null,
                    INN = check.SupplierInfo.INN != null ? check.SupplierInfo.INN : String.Empty,
                    Name = check.SupplierInfo.Name != null ? check.SupplierInfo.Name : String.Empty
                };
            }

            // Every client field is copied, and each null or empty value becomes String.Empty.
            if (check.Client != null)
            {
                this.Client = new ClientV2()
                {
                    Name = String.IsNullOrEmpty(check.Client.Name) == false ? check.Client.Name : String.Empty,
                    Inn = String.IsNullOrEmpty(check.Client.Inn) == false ? check.Client.Inn : String.Empty,
                    Address = String.IsNullOrEmpty(check.Client.Address) == false ? check.Client.Address : String.Empty,
                    Birthdate = String.IsNullOrEmpty(check.Client.Birthdate) == false ? check.Client.Birthdate : String.Empty,
                    Citizenship = String.IsNullOrEmpty(check.Client.Citizenship) == false ? check.Client.Citizenship : String.Empty,
                    DocumentCode = String.IsNullOrEmpty(check.Client.DocumentCode) == false ? check.Client.DocumentCode : String.Empty,
                    DocumentData = String.IsNullOrEmpty(check.Client.DocumentData) == false ? check.Client.DocumentData : String.Empty,
                    Email = String.IsNullOrEmpty(check.Client.Email) == false ? check.Client.Email : String.Empty,
                    Phone = String.IsNullOrEmpty(check.Client.Phone) == false ? check.Client.Phone : String.Empty
                };
            }

            this.AdditionalCheckProps = check.AdditionalCheckProps;

            if (check.AdditionalUserProps != null)
            {
                this.AdditionalUserProps = new AdditionalUserProps()
                {
                    Name = String.IsNullOrEmpty(check.AdditionalUserProps.Name) == false ?
                                        check.AdditionalUserProps.Name : String.Empty,
                    Value = String.IsNullOrEmpty(check.AdditionalUserProps.Value) == false ?
                                        check.AdditionalUserProps.Value : String.Empty
                };
            }
            this.Company = new Company()
            {
                Email = String.IsNullOrEmpty(check.Company.Email) == false ?
                            check.Company.Email : String.Empty,
                PaymentAddress = string.IsNullOrEmpty(check.Company.PaymentAddress) == false ?
                            check.Company.PaymentAddress : String.Empty,
                PlaceAddress = String.IsNullOrEmpty(check.Company.PlaceAddress) == false ?
                            check.Company.PlaceAddress : String.Empty,
                Inn = String.IsNullOrEmpty(check.Company.Inn) == false
                            ? check.Company.Inn
                            : String.Empty,
                SNO = check.Company.SNO
            };

            // OperatingCheckProps is copied into a new object only when present, and otherwise
            // stays null.
            if (check.OperatingCheckProps != null)
            {
                this.OperatingCheckProps = new OperatingCheckProps
                {
                    Name = check.OperatingCheckProps.Name,
                    TimeStamp = check.OperatingCheckProps.TimeStamp,
                    Value = check.OperatingCheckProps.Value
                };
            }

            // Each sectoral record is copied into a new object. As with v1 cashless payments, this
            // list is not walked by NormolizeStrings.
            if (check.SectoralCheckProps != null)
            {
                this.SectoralCheckProps = new List<SectoralCheckProps>();
                foreach (SectoralCheckProps p in check.SectoralCheckProps)
                {
                    SectoralCheckProps sectoralCheckProps = new SectoralCheckProps();
                    sectoralCheckProps.FederalId = p.FederalId;
                    sectoralCheckProps.Date = p.Date;
                    sectoralCheckProps.Number = p.Number;
                    sectoralCheckProps.Value = p.Value;

                    this.SectoralCheckProps.Add(sectoralCheckProps);
                }
            }

            this.Internet = check.Internet;
            this.TimeZone = check.TimeZone;

            if (check.Positions != null)
            {
                this.Positions = new List<Position>();
                foreach (PositionV2 p in check.Positions)
                {
                    Position position = new Position();
                    position.Name = p.Name;
                    position.Price = p.Price;
                    position.Quantity = p.Quantity;
                    position.Total = p.Total;
                    position.Discount = p.Discount;
                    // The v2 PaymentMethod and PaymentObject map onto CalculationMethod and
                    // CalculationSubject.
                    position.CalculationMethod = p.PaymentMethod;
                    position.CalculationSubject = p.PaymentObject;
                    position.CountryOfOrigin = p.CountryOfOrigin;
                    position.CustomsDeclaration = p.CustomsDeclaration;
                    position.ExciseAmount = p.ExciseAmount;
                    position.UserData = p.UserData;
                    position.Department = p.Department;
                    position.Wholesale = p.Wholesale;
                    // The cast does not check the number against the enum's members, so an unknown
                    // value is carried through unchanged.
                    position.PlannedStatus = (PlaningMarkingStatus)p.PlannedStatus;
                    // v2 sends only the rate string, so the tax is taken out of the total at the
                    // rate's percent: "20" and "120" (20/120) give total * 20 / 120.
                    position.Vat = new Vat
                    {
                        Number = p.Vat,
                        Sum = int.TryParse(p.Vat, out var rate) ? Math.Round(p.Total * (rate % 100) / (100 + rate % 100), 2) : 0m
                    };

                    if (p.AgentInfo != null)
                    {
                        position.AgentInfo = new AgentInfo();
                        position.AgentInfo.Type = p.AgentInfo.Type;
                        if (p.AgentInfo.PayingAgent != null)
                        {
                            position.AgentInfo.PayingAgent = new PayingAgentInfo
                            {
                                Operation = String.IsNullOrEmpty(p.AgentInfo.PayingAgent.Operation) == false ?
                                       p.AgentInfo.PayingAgent.Operation : String.Empty,
                                Phones = p.AgentInfo.PayingAgent.Phones != null ? p.AgentInfo.PayingAgent.Phones : null
                            };
                        }
                        if (p.AgentInfo.ReceivePaymentsOperator != null)
                        {
                            position.AgentInfo.ReceivePaymentsOperator = new ReceivePaymentsOperatorInfo
                            {
                                Phones = p.AgentInfo.ReceivePaymentsOperator.Phones != null ? p.AgentInfo.ReceivePaymentsOperator.Phones : null
                            };
                        }
                        if (p.AgentInfo.MoneyTransferOperator != null)
                        {
                            position.AgentInfo.MoneyTransferOperator = new MoneyTransferOperatorInfo()
                            {
                                Phones = p.AgentInfo.MoneyTransferOperator.Phones != null ? p.AgentInfo.MoneyTransferOperator.Phones : null,
                                Address = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Address) == false ? p.AgentInfo.MoneyTransferOperator.Address : String.Empty,
                                Inn = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Inn) == false ? p.AgentInfo.MoneyTransferOperator.Inn : String.Empty,
                                Name = String.IsNullOrEmpty(p.AgentInfo.MoneyTransferOperator.Name) == false ? p.AgentInfo.MoneyTransferOperator.Name : String.Empty
                            };
                        }
                    }

                    if (p.SupplierInfo != null)
                    {
                        position.SupplierInfo = new Model.SupplierInfo()
                        {
                            Phones = p.SupplierInfo.Phones != null ? p.SupplierInfo.Phones : null,
                            INN = p.SupplierInfo.INN != null ? p.SupplierInfo.INN : String.Empty,
                            Name = p.SupplierInfo.Name != null ? p.SupplierInfo.Name : String.Empty
                        };
                    }

                    // A missing Measure falls back to Measure(0), as in v1.
                    if (p.Measure.HasValue)
                    {
                        position.MeasurementUnit = new Measure(p.Measure);
                    }
                    else
                    {
                        position.MeasurementUnit = new Measure(0);
                    }

                    // The source MarkCode is assigned as it is instead of being rebuilt the way v1
                    // builds it.
                    if (p.MarkCode != null)
                    {
                        position.MarkCode = p.MarkCode;
                    }

                    // MarkQuantity is copied into a new object only when present.
                    if (p.MarkQuantity != null)
                    {
                        position.MarkQuantity = new MarkQuantity()
                        {
                            Denominator = p.MarkQuantity.Denominator,
                            Numerator = p.MarkQuantity.Numerator
                        };

                    }

                    if (p.SectoralItemProps != null)
                    {
                        position.SectoralItemProps = p.SectoralItemProps;
                    }

                    this.Positions.Add(position);
                }
            }

            // Payments and cashless payments are copied the same way as in the v1 constructor.
            if (check.Payments != null)
            {
                this.Payments = new List<Payment>();
                foreach (Payment p in check.Payments)
                {
                    this.Payments.Add(new Payment
                    {
                        Sum = p.Sum,
                        Type = p.Type
                    });
                }
            }

            if (check.CashlessPayments != null)
            {
                this.CashlessPayments = new List<CashlessPayment>();
                foreach (var p in check.CashlessPayments)
                {
                    this.CashlessPayments.Add(new CashlessPayment
                    {
                        Sum = p.Sum,
                        Id = p.Id,
                        Method = p.Method,
                        AdditionalInfo = p.AdditionalInfo
                    });
                }
            }
            // This must follow the position loop, because the tax totals are summed from
            // this.Positions.
            if (check.Correction != null)
            {
                this.Correction = CreateCorrectionObject(check.Correction, this.Positions);
            }

            // Cleans the strings of everything built above, within the reach described at
            // NormolizeStrings.
            NormolizeStrings();
        }


        /// <summary>
        /// Cleans the strings reachable from this check in three checks on each public property. It
        /// descends into values whose declared type lives in the WinPos.exe module, walks the items
        /// of the three named lists, and rewrites the property itself if it is a non-empty string.
        /// A null string stays null.
        /// </summary>
        public void NormolizeStrings()
        {
            string[] collectionNames = { "Positions", "Payments", "PrintPositions" };

            foreach (var prop in GetType().GetProperties())
            {
                // The module name is compared as a literal string. Types from other assemblies,
                // such as List<T> or library types, fail this test and are not descended into
                // here.
                if (prop.PropertyType.Assembly.ManifestModule.Name == "WinPos.exe")
                {
                    ExtractClassFields(prop.GetValue(this, null));
                }

                // A list's own type never passes the assembly check above, so the items of each
                // named collection are reached only through this explicit loop. Nested objects
                // inside each item are then handled by ExtractClassFields.
                if (Array.Exists(collectionNames, e => e == prop.Name) && prop.GetValue(this, null) is System.Collections.IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        ExtractClassFields(item);
                    }
                }

                // Only non-empty strings are rewritten; a null value is left as it is.
                if (prop.PropertyType == typeof(String))
                {
                    var value = (string)prop.GetValue(this, null);
                    if (!string.IsNullOrEmpty(value))
                        prop.SetValue(this, ApplyRegexp(value));
                }
            }
        }

        /// <summary>
        /// Applies the same cleaning recursively to one object. Nested values whose declared type
        /// is in WinPos.exe are descended into, and non-empty string properties are rewritten
        /// through their setters. Collections found on the object are not walked, so
        /// Position.SectoralItemProps keeps its strings as received. A null object ends the
        /// recursion.
        /// </summary>
        private void ExtractClassFields(object obj)
        {
            if (obj == null)
            {
                return;
            }

            foreach (var prop in obj.GetType().GetProperties())
            {
                if (prop.PropertyType.Assembly.ManifestModule.Name == "WinPos.exe")
                {
                    ExtractClassFields(prop.GetValue(obj, null));
                }

                if (prop.PropertyType == typeof(String))
                {
                    var value = (string)prop.GetValue(obj, null);
                    if (!string.IsNullOrEmpty(value))
                        prop.SetValue(obj, ApplyRegexp(value));
                }
            }
        }

        /// <summary>
        /// Removes every run of characters outside the ASCII range U+0000 to U+007F and the
        /// Cyrillic block U+0400 to U+04FF. For example, "Кофе—латте" becomes "Кофелатте", because
        /// the dash is U+2014. A string made only of such characters becomes empty.
        /// </summary>
        private string ApplyRegexp(string input)
        {
            return Regex.Replace(input, @"[^\u0000-\u007F,^\u0400-\u04FF]+", String.Empty);
        }

        /// <summary>
        /// Totals one rate across the positions whose Vat.Number equals taxType. For the "no" and
        /// "0" rates the position Totals are summed, since there is no tax amount to add. For every
        /// other rate, Vat.Sum is summed. Example: two "20" positions with Vat.Sum 10 and 5 give
        /// 15. Every position must have a non-null Vat; without positions every total is null.
        /// </summary>
        public decimal? GetCorrectionTaxSum(List<Position> positions, string taxType)
        {
            Func<Position, decimal> selector = x => x.Vat.Sum;
            if (taxType == "no" || taxType == "0")
            {
                selector = x => x.Total;
            }
            // Vat.Number is matched as an exact string, so "20" and "120" positions are totalled
            // separately. A null positions list gives 0.
            decimal taxSum = positions?.Where(x => x.Vat.Number == taxType).Sum(selector) ?? 0m;
            // Any total of exactly zero is returned as null, whether nothing matched or the
            // amounts cancel out; for example, Vat.Sum values 5 and -5 give null.
            return taxSum != 0m ? taxSum : (decimal?)null;
        }

        /// <summary>
        /// Builds a new Correction from the given one, copying the header fields and Sum, and
        /// recomputes every per-rate total from positions with GetCorrectionTaxSum; any rate totals
        /// on the input are ignored. It stores the result in this.Correction before returning it.
        /// </summary>
        public Correction CreateCorrectionObject(Correction correction, List<Position> positions)
        {
            this.Correction = new Correction
            {
                CorrectionDate = correction.CorrectionDate,
                CorrectionDescription = correction.CorrectionDescription,
                CorrectionDocument = correction.CorrectionDocument,
                CorrectionType = correction.CorrectionType,
                Sum = correction.Sum,
                SumTAX0 = GetCorrectionTaxSum(positions, "0"),
                SumTAX10 = GetCorrectionTaxSum(positions, "10"),
                SumTAX110 = GetCorrectionTaxSum(positions, "110"),
                SumTAX120 = GetCorrectionTaxSum(positions, "120"),
                SumTAX20 = GetCorrectionTaxSum(positions, "20"),
                SumTAXNone = GetCorrectionTaxSum(positions, "no"),
                SumTAX5 = GetCorrectionTaxSum(positions, "5"),
                SumTAX7 = GetCorrectionTaxSum(positions, "7"),
                SumTAX105 = GetCorrectionTaxSum(positions, "105"),
                SumTAX107 = GetCorrectionTaxSum(positions, "107"),
                SumTAX22 = GetCorrectionTaxSum(positions, "22"),
                SumTAX122 = GetCorrectionTaxSum(positions, "122")
            };
            return this.Correction;
        }

        /// <summary>
        /// Works like the other overload for a CorrectionV2 source, except that no description is
        /// copied, so CorrectionDescription stays null.
        /// </summary>
        public Correction CreateCorrectionObject(CorrectionV2 correction, List<Position> positions)
        {
            this.Correction = new Correction
            {
                CorrectionDate = correction.CorrectionDate,
                CorrectionDocument = correction.CorrectionDocument,
                CorrectionType = correction.CorrectionType,
                Sum = correction.Sum,
                SumTAX0 = GetCorrectionTaxSum(positions, "0"),
                SumTAX10 = GetCorrectionTaxSum(positions, "10"),
                SumTAX110 = GetCorrectionTaxSum(positions, "110"),
                SumTAX120 = GetCorrectionTaxSum(positions, "120"),
                SumTAX20 = GetCorrectionTaxSum(positions, "20"),
                SumTAXNone = GetCorrectionTaxSum(positions, "no"),
                SumTAX5 = GetCorrectionTaxSum(positions, "5"),
                SumTAX7 = GetCorrectionTaxSum(positions, "7"),
                SumTAX105 = GetCorrectionTaxSum(positions, "105"),
                SumTAX107 = GetCorrectionTaxSum(positions, "107"),
                SumTAX22 = GetCorrectionTaxSum(positions, "22"),
                SumTAX122 = GetCorrectionTaxSum(positions, "122")
            };
            return this.Correction;
        }

        /// <summary>
        /// Uses default serializer settings, so null lists and records are written as JSON null,
        /// and nested types without JsonProperty names, such as Position, use their C# property
        /// names.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
