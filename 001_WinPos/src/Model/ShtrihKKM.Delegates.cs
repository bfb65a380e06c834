/*
 * Declares two private delegate types for methods that take a Check and an optional marking flag
 * and return an int.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using log4net;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace WinPos.Model
{
    partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// A call through this delegate may leave out processMarking, which then defaults to true.
        /// </summary>
        private delegate int DelegateProcessCheck(Check check, bool processMarking = true);
        /// <summary>
        /// Its signature matches DelegateProcessCheck, but it is a separate type, so an instance of
        /// one cannot be assigned to the other.
        /// </summary>
        private delegate int DelegateProcessCorrectionCheck(Check check, bool processMarking = true);
    }
}
