/*
 * Opens a fiscal session on the device and reports its state. Any open check is cancelled first,
 * and a session that is already open is closed before the new one. The electronic print mode is
 * set when UseElectronicSessionDocuments is on or the command does not require printing. The open
 * runs as FNBeginOpenSession, then the cashier, then FNOpenSession, with ProcessError after each
 * driver call. The result is an ExpandoObject with the session and document numbers, plus an
 * OutputParameters object that holds the fiscal storage warning flags and its validity date.
 */
using DrvFRLib;
using MiscUtil.Conversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using WinPos.Helpers;
using static WinPos.Helpers.KKMException;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	/// <summary>
	/// Драйвер для ККМ ФФД 1.2
	/// </summary>
	partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
	{
		#region методы

		#region открытие смены
		private object RPC_OpenSession(Entities.Command command)
		{
			ReflectionHelper();

			LoggerHelper("RPC: Открытие смены");
			CheckCurrentStateAndCancelCheck();
			// Refreshes sessionOpened, which the branch below reads; it is called again after the
			// open so the field matches the device.
			WhetherSessionOpened();

			if (sessionOpened)
			{
				CloseSession();
			}

			// Если печатаем непосредственно из кассы, то тогда признак работы с БД выключаем
			if (UseElectronicSessionDocuments || !command.PrintRequired)
			{
				SetPrintDocumentModeElectronic();
			}

			driver.Password = SysadminPassword;
			driver.FNBeginOpenSession();
			ProcessError();
			// The cashier is set between the begin and finish calls of the session open.
			SetCashier(CommandCashierToCheckCashier(command));
			driver.FNOpenSession();
			ProcessError();
			WaitingAdvancedMode();
			AfterFnOperationStateCheck();
			WhetherSessionOpened();
			ShiftIsOpenFrom1C = true;
			ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);
			LoggerHelper("Смена открыта");
			LoggerHelper($"	номер смены: {driver.SessionNumber}");

			dynamic result = new ExpandoObject();
			result.SessionNumber = driver.SessionNumber;
			result.DocumentNumber = driver.DocumentNumber;

			bool urgentReplacementFN = false;
			bool memoryOverflowFN = false;
			bool resourcesExhaustionFN = false;
			bool ofdTimeout = false;
			GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref ofdTimeout);
			dynamic FNWarningFlags = new ExpandoObject();
			FNWarningFlags.UrgentReplacementFN = urgentReplacementFN;
			FNWarningFlags.MemoryOverflowFN = memoryOverflowFN;
			FNWarningFlags.ResourcesExhaustionFN = resourcesExhaustionFN;
			FNWarningFlags.OFDtimeout = ofdTimeout;
			FNWarningFlags.FNValidityDate = GetExpireDate();
			result.OutputParameters = FNWarningFlags;
			return result;
		}
        #endregion
        #endregion
    }
}
