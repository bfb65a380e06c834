/*
 * Tests the Shtrih register through IKkm, creating it by reflection because the class is internal.
 * The tests read its private driver field to check the driver state the register's commands leave
 * behind. Each test gets a fresh register, because xUnit builds a new test class instance for
 * every test.
 */
using System;
using System.Reflection;
using DrvFRLib;
using Newtonsoft.Json;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// The Shtrih register with the DrvFR stand-in, built as the add-register dialog builds it
    /// (parameterless constructor); the class is internal, so it is reached through IKkm.
    /// </summary>
    public class ShtrihKKMTests
    {
        private readonly IKkm register = (IKkm)Activator.CreateInstance(typeof(IKkm).Assembly.GetType("WinPos.Model.ShtrihKKM"));

        /// <summary>
        /// Read by reflection on every access from the private instance field named driver, so
        /// renaming that field breaks these tests.
        /// </summary>
        private DrvFR Driver => (DrvFR)register.GetType().GetField("driver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(register);

        [Fact]
        public void ReadingTheDeviceGivesSerialNumberAndSettings()
        {
            DeviceSettingsChangedEventArgs changed = null;
            register.DeviceSettingsChanged += (sender, e) => changed = e;

            register.ReadPropertiesCommad.Execute(true);

            Assert.Equal(KkmTypeEnum.SHTRIH, register.Type);
            Assert.False(string.IsNullOrEmpty(register.SerialNumber));
            Assert.Equal(register.SerialNumber, changed.SerialNumber);
            var settings = JsonConvert.DeserializeObject<ShtrihLogicDevice>(register.DeviceSettings);
            Assert.Equal($"COM{settings.ComNumber}", register.DevicePort);
        }

        [Fact]
        public void OperatorCommandsReachTheDriver()
        {
            register.OpenSessionKKM();
            Assert.Equal((int)ShtrihKkmMode.OPEN_SESSION, Driver.ECRMode);
            // The document number after opening the session is kept so the reprint below uses a
            // number the driver issued.
            int openingReport = Driver.DocumentNumber;

            register.PrintXReport();
            register.CashInOut(500m);
            register.CashInOut(-200m);
            // Selects register 241 before GetCashReg; the expected 300 is the 500 put in minus the
            // 200 taken out.
            Driver.RegisterNumber = 241;
            Driver.GetCashReg();
            Assert.Equal(300m, Driver.ContentsOfCashRegister);

            register.ReprintCheckByNumber(openingReport);
            Assert.Equal(0, Driver.ResultCode);

            register.CloseSessionKKM();
            Assert.Equal((int)ShtrihKkmMode.CLOSED_SESSION, Driver.ECRMode);
            Assert.Equal(KkmSessionStatus.Closed, register.SessionStatus);
            Assert.True(string.IsNullOrEmpty(register.Error));
        }

        [Fact]
        public void ReprintOfAnUnknownDocumentShowsTheDriversErrorWithoutThrowing()
        {
            // No session is opened and 999 is treated as unknown, so the register must take the
            // driver's error text and status instead of throwing.
            register.ReprintCheckByNumber(999);

            Assert.NotEqual(0, Driver.ResultCode);
            Assert.Equal(Driver.ResultCodeDescription, register.Error);
            Assert.Equal(PrinterStatus.Error, register.Status);
        }
    }
}
