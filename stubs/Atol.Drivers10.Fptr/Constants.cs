// Stand-in for the constants of the Atol fiscal-register driver 10 (Atol.Drivers10.Fptr), which
// is not served here: only the names AtolKKM and AtolLogicDevice use. Values that must match the
// real driver keep the driver's numbers (data type 65587, serial-number query 16, serial
// number 65559, ports COM 0 and USB 1, the setting names); receipt types are the Intent values.
// The other values are this stand-in's own.
namespace Atol.Drivers10.Fptr
{
    public static class Constants
    {
        // Ошибки
        public const int LIBFPTR_ERROR_CONNECTION_DISABLED = 1;
        public const int LIBFPTR_ERROR_NO_CONNECTION = 2;
        public const int LIBFPTR_ERROR_PORT_BUSY = 3;
        public const int LIBFPTR_ERROR_PORT_NOT_AVAILABLE = 4;
        public const int LIBFPTR_ERROR_CONNECTION_LOST = 5;
        public const int LIBFPTR_ERROR_FN_EXCHANGE = 6;
        public const int LIBFPTR_ERROR_FN_INVALID_STATE = 7;
        public const int LIBFPTR_ERROR_FN_FAULT = 8;
        public const int LIBFPTR_ERROR_FN_CRYPTO_FAULT = 9;
        public const int LIBFPTR_ERROR_FN_EXPIRED = 10;
        public const int LIBFPTR_ERROR_FN_OVERFLOW = 11;
        public const int LIBFPTR_ERROR_FN_TIMEOUT = 12;
        public const int LIBFPTR_ERROR_FN_NOT_FOUND = 13;

