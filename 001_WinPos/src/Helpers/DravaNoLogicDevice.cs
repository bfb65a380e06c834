/*
 * Reads every logical device configured in the fiscal-register COM driver, snapshots each one's
 * connection settings, and connects to it to read its serial number. The settings come back as
 * JSON through deviceSettingsDB for a device whose serial matches serialNumberDB, or for any
 * device that connects when serialNumberDB is blank.
 */
using KKTDrvLib;
using System;
using System.Runtime.InteropServices;

namespace WinPos.Helpers
{
    public class DravaNoLogicDevice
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

        public static void GetDriverLogicDeviceSettings(ref string deviceSettingsDB, ref string serialNumberDB)
        {
            // Creates the driver COM object from its class ID; it is released once, after the
            // loop.
            var driver = (KKTDrvLib.KKTDrv)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("83FCE8F3-B1D4-4F26-9B60-43AEAA60908B")));
            // Fills LDCount, the loop bound; with zero devices the loop is skipped and
            // deviceSettingsDB keeps its incoming value.
            driver.GetCountLD();
            for (int i = 0; i < driver.LDCount; ++i)
            {
                // Index i is set, activated and its parameters loaded before the LD properties are
                // copied into the settings object below.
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

                // Only a device that connects can be matched by serial number; others are
                // skipped.
                driver.Connect();
                if (driver.Connected)
                {
                    driver.ReadSerialNumber();
                    string serialNumber = driver.SerialNumber;
                    // Disconnects before matching, so each device is left closed whether or not it
                    // matches.
                    driver.Disconnect();
                    // The loop does not stop on a match: if two devices both match, the second
                    // one's settings overwrite the first.
                    if (String.IsNullOrWhiteSpace(serialNumberDB) || serialNumberDB == serialNumber)
                    {
                        deviceSettingsDB = Newtonsoft.Json.JsonConvert.SerializeObject(logicDevice);
                    }
                }                
            }
            Marshal.ReleaseComObject(driver);
        }
    }
}
