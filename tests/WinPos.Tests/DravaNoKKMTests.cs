/*
 * Drives the DravaNoKKM register through IKkm against the KKTDrv driver object it holds. The tests
 * cover reading the device, opening and closing the shift, the X report, cash in and out, and a
 * correction check from 1C. The Driver property pulls the private driver field by reflection, so
 * tests can read or set the device state behind the register, such as ECRMode, SessionNumber and
 * the drawer contents. The correction theory also runs ShtrihKKM, placing a command in its private
 * command field and invoking the private ProcessCommand directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using KKTDrvLib;
using Newtonsoft.Json;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// The RR-Electro register with the KKTDrv stand-in, built as the add-register dialog builds it
    /// (parameterless constructor); the class is internal, so it is reached through IKkm.
    /// </summary>
    public class DravaNoKKMTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with a fresh
        /// register.
        /// </summary>
        private readonly IKkm register = (IKkm)Activator.CreateInstance(typeof(IKkm).Assembly.GetType("WinPos.Model.DravaNoKKM"));

        /// <summary>
        /// The field is read on each access, so it reflects the driver the register holds at that
        /// moment.
        /// </summary>
        private KKTDrv Driver => (KKTDrv)register.GetType().GetField("driver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(register);

        [Fact]
        public void ReadingTheDeviceGivesSerialNumberAndSettings()
        {
            DeviceSettingsChangedEventArgs changed = null;
            // Keeps the last settings-changed event so its values can be compared with the
            // register's properties.
            register.DeviceSettingsChanged += (sender, e) => changed = e;

            register.ReadPropertiesCommad.Execute(true);

            Assert.False(string.IsNullOrEmpty(register.SerialNumber));
            Assert.False(string.IsNullOrEmpty(register.INN));
            Assert.Equal(register.SerialNumber, changed.SerialNumber);
            Assert.Equal(register.DeviceSettings, changed.DeviceSettings);
            // DeviceSettings holds ShtrihLogicDevice JSON. A ComNumber of 3, for example, must
            // show up as DevicePort COM3.
            var settings = JsonConvert.DeserializeObject<ShtrihLogicDevice>(register.DeviceSettings);
            Assert.Equal($"COM{settings.ComNumber}", register.DevicePort);
        }

        [Fact]
        public void OpeningAndClosingTheShiftChangeTheSessionState()
        {
            var statuses = new List<KkmSessionStatus>();
            register.SessionStatusChanged += (sender, e) => statuses.Add(e.Status);

            register.OpenSessionKKM();
            Assert.Equal(KkmSessionStatus.Opened, register.SessionStatus);
            // The register's status and the driver's own mode are checked separately, so both must
            // agree.
            Assert.Equal((int)ShtrihKkmMode.OPEN_SESSION, Driver.ECRMode);

            register.CloseSessionKKM();
            Assert.Equal(KkmSessionStatus.Closed, register.SessionStatus);
            Assert.Equal((int)ShtrihKkmMode.CLOSED_SESSION, Driver.ECRMode);
            // Exactly two status events, in this order.
            Assert.Equal(new List<KkmSessionStatus> { KkmSessionStatus.Opened, KkmSessionStatus.Closed }, statuses);
            Assert.True(string.IsNullOrEmpty(register.Error));
        }

        [Fact]
        public void ShiftCommandsRefuseAnOpenShiftAndAShiftOpenedFrom1C()
        {
            register.OpenSessionKKM();
            // A second open is refused with an error message, and the driver's session number
            // stays at 1.
            register.OpenSessionKKM();
            Assert.Equal("Смена уже открыта", register.Error);
            Assert.Equal(1, Driver.SessionNumber);

            // With the shift flagged as opened from 1C, closing is refused and the driver stays in
            // open-session mode.
            register.ShiftIsOpenFrom1C = true;
            register.CloseSessionKKM();
            Assert.Equal((int)ShtrihKkmMode.OPEN_SESSION, Driver.ECRMode);
        }

        [Fact]
        public void XReportCancelsAReceiptLeftOpen()
        {
            register.OpenSessionKKM();
            // Opens a receipt on the driver directly, a receipt the register itself did not start.
            Driver.OpenCheck();

            register.PrintXReport();

            // After the report the device is back in open-session mode and the driver's last
            // result code is 0.
            Assert.Equal((int)ShtrihKkmMode.OPEN_SESSION, Driver.ECRMode);
            Assert.Equal(0, Driver.ResultCode);
        }

        /// <summary>
        /// A 1C correction package, converted as the JSON-RPC service converts it, is handled by
        /// both Shtrih-protocol registers and answered; its single position carries no VAT rate.
        /// </summary>
        [Theory]
        [InlineData("WinPos.Model.DravaNoKKM")]
        [InlineData("WinPos.Model.ShtrihKKM")]
        public void CorrectionCheckFrom1CIsPrintedAndAnswered(string registerType)
        {
            // The theory parameter names the register type, and both types are built with their
            // parameterless constructor.
            var kkm = (IKkm)Activator.CreateInstance(typeof(IKkm).Assembly.GetType(registerType));
            kkm.OpenSessionKKM();
            var package = JObject.Parse(@"{
                ""Parameters"": { ""CashierName"": ""Сидоров С.С."", ""CorrectionType"": 0, ""PaymentType"": 1, ""TaxVariant"": 0,
                                  ""CorrectionBaseName"": ""Самостоятельно"", ""CorrectionBaseDate"": ""2024-03-05T00:00:00"",
                                  ""CorrectionBaseNumber"": ""1"", ""Sum"": 100 },
                ""Payments"": { ""Cash"": 100, ""ElectronicPayment"": 0, ""AdvancePayment"": 0, ""Credit"": 0, ""CashProvision"": 0 }
            }").ToObject<CheckCorrectionPackage>();
            // The package is converted with id 20 and serialized as the Data of a
            // ProcessCorrectionCheck command.
            var command = new Command
            {
                Method = "ProcessCorrectionCheck",
                Data = JsonConvert.SerializeObject(RPCCheckConverter.ConvertCheck(20, package))
            };
            RpcEventResultArgs answer = null;
            kkm.CommandResponce += (sender, e) => answer = e;

            // ProcessCommand takes no arguments, so the command is put into the private command
            // field before it is invoked.
            kkm.GetType().GetField("command", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(kkm, command);
            kkm.GetType().GetMethod("ProcessCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(kkm, null);

            Assert.NotNull(answer);
            // Success is judged by the reply's serialized Data containing no errorDescription key.
            Assert.DoesNotContain("errorDescription", JsonConvert.SerializeObject(answer.Data));
        }

        [Fact]
        public void CashInAndOutChangeTheCashInTheDrawer()
        {
            register.CashInOut(500m);
            register.CashInOut(-200m);

            // The driver reads register 241 into ContentsOfCashRegister, and 500 in minus 200 out
            // leaves 300.
            Driver.RegisterNumber = 241;
            Driver.GetCashReg();
            Assert.Equal(300m, Driver.ContentsOfCashRegister);
        }
    }
}
