using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Xml.Serialization;
using log4net;
using WinPos.Model.Entity;
using WinPos.Model.Ext;
using WinPos.Util;
using static Atol.Drivers10.Fptr.Constants;

namespace WinPos.Model.KKM
{
    partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for asynchronous sale-receipt processing; the int result is returned through
        /// EndInvoke, and marking codes are processed unless false is passed.
        /// </summary>
        private delegate int DelegateProcessCheck(Check check, bool processMarking = true);
        /// <summary>
        /// Correction receipts use a separate delegate type with the same signature.
        /// </summary>
        private delegate int DelegateProcessCorrectionCheck(Check check, bool processMarking = true);
    }
}
