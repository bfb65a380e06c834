using DrvFRLib;
using System;

namespace WinPos.Helpers
{
    /// <summary>
    /// Settings of a driver logical device; the Shtrih and RR-Electro registers save them as JSON
    /// and restore them before connecting.
    /// </summary>
    public class ShtrihLogicDevice
    {
        public int ConnectionType { get; set; }
        public int ProtocolType { get; set; }
        public int ModelIndex { get; set; }
        public int LDTimeout { get; set; }
        public int ComNumber { get; set; }
        public int BaudRate { get; set; }
        public int TCPPort { get; set; }
        public string IPAddress { get; set; }
        public bool UseIPAddress { get; set; }
        public string EscapeIP { get; set; }
        public int EscapePort { get; set; }
        public int EscapeTimeout { get; set; }
        public int SysAdminPassword { get; set; }
        public string ComputerName { get; set; }
        public bool LogOn { get; set; }
        public string LogPath { get; set; }

        /// <summary>
        /// Walks every logical device of the Shtrih driver and, for the one matching serialNumberDB
        /// (or the last connected one when none is stored), writes its settings as JSON into
        /// deviceSettingsDB; both keep their values when nothing matches.
        /// </summary>
        public static void GetDriverLogicDeviceSettings(ref string deviceSettingsDB, ref string serialNumberDB)
        {
            var driver = new DrvFR();
            driver.GetCountLD();
            for (int i = 0; i < driver.LDCount; ++i)
            {
                driver.LDIndex = i;
                driver.SetActiveLD();
                driver.GetParamLD();

                var logicDevice = new ShtrihLogicDevice() {
                    ConnectionType = driver.LDConnectionType,
                    ProtocolType = driver.LDProtocolType,
                    ModelIndex = driver.ModelIndex,
                    LDTimeout = driver.LDTimeout,
                    ComNumber = driver.LDComNumber,
                    BaudRate = driver.LDBaudrate,
                    TCPPort = driver.LDTCPPort,
                    IPAddress = driver.LDIPAddress,
                    UseIPAddress = driver.LDUseIPAddress,
                    EscapeIP = driver.LDEscapeIP,
                    EscapePort = driver.LDEscapePort,
                    EscapeTimeout = driver.LDEscapeTimeout,
                    ComputerName = driver.LDComputerName,
                    SysAdminPassword = driver.LDSysAdminPassword,
                    LogOn = driver.LogOn,
                };

                driver.Connect();
                if (driver.Connected)
                {
                    driver.ReadSerialNumber();
                    string serialNumber = driver.SerialNumber;
                    driver.Disconnect();
                    if (String.IsNullOrWhiteSpace(serialNumberDB) || serialNumberDB == serialNumber)
                    {
                        deviceSettingsDB = Newtonsoft.Json.JsonConvert.SerializeObject(logicDevice);
                    }
                }
            }
        }
    }
}