        // Параметры (номера меньше 65536 - теги ФФД)
        public const int LIBFPTR_PARAM_TEXT = 65536;
        public const int LIBFPTR_PARAM_ALIGNMENT = 65537;
        public const int LIBFPTR_PARAM_RECEIPT_TYPE = 65538;
        public const int LIBFPTR_PARAM_REPORT_TYPE = 65539;
        public const int LIBFPTR_PARAM_PAYMENT_TYPE = 65540;
        public const int LIBFPTR_PARAM_PAYMENT_SUM = 65541;
        public const int LIBFPTR_PARAM_DEPARTMENT = 65542;
        public const int LIBFPTR_PARAM_TAX_TYPE = 65543;
        public const int LIBFPTR_PARAM_TAX_SUM = 65544;
        public const int LIBFPTR_PARAM_RECEIPT_ELECTRONICALLY = 65545;
        public const int LIBFPTR_PARAM_BARCODE = 65546;
        public const int LIBFPTR_PARAM_BARCODE_TYPE = 65547;
        public const int LIBFPTR_PARAM_DATE_TIME = 65548;
        public const int LIBFPTR_PARAM_FISCAL = 65549;
        public const int LIBFPTR_PARAM_SHIFT_STATE = 65550;
        public const int LIBFPTR_PARAM_RECEIPT_PAPER_PRESENT = 65551;
        public const int LIBFPTR_PARAM_COVER_OPENED = 65552;
        public const int LIBFPTR_PARAM_RECEIPT_NUMBER = 65553;
        public const int LIBFPTR_PARAM_DOCUMENT_NUMBER = 65554;
        public const int LIBFPTR_PARAM_SHIFT_NUMBER = 65555;
        public const int LIBFPTR_PARAM_RECEIPT_SUM = 65556;
        public const int LIBFPTR_PARAM_RECEIPT_LINE_LENGTH = 65557;
        public const int LIBFPTR_PARAM_UNIT_VERSION = 65558;
        public const int LIBFPTR_PARAM_SERIAL_NUMBER = 65559;
        public const int LIBFPTR_PARAM_PRINTER_ERROR = 65560;
        public const int LIBFPTR_PARAM_SUM = 65561;
        public const int LIBFPTR_PARAM_FN_DATA_TYPE = 65562;
        public const int LIBFPTR_PARAM_TAG_VALUE = 65563;
        public const int LIBFPTR_PARAM_DOCUMENTS_COUNT = 65564;
        public const int LIBFPTR_PARAM_FISCAL_SIGN = 65565;
        public const int LIBFPTR_PARAM_FFD_VERSION = 65566;
        public const int LIBFPTR_PARAM_COMMODITY_NAME = 65567;
        public const int LIBFPTR_PARAM_PRICE = 65568;
        public const int LIBFPTR_PARAM_QUANTITY = 65569;
        public const int LIBFPTR_PARAM_POSITION_SUM = 65570;
        public const int LIBFPTR_PARAM_DOCUMENT_CLOSED = 65571;
        public const int LIBFPTR_PARAM_DOCUMENT_PRINTED = 65572;
        public const int LIBFPTR_PARAM_FN_FISCAL = 65573;
        public const int LIBFPTR_PARAM_FN_PRESENT = 65574;
        public const int LIBFPTR_PARAM_FN_NEED_REPLACEMENT = 65575;
        public const int LIBFPTR_PARAM_FN_RESOURCE_EXHAUSTED = 65576;
        public const int LIBFPTR_PARAM_FN_MEMORY_OVERFLOW = 65577;
        public const int LIBFPTR_PARAM_FN_OFD_TIMEOUT = 65578;
        public const int LIBFPTR_PARAM_NEW_PLATFORM = 65579;
        public const int LIBFPTR_PARAM_REPORT_ELECTRONICALLY = 65580;
        public const int LIBFPTR_PARAM_MARKING_CODE = 65581;
        public const int LIBFPTR_PARAM_MARKING_CODE_TYPE = 65582;
        public const int LIBFPTR_PARAM_MARKING_WAIT_FOR_VALIDATION_RESULT = 65583;
        public const int LIBFPTR_PARAM_MARKING_CODE_STATUS = 65584;
        public const int LIBFPTR_PARAM_MARKING_CODE_VALIDATION_READY = 65585;
        public const int LIBFPTR_PARAM_MEASUREMENT_UNIT = 65586;
        public const int LIBFPTR_PARAM_DATA_TYPE = 65587;
        public const int LIBFPTR_PARAM_MARKING_PROCESSING_MODE = 65588;
        public const int LIBFPTR_PARAM_MARKING_FRACTIONAL_QUANTITY = 65589;
        public const int LIBFPTR_PARAM_MARKING_NOT_SEND_TO_SERVER = 65590;
        public const int LIBFPTR_PARAM_IS_REQUEST_SENT = 65591;
        public const int LIBFPTR_PARAM_MARKING_CODE_ONLINE_VALIDATION_RESULT = 65592;
        public const int LIBFPTR_PARAM_DOCUMENT_ELECTRONICALLY = 65593;

        // Настройки
        public const string LIBFPTR_SETTING_MODEL = "Model";
        public const string LIBFPTR_SETTING_PORT = "Port";
        public const string LIBFPTR_SETTING_COM_FILE = "ComFile";
        public const string LIBFPTR_SETTING_IPADDRESS = "IPAddress";
        public const string LIBFPTR_SETTING_IPPORT = "IPPort";

        // Способ подключения
        public const int LIBFPTR_PORT_COM = 0;
        public const int LIBFPTR_PORT_USB = 1;
        public const int LIBFPTR_PORT_TCPIP = 2;

        // Типы штрихкодов
        public const int LIBFPTR_BT_EAN_8 = 0;
        public const int LIBFPTR_BT_EAN_13 = 1;
        public const int LIBFPTR_BT_CODE_39 = 2;
        public const int LIBFPTR_BT_QR = 3;

        // Состояния смены
        public const int LIBFPTR_SS_CLOSED = 0;
        public const int LIBFPTR_SS_OPENED = 1;
        public const int LIBFPTR_SS_EXPIRED = 2;

