/*
 * Serves three RPC requests on the fiscal register through the driver: closing the shift, printing
 * a receipt, and printing the current settlements report. Both the close-shift and report handlers
 * switch to electronic document mode when printing is not wanted. Closing the shift first checks
 * the register state and requires an open session. It then sums the operation registers before
 * issuing the begin-close and close commands under the sysadmin password. After waiting for the
 * register, it clears the shift flag and the session cashier, then builds its result from the
 * status report plus values read back from the driver.
 */
using AustinHarris.JsonRpc;
using DrvFRLib;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using WinPos.Helpers;
using WinPos.Model.Entities;

namespace WinPos.Model
{
    internal partial class ShtrihKKM : IKkm, IDisposable, INotifyPropertyChanged
    {
        #region RPC: ЗАКРЫТИЕ СМЕНЫ
        /// <summary>
        /// RPC: ЗАКРЫТИЕ СМЕНЫ
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        /// <exception cref="JsonRpcException"></exception>
        /// <exception cref="KKMException"></exception>
        private dynamic RPC_CloseSession(Command command)
        {
            ReflectionHelper();

            LoggerHelper("RPC: Закрытие смены");

            // This runs before the session check, so an unfinished receipt is dealt with first.
            CheckCurrentStateAndCancelCheck();

            WhetherSessionOpened();

            // The flag is read only after WhetherSessionOpened has run.
            if (!sessionOpened)
            {
                // Listeners get an error mark for this command's Id before the exception aborts
                // the handler.
                CheckMark?.Invoke(this, new CheckMarkEventArgs() { Mark = Enum.Mark.Error, Id = command.Id });

                throw new KKMException(-32001, "Смена закрыта - операция невозможна");
            }

            // Printing is left on only when electronic session documents are off and the command
            // asks for printing.
            if (UseElectronicSessionDocuments)
            {
                SetPrintDocumentModeElectronic();
            }
            else if (!command.PrintRequired) 
            {
                SetPrintDocumentModeElectronic();
            }
            #region Получение регистров операций
            // The registers are read before the close and returned as DocumentsCounter; for
            // example, six registers holding 10 each give 60.
            var operationsValue = 0;

            foreach (var registerNumber in new int[] { 144, 145, 146, 147, 202, 203 })
            {
                operationsValue += GetOperationRegister(registerNumber);
            }
            #endregion

            // Установка пароля, необходимого для обращения к выполнению команды
            driver.Password = SysadminPassword;

            // Запуск выполнения команды "Начало закрытия смены"
            driver.FNBeginCloseSession();
            // An error from the begin step stops the handler before the cashier is set and the
            // close is started.
            ProcessError();

            // Установка номера выбранного кассира
            SetCashier(CommandCashierToCheckCashier(command));

            // Запуск выполнения команды "Закрытие смены"
            driver.FNCloseSession();

            // The handler waits for the register to settle before the shift flags and cashier are
            // cleared.
            WaitingAdvancedMode();
            AfterFnOperationStateCheck();

            // The 1C shift flag is cleared and announced only after the close has gone through.
            ShiftIsOpenFrom1C = false;
            ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);

            LoggerHelper("Смена закрыта");

            WhetherSessionOpened();

            SessionCashier = null;
            SessionCashierChanged?.Invoke(this, SessionCashier);

            LoggerHelper($"\tномер смены: {driver.SessionNumber}");

            #region Получение результатов закрытия смены
            // The result is a dynamic object that the next lines extend with SessionNumber,
            // DocumentNumber and two output parameters.
            dynamic result = GetReportCurrentStatusOfSettlementsData();
            result.SessionNumber = driver.SessionNumber;

            // The password is set again before FNGetStatus, which supplies the document number.
            driver.Password = SysadminPassword;

            driver.FNGetStatus();
            ProcessError();

            result.DocumentNumber = driver.DocumentNumber;

            result.OutputParameters.FNValidityDate = GetExpireDate();

            // This is the register sum taken before the close, not one read afterwards.
            result.OutputParameters.DocumentsCounter = operationsValue;
            #endregion

            return result;
        }
        #endregion

        #region RPC: ПРОБИТИЕ ЧЕКА
        /// <summary>
        /// RPC: ПРОБИТИЕ ЧЕКА
        /// </summary>
        /// <param name="check"></param>
        /// <param name="checkINN"></param>
        /// <param name="processMarking"></param>
        /// <returns>
        /// Всегда возвращает 1
        /// </returns>
        /// <exception cref="JsonRpcException"></exception>
        /// <exception cref="KKMException"></exception>
        private int RPC_ProcessCheck(Check check, bool checkINN, bool processMarking)
        {
            // The receipt work and its return value both come from ProcessCheck.
            ReflectionHelper();

            return ProcessCheck(check, checkINN, processMarking);
        }
        #endregion

        #region RPC: ПЕЧАТЬ ОТЧЕТА О ТЕКУЩЕМ СОСТОЯНИИ РАСЧЕТОВ
        /// <summary>
        /// RPC: ПЕЧАТЬ ОТЧЕТА О ТЕКУЩЕМ СОСТОЯНИИ РАСЧЕТОВ
        /// </summary>
        /// <param name="command"></param>
        /// <exception cref="KKMException"></exception>
        /// <exception cref="KKMAdvancedModeException"></exception>
        private void RPC_PrintReportCurrentStatusOfSettlementsData(Command command)
        {
            ReflectionHelper();

            LoggerHelper("RPC: Печать отчета о текущем состоянии расчетов");

            // Unlike the shift close, only the command's PrintRequired decides the print mode
            // here.
            if (!command.PrintRequired)
            {
                SetPrintDocumentModeElectronic();
            }

            driver.Password = SysadminPassword;

            // Запуск выполнения команды "100.Начать формирование отчета о текущем состоянии расчета"
            driver.FNBeginCalculationStateReport();

            // Запуск выполнения команды "102.Сформировать отчет о текущем состоянии расчета"
            driver.FNBuildCalculationStateReport();

            // The handler waits for the register to finish before it logs that the report was
            // printed.
            WaitingAdvancedMode();
            AfterFnOperationStateCheck();

            LoggerHelper("Отчет напечатан");
        }
        #endregion
    }
}
