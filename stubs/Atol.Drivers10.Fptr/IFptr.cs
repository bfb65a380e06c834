// Stand-in for the driver interface of the Atol fiscal-register driver 10 (Atol.Drivers10.Fptr),
// which is not served here: only the members AtolKKM and AtolLogicDevice call. Methods return 0
// on success and -1 on failure; errorCode() and errorDescription() tell the failure.
using System;

namespace Atol.Drivers10.Fptr
{
    public interface IFptr
    {
        int open();
        int close();
        void destroy();

        int setSettings(string settings);
        string version();
        string getSettings();
        void setSingleSetting(string key, string value);
        int applySingleSettings();
        string getSingleSetting(string key);
        int showProperties(int parentType, IntPtr parent);

        int errorCode();
        string errorDescription();

        void setParam(int paramId, uint value);
        void setParam(int paramId, bool value);
        void setParam(int paramId, double value);
        void setParam(int paramId, string value);
        void setParam(int paramId, DateTime value);
        void setParam(int paramId, byte[] value);
        uint getParamInt(int paramId);
        bool getParamBool(int paramId);
        double getParamDouble(int paramId);
        string getParamString(int paramId);
        DateTime getParamDateTime(int paramId);
        byte[] getParamByteArray(int paramId);

        int queryData();
        int fnQueryData();
        int readModelFlags();
        int utilFormTlv();

        int operatorLogin();
        int openShift();
        int report();
        int cashIncome();
        int cashOutcome();
        int openDrawer();

        int openReceipt();
        int registration();
        int receiptTotal();
        int receiptTax();
        int payment();
        int closeReceipt();
        int cancelReceipt();
        int checkDocumentClosed();
        int continuePrint();

        int beginNonfiscalDocument();
        int printText();
        int printBarcode();
        int endNonfiscalDocument();

        int clearMarkingCodeValidationResult();
        int beginMarkingCodeValidation();
        int getMarkingCodeValidationStatus();
        int acceptMarkingCode();
        int declineMarkingCode();
    }
}