        public const int LIBFPTR_ALIGNMENT_CENTER = 1;

        // Типы чеков: значения Intent
        public const int LIBFPTR_RT_CLOSED = 0;
        public const int LIBFPTR_RT_SELL = 1;
        public const int LIBFPTR_RT_SELL_RETURN = 2;
        public const int LIBFPTR_RT_BUY = 4;
        public const int LIBFPTR_RT_BUY_RETURN = 5;

        // Типы отчетов
        public const int LIBFPTR_RT_CLOSE_SHIFT = 0;
        public const int LIBFPTR_RT_X = 1;
        public const int LIBFPTR_RT_OFD_EXCHANGE_STATUS = 2;
        public const int LIBFPTR_RT_FN_DOC_BY_NUMBER = 3;

        // Способы оплаты
        public const int LIBFPTR_PT_CASH = 0;
        public const int LIBFPTR_PT_ELECTRONICALLY = 1;
        public const int LIBFPTR_PT_PREPAID = 2;
        public const int LIBFPTR_PT_CREDIT = 3;
        public const int LIBFPTR_PT_OTHER = 4;

        // Ставки НДС
        public const int LIBFPTR_TAX_NO = 1;
        public const int LIBFPTR_TAX_VAT0 = 2;
        public const int LIBFPTR_TAX_VAT5 = 3;
        public const int LIBFPTR_TAX_VAT7 = 4;
        public const int LIBFPTR_TAX_VAT10 = 5;
        public const int LIBFPTR_TAX_VAT20 = 6;
        public const int LIBFPTR_TAX_VAT22 = 7;
        public const int LIBFPTR_TAX_VAT105 = 8;
        public const int LIBFPTR_TAX_VAT107 = 9;
        public const int LIBFPTR_TAX_VAT110 = 10;
        public const int LIBFPTR_TAX_VAT120 = 11;
        public const int LIBFPTR_TAX_VAT122 = 12;

        // Запросы данных ККТ (queryData)
        public const int LIBFPTR_DT_STATUS = 0;
        public const int LIBFPTR_DT_CASH_SUM = 1;
        public const int LIBFPTR_DT_SHIFT_STATE = 2;
        public const int LIBFPTR_DT_RECEIPT_STATE = 3;
        public const int LIBFPTR_DT_RECEIPT_LINE_LENGTH = 4;
        public const int LIBFPTR_DT_NON_NULLABLE_SUM = 5;
        public const int LIBFPTR_DT_RECEIPT_COUNT = 6;
        public const int LIBFPTR_DT_SERIAL_NUMBER = 16;

        // Запросы данных ФН (fnQueryData)
        public const int LIBFPTR_FNDT_OFD_EXCHANGE_STATUS = 0;
        public const int LIBFPTR_FNDT_FN_INFO = 1;
        public const int LIBFPTR_FNDT_LAST_REGISTRATION = 2;
        public const int LIBFPTR_FNDT_LAST_RECEIPT = 3;
        public const int LIBFPTR_FNDT_LAST_DOCUMENT = 4;
        public const int LIBFPTR_FNDT_SHIFT = 5;
        public const int LIBFPTR_FNDT_FFD_VERSIONS = 6;
        public const int LIBFPTR_FNDT_VALIDITY = 7;
        public const int LIBFPTR_FNDT_REG_INFO = 8;
        public const int LIBFPTR_FNDT_DOCUMENTS_COUNT_IN_SHIFT = 9;

        // Версии ФФД
        public const int LIBFPTR_FFD_1_0 = 100;
        public const int LIBFPTR_FFD_1_0_5 = 105;
        public const int LIBFPTR_FFD_1_1 = 110;
        public const int LIBFPTR_FFD_1_2 = 120;

        public const int LIBFPTR_GUI_PARENT_NATIVE = 0;

        // Тип кода маркировки: определить автоматически
        public const int LIBFPTR_MCT12_AUTO = 0;
    }
}
