/*
 * Exercises AtolKKM in two ways: reading the device through its dialog command, and running its
 * task loop against in-memory checks. RunProcess wires the loop's events. It answers each
 * CheckRequest through OnCheckGet with the next check, collects each CheckResponce raised, and
 * releases the test once CheckMark has fired once per check. The UEM agent flag is static and
 * shared by all tests, so the constructor sets it before any register is built.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    public class AtolKKMTests
    {
        /// <summary>
        /// Three key=value lines joined by Environment.NewLine. The tests expect ComFile to surface
        /// as DevicePort. Model=61 is the same model number the dialog test reads back through
        /// Parce.
        /// </summary>
        private static readonly string Settings = string.Join(Environment.NewLine, "Model=61", "Port=0", "ComFile=COM3");

        /// <summary>
        /// xUnit builds a fresh instance for every test, so this flag is set again before each one.
        /// </summary>
        public AtolKKMTests()
        {
            // The UEM agent is a Windows service; here it counts as already found running.
            AtolAgentUEMService.ServiceStatusIsRunning = true;
        }

        [Fact]
        public void DialogReadsTheDeviceAndItsSettingsCanBeRestored()
        {
            // The parameterless constructor takes no settings text, so the values asserted below
            // are expected to come from the read command.
            var kkm = new AtolKKM();

            // Execute runs with true as its parameter, and the assertions follow at once. The read
            // must therefore be complete when Execute returns.
            kkm.ReadPropertiesCommad.Execute(true);

            Assert.Equal("АТОЛ 30Ф", kkm.DeviceModel);
            Assert.Equal("USB", kkm.DevicePort);
            Assert.Equal("7700000000", kkm.INN);
            Assert.Equal("1.2", kkm.FfdVersion);
            // Only the presence of the fiscal number is checked, not its value.
            Assert.False(string.IsNullOrEmpty(kkm.DeviceFiscNumber));

            // What the dialog stores is enough to read the settings and serial number again.
            string settings = null;
            string serialNumber = null;
            // Both strings start null and are filled through ref from the model and port the
            // dialog stored. The serial number must match the one the dialog read, and Parce of
            // the settings must give model 61 again.
            AtolLogicDevice.GetDriverLogicDeviceSettings(kkm.DeviceModel, kkm.DevicePort, ref settings, ref serialNumber);
            Assert.Equal(kkm.SerialNumber, serialNumber);
            Assert.Equal(61, AtolLogicDevice.Parce(settings).Model);
        }

        [Fact]
        public void ProcessPrintsAReceiptInAShiftItOpens()
        {
            // This constructor parses the settings text. The asserts check that ComFile became
            // DevicePort and that the shift starts closed.
            var kkm = new AtolKKM(Settings);
            Assert.Equal("COM3", kkm.DevicePort);
            Assert.Equal(KkmSessionStatus.Closed, kkm.SessionStatus);

            // One check of 100 paid in full in cash: two items at 50 each, at the "20" rate.
            var responces = RunProcess(kkm, Receipt(1, 100m, 100m));

            Assert.Null(responces[0].ErrorDescription);
            Assert.Equal(100m, responces[0].Sum);
            // Session and SessionCheck are both "1", and the status flips from Closed to Opened.
            // The shift was opened for this check, and this is its first receipt.
            Assert.Equal("1", responces[0].Session);
            Assert.Equal("1", responces[0].SessionCheck);
            Assert.Equal("Иванов И.И.", responces[0].Casher);
            Assert.False(string.IsNullOrEmpty(responces[0].FiscalId));
            Assert.Equal(KkmSessionStatus.Opened, kkm.SessionStatus);
        }

        [Fact]
        public void DriverErrorIsReportedAndTheNextReceiptStillPrints()
        {
            var kkm = new AtolKKM(Settings);
            var marks = new List<CheckMarkEventArgs>();
            kkm.CheckMark += (sender, args) => marks.Add(args);

            // Paid 60 of 100: the driver refuses to close the receipt, which stays open.
            var responces = RunProcess(kkm, Receipt(1, 100m, 60m), Receipt(2, 100m, 100m));

            // The register keeps the driver's error text. The response description must begin with
            // that text followed by " (".
            Assert.Equal("Чек оплачен не полностью", kkm.Error);
            Assert.StartsWith(kkm.Error + " (", responces[0].ErrorDescription);
            Assert.Null(responces[0].FiscalId);
            Assert.Null(responces[1].ErrorDescription);
            // The second check is also SessionCheck "1", so the refused receipt is not counted in
            // the shift.
            Assert.Equal("1", responces[1].SessionCheck);
            // Both checks are marked Delete in id order, including the one that failed.
            Assert.Equal(new long[] { 1, 2 }, marks.ConvertAll(x => x.Id));
            Assert.All(marks, x => Assert.Equal(Mark.Delete, x.Mark));
        }

        /// <summary>
        /// Builds a sell check with one position of two items at total/2 each, at the "20" rate,
        /// and a single cash payment. Passing cash below total leaves the receipt underpaid.
        /// </summary>
        private static Check Receipt(long id, decimal total, decimal cash)
        {
            return new Check
            {
                Id = id,
                Version = "v1",
                Intent = Intent.Sell,
                Print = true,
                Cashier = new Cashier { Name = "Иванов И.И." },
                Company = new Company { SNO = 0 },
                Positions = new List<Position> { new Position { Name = "Хлеб", Price = total / 2, Quantity = 2, Total = total, Vat = new Vat { Number = "20" } } },
                Payments = new List<Payment> { new Payment { Type = PaymentType.Cash, Sum = cash } }
            };
        }

        /// <summary>
        /// Runs the register's task loop, hands it the checks one per request and waits until each
        /// is marked.
        /// </summary>
        private static List<CheckResponce> RunProcess(AtolKKM kkm, params Check[] checks)
        {
            var responces = new List<CheckResponce>();
            // Set by the last mark; the test waits on this rather than on the thread.
            var done = new ManualResetEventSlim();
            // Index of the next check to hand out. It is read and advanced only inside the
            // CheckRequest handler.
            var next = 0;
            kkm.CheckRequest += (sender, args) =>
            {
                // Once every check has been handed out, further requests get no answer.
                if (next < checks.Length)
                {
                    // Answers synchronously from inside the handler, passing the original sender
                    // through.
                    kkm.OnCheckGet(sender, new PrinterChechResponceEventArgs { Check = checks[next++] });
                }
            };
            // Responses are stored in the order raised; the tests index them by check order.
            kkm.CheckResponce += (sender, args) => responces.Add(args.Data);
            // Each task ends with its mark, raised after its report.
            var marked = 0;
            kkm.CheckMark += (sender, args) =>
            {
                // Counts marks, not responses. With two checks, the second mark sets the event.
                if (++marked == checks.Length)
                {
                    done.Set();
                }
            };

            // Process runs on a background thread so the test can wait with a timeout. Being
            // background, the thread does not keep the process alive after the test returns.
            new Thread(kkm.Process) { IsBackground = true }.Start();

            // Fails the test if the checks are not all marked within 30 seconds.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            return responces;
        }
    }
}
