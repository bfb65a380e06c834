using System;
using Atol.Drivers10.Fptr;

namespace WinPos.Helpers
{
    public class AtolLogicDevice
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public int Model { get; set; }
        public int PortNumber { get; set; }
        public int BaudRate { get; set; }

        /// <summary>
        /// Разобрать строку DeviceSettings, предоставленную комментарием к библиотеке
        /// </summary>
        /// <param name="input"></param>
        public static AtolLogicDevice Parce(string input)
        {
            // Splits only on Environment.NewLine, so on Windows lines ending in a bare \n stay
            // joined.
            var settigsList = input.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            AtolLogicDevice atolLogicDevice = new AtolLogicDevice();
            for (int i = 0; i < settigsList.Length; i++)
            {
                if (settigsList[i].TrimStart().StartsWith("DeviceName"))
                {
                    // Only the text after the first '=' is kept; any value that itself contains
                    // '=' is cut off.
                    var deviceName_serial = settigsList[i].Split('=');
                    atolLogicDevice.DeviceName = deviceName_serial[1];
                    if (deviceName_serial[1] != "Без названия")
                    {
                        var deviceName_SerialNumber = deviceName_serial[1].Split(',');
                        // Expects "name, Xserial": the part after the first comma is trimmed, then
                        // its first character is dropped. With no comma, indexing throws
                        // IndexOutOfRangeException.
                        atolLogicDevice.SerialNumber = deviceName_SerialNumber[1].Trim().Substring(1);
                    }
                }
                // Matching is by prefix, so a key such as "ModelName" would also be parsed here,
                // and int.Parse throws on a non-numeric value.
                if (settigsList[i].TrimStart().StartsWith("Model"))
                {
                    var model_model = settigsList[i].Split('=');
                    atolLogicDevice.Model = int.Parse(model_model[1]);
                }
                if (settigsList[i].TrimStart().StartsWith("PortNumber"))
                {
                    var portnumber_portnumber = settigsList[i].Split('=');
                    atolLogicDevice.PortNumber = int.Parse(portnumber_portnumber[1]);
                }
                if (settigsList[i].TrimStart().StartsWith("BaudRate"))
                {
                    var baudrate_baudrate = settigsList[i].Split('=');
                    atolLogicDevice.BaudRate = int.Parse(baudrate_baudrate[1]);
                }
            }
            return atolLogicDevice;
        }

        /// <summary>
        /// Opens the device by model name and port, then returns its full settings string and
        /// serial number through the ref parameters.
        /// </summary>
        public static void GetDriverLogicDeviceSettings(string modelName, string port, ref string deviceSettingsDB, ref string serialNemberDB)
        {
            // Запрашиваем на устройстве его серийный номер
            IFptr FFF = new Fptr();

            // An unknown model name gives -1, and that value is passed on to the driver as it is.
            FFF.setSingleSetting("Model", DeviceModelHelper.GetDeviceModel(modelName).ToString());

            // USB
            if (port.StartsWith("USB"))
            {
                FFF.setSingleSetting("Port", 1.ToString());
            }
            if (port.StartsWith("COM"))
            {
                FFF.setSingleSetting("Port", 0.ToString());
                FFF.setSingleSetting("ComFile", port);
            }

            // The settings must be applied before open; the driver is closed and destroyed even
            // when open or the query throws.
            FFF.applySingleSettings();
            try
            {
                FFF.open();
                deviceSettingsDB = FFF.getSettings();

                FFF.setParam(65587, 16);
                FFF.queryData();
                serialNemberDB = FFF.getParamString(65559);
            }
            finally
            {
                FFF.close();
                FFF.destroy();
            }
        }
    }
}
