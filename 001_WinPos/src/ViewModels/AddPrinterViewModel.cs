/*
 * Drives the dialog that adds a cash register: the user picks a register type, the matching driver
 * is opened, and the device's details are read into bindable properties. The type list comes from
 * the descriptions of KkmTypeEnum, with a placeholder first. Choosing a type in KassType releases
 * any previous device and calls OpenDriver, which checks the driver, creates the device and copies
 * its values. ActivateCommand stays disabled until CanSavePrinter sees every field filled and no
 * request pending. SavePrinter then checks the caller's lists for duplicates, sends the activation
 * request and raises SavePrinterEvent on success, or turns the server error into ActivateError.
 */
using System;
using AustinHarris.JsonRpc;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using log4net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;

namespace WinPos.ViewModels
{
    public class AddPrinterViewModel : ViewModelBase
    {
        public AddPrinterViewModel()
        {
            // The commands are created before KassType is assigned below, so the bindings exist by
            // the time the setter runs.
            OpenDriverCommand = new RelayCommand(OpenDriver);
            // Activation is enabled only while CanSavePrinter returns true.
            ActivateCommand = new RelayCommand(SavePrinter, CanSavePrinter);
            CancelCommand = new RelayCommand(Cancel);
            ErrorTextBlocCommand = new RelayCommand(HideErrorLabel);

            // The dictionary must be filled before KkmTypes is built from its values, because
            // KkmTypes[0] is the placeholder added first in CreateKKMTypesDict.
            CreateKKMTypesDict();
            KkmTypes = new ObservableCollection<string>(kkmTypes.Values.ToList());
            // Assigning the placeholder goes through the KassType setter, which clears the device
            // fields but opens no driver.
            KassType = KkmTypes[0];
        }

        private string kassType;
        private string activateError;
        private bool haveError;
        /// <summary>
        /// Set to true while the activation request is being awaited, which makes CanSavePrinter
        /// return false and blocks a second request.
        /// </summary>
        private bool requestSended = false;
        private string kassName;
        private string posId;
        private string secretKey;
        private string deviceModel;
        private string devicePort;
        private string deviceFiscNumber;
        private string deviceRegNumber;
        private string serialNumber;
        private string inn;
        private string regDate;
        /// <summary>
        /// Read from the device in OpenDriver and only stored in this class.
        /// </summary>
        private string deviceSettings;
        /// <summary>
        /// Read from the device in OpenDriver and sent to the server with the activation request.
        /// </summary>
        private string ffdVersion;

        /// <summary>
        /// Maps the integer value of each KkmTypeEnum member to its description, with key -1 for
        /// the placeholder. The KassType setter uses it to turn the chosen text back into an enum
        /// value.
        /// </summary>
        private Dictionary<int, string> kkmTypes = new Dictionary<int, string>();

