/*
 * Reads key=value lines from a device settings text into a device record, and asks a fiscal
 * device, through the Atol driver, for its settings text and serial number. Parce only splits and
 * converts strings. GetDriverLogicDeviceSettings creates a driver object and sets model and port.
 * It then applies the settings and opens the device, and reads the two results into the caller's
 * ref strings. The driver object is closed and destroyed afterwards.
 */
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
            // Lines are separated only by Environment.NewLine. Keys missing from the text leave
            // their defaults: null strings and 0 ints. A key that appears twice takes the value
            // from the later line.
            var settigsList = input.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            AtolLogicDevice atolLogicDevice = new AtolLogicDevice();
            for (int i = 0; i < settigsList.Length; i++)
            {
                // Keys are matched by prefix after TrimStart. The value is the part between the
                // first and second '=', so a value that itself contains '=' is cut at that sign.
                if (settigsList[i].TrimStart().StartsWith("DeviceName"))
                {
                    var deviceNameSetting = settigsList[i].Split('=');
                    atolLogicDevice.DeviceName = deviceNameSetting[1];
                    // A name equal to this literal leaves SerialNumber null. Any other name must
                    // contain a comma, or indexing the split throws IndexOutOfRangeException.
                    if (deviceNameSetting[1] != "Без названия")
                    {
                        var nameAndSerial = deviceNameSetting[1].Split(',');
                        // The text after the first comma is trimmed and loses its first character,
                        // e.g. "Printer, #0001" gives "0001".
                        atolLogicDevice.SerialNumber = nameAndSerial[1].Trim().Substring(1);
                    }
                }
                if (settigsList[i].TrimStart().StartsWith("Model"))
                {
                    var modelSetting = settigsList[i].Split('=');
                    // int.Parse accepts surrounding spaces but throws FormatException on a
                    // non-numeric value. A line with no '=' throws IndexOutOfRangeException.
                    atolLogicDevice.Model = int.Parse(modelSetting[1]);
                }
                if (settigsList[i].TrimStart().StartsWith("PortNumber"))
                {
                    var portNumberSetting = settigsList[i].Split('=');
                    atolLogicDevice.PortNumber = int.Parse(portNumberSetting[1]);
                }
                if (settigsList[i].TrimStart().StartsWith("BaudRate"))
                {
                    var baudRateSetting = settigsList[i].Split('=');
                    atolLogicDevice.BaudRate = int.Parse(baudRateSetting[1]);
                }
            }
            return atolLogicDevice;
        }

        /// <summary>
        /// Results come back through the ref parameters. If the serial query throws,
        /// deviceSettingsDB may already hold the new settings text while serialNemberDB keeps its
        /// old value.
        /// </summary>
        public static void GetDriverLogicDeviceSettings(string modelName, string port, ref string deviceSettingsDB, ref string serialNemberDB)
        {
            // Запрашиваем на устройстве его серийный номер
            IFptr fptr = new Fptr();

            // The model name is turned into its numeric table key. An unknown name gives -1, which
            // is passed to the driver as the text "-1".
            fptr.setSingleSetting(Constants.LIBFPTR_SETTING_MODEL, DeviceModelHelper.GetDeviceModel(modelName).ToString());

            // USB
            if (port.StartsWith("USB"))
            {
                fptr.setSingleSetting(Constants.LIBFPTR_SETTING_PORT, Constants.LIBFPTR_PORT_USB.ToString());
            }
            if (port.StartsWith("COM"))
            {
                fptr.setSingleSetting(Constants.LIBFPTR_SETTING_PORT, Constants.LIBFPTR_PORT_COM.ToString());
                // The whole port string, e.g. "COM3", is given as the COM file.
                fptr.setSingleSetting(Constants.LIBFPTR_SETTING_COM_FILE, port);
            }

            // The settings must be applied before open; the driver is closed and destroyed even
            // when open or the query throws.
            fptr.applySingleSettings();
            try
            {
                fptr.open();
                deviceSettingsDB = fptr.getSettings();

                // The serial number is read as a data query: the data type is set first, queryData
                // runs, and only then is the parameter read.
                fptr.setParam(Constants.LIBFPTR_PARAM_DATA_TYPE, Constants.LIBFPTR_DT_SERIAL_NUMBER);
                fptr.queryData();
                serialNemberDB = fptr.getParamString(Constants.LIBFPTR_PARAM_SERIAL_NUMBER);
            }
            finally
            {
                fptr.close();
                fptr.destroy();
            }
        }
    }
}
