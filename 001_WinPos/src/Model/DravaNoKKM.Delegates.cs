/*
 * Declares two private delegate types inside the partial DravaNoKKM class; each takes a Check,
 * returns an int, and has marking processing on by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using System.Windows;
using WinPos.Helpers;
using static WinPos.Helpers.KKMException;
using WinPos.Model.Enum;

namespace WinPos.Model
{
    internal partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        private delegate int DelegateProcessCheck(Check check, bool processMarking = true);

        /// <summary>
        /// Has the same signature as DelegateProcessCheck, so one method can fit both, but a value
        /// of one delegate type cannot be assigned to the other.
        /// </summary>
        private delegate int DelegateProcessCorrectionCheck(Check check, bool processMarking = true);
    }
}