        private static readonly ILog Logger = LogManager.GetLogger(
           MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised only after the server confirms activation, never when a check or the request
        /// fails.
        /// </summary>
        public event EventHandler SavePrinterEvent;
        public event EventHandler CloseAddPrinterViewEvent;

        #region Привязки
        /// <summary>
        /// The register opened for the current type, or null when the placeholder is chosen, the
        /// type is unknown or the device was released.
        /// </summary>
        public IKkm Device { get; set; }

        public string KassType
        {
            get
            {
                return kassType;
            }
            set
            {
                // A null from the binding is ignored, so the selection cannot be cleared to
                // nothing.
                if (value != null)
                {
                    // Only these four values are cleared; model, port and registration date keep
                    // their old values until the next successful read.
                    DeviceFiscNumber = string.Empty;
                    DeviceRegNumber = string.Empty;
                    SerialNumber = string.Empty;
                    INN = string.Empty;

                    kassType = value;

                    // Освобождение ресурсов при смене типа устройства (закрытие соединения и драйвера)
                    if (Device != null)
                    {
                        Device.ReleaseDevice();
                        Device = null;
                    }

                    // The placeholder text opens no driver, so Device stays null and activation
                    // stays disabled.
                    if (!string.Equals(value, KkmTypes[0]))
                    {
                        // Reverse lookup by description: choosing the text of a member gives its
                        // integer key, which OpenDriver casts back to KkmTypeEnum. If two members
                        // share a description, the first match is used.
                        OpenDriver(kkmTypes.FirstOrDefault(x => x.Value == kassType).Key);
                    }

                    // Raised after the device work has finished, so the view gets the new type
                    // together with the refreshed fields.
                    RaisePropertyChanged("KassType");
                }
            }
        }

        /// <summary>
        /// Like the other string properties here, the setter ignores null, so a value can only be
        /// cleared with string.Empty, as the KassType setter does.
        /// </summary>
        public string KassName
        {
            get
            {
                return kassName;
            }
            set
            {
                if (value != null)
                {
                    kassName = value;
                    RaisePropertyChanged("KassName");
                }
            }
        }

        public string PosId
        {
            get
            {
                return posId;
            }
            set
            {
                if (value != null)
                {
                    posId = value;
                    RaisePropertyChanged("PosId");
                }
            }
        }

        public string SecretKey
        {
            get
            {
                return secretKey;
            }
            set
            {
                if (value != null)
                {
                    secretKey = value;
                    RaisePropertyChanged("SecretKey");
                }
            }
        }

        public string DeviceModel
        {
            get
            {
                return deviceModel;
            }
            set
            {
                if (value != null)
                {
                    deviceModel = value;
                    RaisePropertyChanged("DeviceModel");
                }
            }
        }

        public string DevicePort
        {
            get
            {
                return devicePort;
            }
            set
            {
                if (value != null)
                {
                    devicePort = value;
                    RaisePropertyChanged("DevicePort");
                }
            }
        }

        public string DeviceFiscNumber
        {
            get
            {
                return deviceFiscNumber;
            }
            set
            {
                if (value != null)
                {
                    deviceFiscNumber = value;
                    RaisePropertyChanged("DeviceFiscNumber");
                }
            }
        }

        public string DeviceRegNumber
        {
            get
            {
                return deviceRegNumber;
            }
            set
            {
                if (value != null)
                {
                    deviceRegNumber = value;
                    RaisePropertyChanged("DeviceRegNumber");
                }
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                if (value != null)
                {
                    serialNumber = value;
                    RaisePropertyChanged("SerialNumber");
                }
            }
        }

        public string INN
        {
            get
            {
                return inn;
            }
            set
            {
                if (value != null)
                {
                    inn = value;
                    RaisePropertyChanged("INN");
                }
            }
        }

        public string RegDate
        {
            get
            {
                return regDate;
            }
            set
            {
                if (value != null)
                {
                    regDate = value;
                    RaisePropertyChanged("RegDate");
                }
            }
        }

        public string ActivateError
        {
            get
            {
                return activateError;
            }
            set
            {
                if (value != null)
                {
                    activateError = value;
                    RaisePropertyChanged("ActivateError");
                }
            }
        }

        /// <summary>
        /// Unlike the string properties, any value is accepted here, including false to hide the
        /// error text.
        /// </summary>
        public bool HaveError
        {
            get
            {
                return haveError;
            }
            set
            {
                haveError = value;
                RaisePropertyChanged("HaveError");
            }
        }

        /// <summary>
        /// Типы ККТ
        /// </summary>
        public ObservableCollection<string> KkmTypes { get; set; }

        /// <summary>
        /// Set from the device serial number in OpenDriver and sent as the hardware id in the
        /// activation request.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// SavePrinter calls Contains on this list and on ExistringDeviceFiscNumbers, so the caller
        /// must assign both before activation can run.
        /// </summary>
        public List<string> ExistringPosIds { get; set; }

        public List<string> ExistringDeviceFiscNumbers { get; set; }

        public RelayCommand OpenDriverCommand { get; set; }

        public RelayCommand ActivateCommand { get; set; }

        public RelayCommand CancelCommand { get; set; }

        public RelayCommand ErrorTextBlocCommand { get; set; }
        #endregion

        #region Методы
        /// <summary>
        /// Checks the driver, creates the register for the given type, reads its properties and
        /// copies them into the bindable properties. Known failures are logged and shown in a
        /// message box, and the method returns without raising them.
        /// </summary>
        private void OpenDriver(object obj)
        {
            Logger.Info("OpenDriver for " + KassType);

            try
            {
                // obj must be a boxed KkmTypeEnum or its underlying int. Any other type throws
                // InvalidCastException, which none of the handlers below catch.
                var kkmType = (KkmTypeEnum)obj;

                var driverStatus = App.DriverChecker.GetDriverStatus(kkmType);

                if(driverStatus != DriverStatus.Ok)
                {
                    // Any status other than Ok or OutDated falls back to this "not found" text.
                    string detail = "не найден";

                    if (driverStatus == DriverStatus.OutDated)
                    {
                        string driverVersion = App.DriverChecker.GetDriverRequaredVersion(kkmType);
                        detail = $"не соответствует минимальной версии.\r\nНеобходима версия {driverVersion}";
                    }

                    // Thrown so that the driver-status failure is logged and shown by the
                    // DriverException handler below.
                    throw new DriverException($"Установленная версия драйвера ККМ {KassType} {detail}");
                }

                switch (kkmType)
                {
                    case KkmTypeEnum.ATOL:
                        Device = new AtolKKM();
                        break;
                    case KkmTypeEnum.SHTRIH:
                        Device = new ShtrihKKM();
                        break;
                    case KkmTypeEnum.DRAVANO: 
                        Device = new DravaNoKKM();
                        break;
                    // A type without a device class returns here, leaving Device null, so
                    // activation stays disabled.
                    default:
                        return;


                }
                // The device values are read first, so the properties copied below hold current
                // data.
                Device.ReadPropertiesCommad.Execute(true);
                HardwareId = Device.SerialNumber;

                // An empty serial number stops the add. When the method is reached from the
                // KassType setter, SerialNumber is already empty, so CanSavePrinter keeps
                // activation disabled.
                if (string.IsNullOrEmpty(HardwareId) || string.Equals(HardwareId, string.Empty))
                {
                    Logger.Error("Ошибка при добавлении устройства: 'не доступен серийный номер ККТ'.");
                    System.Windows.MessageBox.Show(
                    "Ошибка при добавлении устройства: 'не доступен серийный номер ККТ'.",
                    "Возникла ошибка",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                    return;
                }

                // FfdVersion and DeviceSettings go to private fields; the other values go through
                // the properties so the view updates.
                ffdVersion = Device.FfdVersion;
                DeviceModel = Device.DeviceModel;
                DevicePort = Device.DevicePort;
                DeviceFiscNumber = Device.DeviceFiscNumber;
                DeviceRegNumber = Device.DeviceRegNumber;
                SerialNumber = Device.SerialNumber;
                INN = Device.INN;
                RegDate = Device.RegDate;
                deviceSettings = Device.DeviceSettings;
            }
            catch (KKMException ex)
            {
                Logger.Error(string.Format("Ошибка при добавлении устройства: {0} ({1})", ex.ErrorDecription, ex.ErrorCode));
                System.Windows.MessageBox.Show(
                    string.Format("Ошибка: {0} ({1})", ex.ErrorDecription, ex.ErrorCode),
                    "Возникла ошибка",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

            }
            catch (DriverException ex)
            {
                Logger.Error(ex.Message);
                MessageBox.Show(
                    ex.Message,
                    "Возникла ошибка",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (System.IO.IOException ex)
            {
                string error = "Ошибка при добавлении виртуального устройства. Используете другое имя в качестве ID";

                // Source tells the Atol driver's IO errors apart from the rest, which get the
                // duplicate-ID message.
                if (string.Equals(ex.Source, "Atol.Drivers10.Fptr"))
                {
                    error = "Ошибка при обращении к драйверу Атол. Драйвер не установлен или при обращении к нему возникла ошибка.";
                }

                Logger.Error(error);
                System.Windows.MessageBox.Show(
                    error,
                    "Возникла ошибка",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;

            }
        }

        /// <summary>
        /// Сохранение устройства в базу
        /// </summary>
        /// <param name="obj"></param>
        private async void SavePrinter(object obj)
        {
            // The duplicate checks run before any network call; a match shows a message and
            // returns without touching the error fields.
            if (ExistringDeviceFiscNumbers.Contains(DeviceFiscNumber))
            {
                Logger.Error("Попытка добавить устройство с неуникальным фискальным номером");
                System.Windows.MessageBox.Show(
                    "Не возможно добавить несколько касс с одинаковым фискальным номером",
                    "Ошибка!",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;
            }

            if (ExistringPosIds.Contains(PosId))
            {
                Logger.Error("Попытка добавить устройство с неуникальным ID кассы");
                System.Windows.MessageBox.Show(
                    "Не возможно добавить несколько устройств с одинаковым ID кассы",
                    "Ошибка!",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;
            }

            try
            {
                // The previous error is cleared before the request, so only the outcome of this
                // attempt is shown.
                ActivateError = string.Empty;
                HaveError = false;
                // The flag is set before the await, so CanSavePrinter disables the button while
                // the request is running.
                requestSended = true;
                bool requestSuccess = await ServerRequest.Activate(posId, secretKey, HardwareId, ffdVersion);
                // The flag is reset here on success and in each catch block below, so a failed
                // request does not leave activation disabled.
                requestSended = false;

                // A false result raises no event and sets no error text; the dialog just stays
                // open.
                if (requestSuccess)
                {
                    SavePrinterEvent?.Invoke(this, null);
                }

            }
            catch (WebException e)
            {
                HaveError = true;
                requestSended = false;

                //чтение ошибки из ответа сервера
                string responseStringBody = string.Empty;
                var noResponse = false;

                // Stays 0 when there is no response, for example on a connection failure, and then
                // falls to the default text "Ошибка сервера: 0".
                int errorCode = 0;

                if (e.Response != null)
                {
                    errorCode = ServerRequest.GetExceptionHttpStatus(e);
                    Logger.Error(string.Format("RAW error code: {0}", errorCode));
                }
                else
                {
                    noResponse = true;
                }

                // For example, 502 and 504 both give the restart text, while 403 first gets
                // "Ошибка сервера: 403" and may be replaced below by the message from the response
                // body.
                switch (errorCode)
                {
                    case 500:
                        ActivateError = "Ошибка на сервере. Идут работы по восстановлению работоспособности";
                        break;
                    case 502:
                        ActivateError = "Сервер перезагружается. Подождите...";
                        break;
                    case 504:
                        ActivateError = "Сервер перезагружается. Подождите...";
                        break;
                    default:
                        ActivateError = string.Format("Ошибка сервера: {0}", errorCode);
                        break;
                }

                bool successParseError = false;

                // Only 4xx responses with a body are parsed, because that body is expected to be
                // JSON with title and description.
                if (errorCode >= 400 && errorCode < 500 && !noResponse)
                {
                    responseStringBody = ServerRequest.GetResponseString(e.Response);

                    if (!string.IsNullOrEmpty(responseStringBody) || !string.Equals(responseStringBody, string.Empty))
                    {
                        try
                        {
                            var responseJson = JObject.Parse(responseStringBody);
                            // For example, a 404 with the body {"title":"A","description":"B"}
                            // gives "A (404)" followed by "B" on a new line. A missing key prints
                            // as an empty string.
                            ActivateError = string.Format("{0} ({1})\r\n{2}", responseJson["title"], errorCode, responseJson["description"]);
                            successParseError = true;
                        }
                        catch
                        {
                            // Text that is not JSON does not fail the handler; it gets a generic
                            // message, and the raw body goes to the log.
                            ActivateError = string.Format("Непредвиденная ошибка: {0}", errorCode);
                            Logger.Error("Ошибка разбора ResponseStream.\r\n\tRAW Message: " + responseStringBody);
                        }
                    }
                    else
                    {
                        ActivateError = string.Format("Непредвиденная ошибка: {0}", errorCode);
                        Logger.Error(string.Format("ResponseStream не содержит данных. Непредвиденная ошибка: {0} ({1})", responseStringBody, errorCode));
                    }
                }

                // Without a parsed body, the log gets the WebException status, the code and the
                // target address, with placeholder text when there is no response.
                if (!successParseError)
                {
                    var unhandledRequestError =
                        "WebExseption:\r\n" +
                        "\t\t\t\t ErrorType: " + e.Status.ToString() + "\r\n" +
                        string.Format("\t\t\t\tErrorCode: {0}\r\n", errorCode) +
                        "\t\t\t\tTargetUri: " + (noResponse ? "ResponseUri not defined" : e.Response.ResponseUri.ToString()) + "\r\n" +
                        "\t\t\t\tTargetPOS: " + posId + "\r\n" +
                        "\t\t\t\tMessage: " + e.Message;

                    Logger.Error(unhandledRequestError);
                }
                else
                {
                    // The body is parsed again for the log. This is reached only when the first
                    // parse succeeded, so it parses without error.
                    var responseJson = JObject.Parse(responseStringBody);
                    var handledRequestError =
                        "WebExseption::\r\n" +
                        "\t\t\t\t" + string.Format("ErrorType: {0}\r\n", responseJson["title"]) +
                        "\t\t\t\t" + string.Format("ErrorCode: {0}\r\n", errorCode) +
                        "\t\t\t\t" + string.Format("ErrorDescription: {0}\r\n", responseJson["description"]) +
                        "\t\t\t\t" + string.Format("TargetUri: {0}\r\n", e.Response.ResponseUri) +
                        "\t\t\t\tTargetPOS: " + posId + "\r\n" +
                        "\t\t\t\tMessage: " + e.Message;

                    Logger.Error(handledRequestError);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is shown through ActivateError, the same as a server error,
                // with the exception text added.
                HaveError = true;
                requestSended = false;
                ActivateError = "Непредвиденная ошибка активации: " + ex.Message;
                Logger.Error("Непредвиденная ошибка активации: " + ex.Message);
            }
        }

        /// <summary>
        /// Обработчик кнопки "Применить"
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanSavePrinter(object obj)
        {
            // Activation needs the POS id, the secret key, an opened device with every value
            // filled in, and no request pending. An empty string counts as missing, the same as
            // null.
            if (string.IsNullOrEmpty(PosId) ||
               string.IsNullOrEmpty(SecretKey) ||
               Device == null ||
               requestSended ||
               string.IsNullOrEmpty(deviceModel) ||
               string.IsNullOrEmpty(devicePort) ||
               string.IsNullOrEmpty(deviceFiscNumber) ||
               string.IsNullOrEmpty(deviceRegNumber) ||
               string.IsNullOrEmpty(serialNumber) ||
               string.IsNullOrEmpty(inn) ||
               string.IsNullOrEmpty(regDate))
            {
                return false;
            }

            return true;
        }

        private void Cancel(object obj)
        {
            if (Device != null)
            {
                // Disposes the device rather than calling ReleaseDevice as the KassType setter
                // does, because the dialog is being closed.
                Device.Dispose();
            }
            // Raised even when no device was opened, so the dialog can always close.
            CloseAddPrinterViewEvent?.Invoke(this, null);
        }

        private void HideErrorLabel(object obj)
        {
            // Bound to clicking the error text; it hides the error and clears its message.
            HaveError = false;
            ActivateError = string.Empty;
        }
        #endregion
        #region Типы ККТ

        
        /// <summary>
        /// Builds the type list: the placeholder first, then each enum member in the order
        /// Enum.GetValues returns.
        /// </summary>
        private void CreateKKMTypesDict()
        {
            // Key -1 is kept for the placeholder, so KkmTypeEnum must not define a member with
            // value -1, or Add throws ArgumentException.
            kkmTypes.Add(-1, "Модель кассы");
            var values = Enum.GetValues(typeof(KkmTypeEnum)).Cast<KkmTypeEnum>().ToList();
            foreach (KkmTypeEnum type in values)
            {
                // The description is read through reflection from the enum field named by the
                // member.
                DescriptionAttribute[] attributes =
                  (DescriptionAttribute[])type.GetType().
                  GetField(type.ToString()).
                  GetCustomAttributes(typeof(DescriptionAttribute), false);

                string description = string.Empty;
                // A member without a Description attribute is listed with an empty string.
                if (attributes.Length > 0)
                {
                    description = attributes[0].Description;
                }
                kkmTypes.Add((int)type, description);
            }
        }
        #endregion
    }
}
