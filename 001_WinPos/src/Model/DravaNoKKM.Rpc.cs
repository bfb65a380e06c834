/*
 * Implements the JSON-RPC handlers of a partial cash-register class that drives a fiscal device
 * through the KKTDrvLib driver object. The handlers cover closing a shift, processing a receipt,
 * printing a text document with barcodes, cash in/out, the X-report, reading the current status
 * and the settlement status report. Most handlers follow the same pattern: call ReflectionHelper,
 * log, set driver.Password, then issue driver commands and follow each one with ProcessError. The
 * driver is shared state whose properties serve as both command inputs and outputs. Each property
 * must therefore be set just before its command, and results must be read right after it.
 */
using AustinHarris.JsonRpc;
using KKTDrvLib;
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
    internal partial class DravaNoKKM : IKkm, IDisposable, INotifyPropertyChanged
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

            CheckCurrentStateAndCancelCheck();

            WhetherSessionOpened();

            // sessionOpened is refreshed by WhetherSessionOpened just above. On a closed shift,
            // the caller's command Id gets an Error mark and the RPC fails with -32001 before any
            // closing command is sent.
            if (!sessionOpened)
            {
                CheckMark?.Invoke(this, new CheckMarkEventArgs() { Mark = Enum.Mark.Error, Id = command.Id });

                throw new KKMException(-32001, "Смена закрыта - операция невозможна");
            }

            // Electronic mode is chosen when the setting forces electronic session documents or
            // when the command does not require printing. Paper output happens only when
            // UseElectronicSessionDocuments is false and PrintRequired is true.
            if (UseElectronicSessionDocuments)
            {
                SetPrintDocumentModeElectronic();
            }
            else if (!command.PrintRequired) 
            {
                SetPrintDocumentModeElectronic();
            }
            #region Получение регистров операций
            // The listed registers are summed before the close starts, and the total is returned
            // later as DocumentsCounter. For example, register values 3, 0, 2, 0, 1, 0 give 6.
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
            // The result of the begin step is checked here, before the cashier is set and the
            // close command is issued.
            ProcessError();

            // Установка номера выбранного кассира
            SetCashier(CommandCashierToCheckCashier(command));

            // Запуск выполнения команды "Закрытие смены"
            driver.FNCloseSession();

            // The close command is followed by the advanced-mode wait and the post-operation state
            // check rather than by ProcessError.
            WaitingAdvancedMode();
            AfterFnOperationStateCheck();

            // The 1C shift flag is cleared and listeners are notified before the session state is
            // re-read from the device.
            ShiftIsOpenFrom1C = false;
            ShiftIsOpenFrom1CChanged?.Invoke(this, ShiftIsOpenFrom1C);

            LoggerHelper("Смена закрыта");

            WhetherSessionOpened();

            // The session cashier is cleared after a successful close, and subscribers receive
            // null.
            SessionCashier = null;
            SessionCashierChanged?.Invoke(this, SessionCashier);

            LoggerHelper($"\tномер смены: {driver.SessionNumber}");

            #region Получение результатов закрытия смены
            dynamic result = GetReportCurrentStatusOfSettlementsData();
            result.SessionNumber = driver.SessionNumber;

            // The password is set again before FNGetStatus. DocumentNumber below is therefore read
            // from this status call, not left over from earlier commands.
            driver.Password = SysadminPassword;

            driver.FNGetStatus();
            ProcessError();

            result.DocumentNumber = driver.DocumentNumber;

            result.OutputParameters.FNValidityDate = GetExpireDate();

            // This is the register sum captured before closing began.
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
            ReflectionHelper();

            // The receipt work is delegated in full, and its return value is passed through
            // unchanged.
            return ProcessCheck(check, checkINN, processMarking);
        }
        #endregion

        #region RPC: ПЕЧАТЬ ТЕКСТОВОГО ДОКУМЕНТА
        /// <summary>
        /// RPC: ПЕЧАТЬ ТЕКСТОВОГО ДОКУМЕНТА
        /// </summary>
        /// <param name="check"></param>
        /// <exception cref="JsonRpcException"></exception>
        /// <exception cref="KKMException"></exception>
        private void RPC_PrintTextDocument(Check check)
        {
            ReflectionHelper();

            CheckCurrentStateAndCancelCheck();

            LoggerHelper("RPC: Печать текстового документа");

            // Установка пароля, необходимого для обращения к выполнению команды
            driver.Password = SysadminPassword;

            // Установка параметров документа 
            driver.DocumentName = "Нефискальный документ";
            // The document name and number are set before PrintDocumentTitle, the command that
            // starts the non-fiscal document.
            driver.DocumentNumber = 1;

            // Запуск выполнения команды "Начать нефискальный документ"
            driver.PrintDocumentTitle();
            ProcessError();

            foreach (var printPosition in check.PrintPositions)
            {
                // Only the type "TextString" is printed as text. Every other type goes to the
                // barcode branch, so those positions need a non-null Barcode.
                if (printPosition.Type == "TextString")
                {
                    //1. PrintPositions[0].Texts - печать текста

                    // В Х2 вместо Текст используется свойство KKTDrvLib.TDriver.StringForPrinting
                    LoggerHelper("\t" + printPosition.Texts);

                    // These text properties are set on every iteration because driver properties
                    // keep their values between calls, and the barcode branch overwrites
                    // StringForPrinting.
                    driver.CarryStrings = false;
                    driver.DelayedPrint = false;
                    driver.UseReceiptRibbon = true;
                    driver.StringForPrinting = printPosition.Texts;

                    // В Х2 шрифт устанавливается командой KKTDrvLib.TDriver.FontType = шрифт
                    driver.FontType = 1;

                    // В Х2 текст печатается следующей строкой командой driver.PrintStringWithFont()
                    driver.PrintStringWithFont();

                    ProcessError();
                }
                else
                {
                    LoggerHelper("\t" + printPosition.Barcode.BarcodeData);

                    //2. PrintPositions[0].Barcode - печать штрихкода

                    // В Х2 BarcodeAlignment используется так же как и в 8ому драйвере свойство KKTDrvLib.TDriver.BarcodeAlignment
                    driver.BarCode = printPosition.Barcode.BarcodeData;
                    // Centre alignment is set for every barcode position, including types that end
                    // up printing an error line instead.
                    driver.BarcodeAlignment = TBarcodeAlignment.baCenter;

                    // Only EAN13 and QR print a barcode. EAN8, CODE39 and any unknown type print
                    // an error text line instead, so the document still runs to completion.
                    switch (printPosition.Barcode.BarcodeType)
                    {
                        case "EAN8":
                            // В Х2 нельзя печать штрихкод EAN8 - используется вывод ошибки печати.
                            driver.StringForPrinting = "Ошибка печати штрихкода: неподдерживаемый тип";
                            driver.PrintString();
                            break;

                        case "EAN13":
                            driver.PrintBarCode();
                            break;

                        case "CODE39":
                            // В Х2 как и EAN 8 нельзя печать штрихкод CODE39 - используется вывод ошибки печати.
                            driver.StringForPrinting = "Ошибка печати штрихкода: неподдерживаемый тип";
                            driver.PrintString();
                            break;
                        case "QR":
                            // BarCode was already assigned above. The QR path also sets the type
                            // and 2D parameters before the load-and-print command.
                            driver.BarcodeType = 3; // Тип штрихкода - QR
                            driver.BarcodeParameter3 = 6; //ECI
                            driver.BarcodeParameter5 = 2; //Версия 2D ШК
                            driver.LoadAndPrint2DBarcode();
                            break;

                        default:
                            driver.StringForPrinting = "Ошибка печати штрихкода: не поддерживаемый тип";
                            driver.PrintString();
                            break;
                    }
                }

                // Each position is checked after it is printed, so a text position is checked
                // twice: once inside its branch and once here.
                ProcessError();
            }

            // The device status is read once, after all positions have been sent, to decide
            // whether the document can be fed and finished.
            driver.GetECRStatus();
            ProcessError();
            var ecrAdvancedMode = driver.ECRAdvancedMode;
            var ecrMode = driver.ECRMode;

            // When the cover is open or paper has run out, the operator-wait flag and error status
            // are set. The RPC then fails with -34 without calling FinishDocument.
            if (ecrAdvancedMode == (int)Enum.ShtrihKkmAdvancedMode.NO_PAPER_PASSIVE)
            {
                LoggerHelper("Открыта крышка или закончилась бумага", true);
                WaitingForOperator = true;
                Status = Enum.PrinterStatus.Error;

                throw new KKMException(-34, "Открыта крышка или закончилась бумага");
            }

            // A 4-line feed runs in every mode except HAVE_OPEN_DOCUMENT and the numeric modes 10,
            // 11, 12 and 14.
            if (ecrMode != (int)Enum.ShtrihKkmMode.HAVE_OPEN_DOCUMENT && ecrMode != 10 && ecrMode != 11 && ecrMode != 12 && ecrMode != 14)
            {
                driver.StringQuantity = 4;
                driver.FeedDocument();
                ProcessError();
            }

            // The password is set again right before FinishDocument closes the non-fiscal
            // document.
            driver.Password = SysadminPassword;
            driver.FinishDocument();
            ProcessError();

            LoggerHelper("Текстовый документ распечатан");
        }
        #endregion

        #region RPC: ВНЕСЕНИЕ/ВЫЕМКА НАЛИЧНЫХ
        /// <summary>
        /// RPC: ВНЕСЕНИЕ/ВЫЕМКА НАЛИЧНЫХ
        /// </summary>
        /// <param name="check"></param>
        private void RPC_CashInOutcome(Check check)
        {
            ReflectionHelper();
            CheckCurrentStateAndCancelCheck();

            LoggerHelper("RPC: Печать чека внесения/выемки");
            LoggerHelper($"\tДокумент будет сформирован в {(check.Print ? "печатном виде" : "электронном виде")}");

            // Electronic mode is set only when Print is false; otherwise the device's current mode
            // is left unchanged.
            if (!check.Print)
            {
                SetPrintDocumentModeElectronic();
            }

            // Only the first position's Total is used, so Positions needs at least one entry, and
            // any further entries are ignored.
            CashInOut(check.Positions[0].Total);

            LoggerHelper("Печать чека внесения/выемки завершена");
        }
        #endregion

        #region RPC: ПЕЧАТЬ ОТЧЕТА БЕЗ ГАШЕНИЯ (X-ОТЧЕТ)
        /// <summary>
        /// RPC: ПЕЧАТЬ ОТЧЕТА БЕЗ ГАШЕНИЯ (X-ОТЧЕТ)
        /// </summary>
        private void RPC_PrintXReport()
        {
            ReflectionHelper();

            LoggerHelper("RPC: Печать отчета без гашения (Х-отчет)");
            // The X-report handler neither checks the session nor changes the print mode before
            // delegating.
            PrintReportWithoutCleaning();
        }
        #endregion

        #region RPC: ПОЛУЧЕНИЕ ТЕКУЩЕГО СТАТУСА
        /// <summary>
        /// RPC: ПОЛУЧЕНИЕ ТЕКУЩЕГО СТАТУСА
        /// </summary>
        /// <returns></returns>
        /// <exception cref="JsonRpcException"></exception>
        private dynamic RPC_GetCurrentStatus()
        {
            // Unlike the other handlers, this one skips ReflectionHelper and logging. It only
            // reads device state and returns it.
            var sessionNumber = 0;
            var checkNumber = 0;
            dynamic sessionState = null;
            CheckCurrentStateAndCancelCheck();
         
            driver.Password = SysadminPassword;

            driver.GetECRStatus();
            ProcessError();
            // Only the open, expired and closed shift modes map to a state. Any other mode fails
            // with -32000 before any other value is read.
            switch (driver.ECRMode)
            {
                case (int)Enum.ShtrihKkmMode.OPEN_SESSION: // opened
                    sessionState = (int)Enum.RpcShiftStateEnum.OPEN_SESSION;
                    break;
                case (int)Enum.ShtrihKkmMode.OPEN_SESSION_EXPIRED: // expired
                    sessionState = (int)Enum.RpcShiftStateEnum.SESSION_EXPIRED;
                    break;
                case (int)Enum.ShtrihKkmMode.CLOSED_SESSION: // closed
                    sessionState = (int)Enum.RpcShiftStateEnum.CLOSED_SESSION;
                    break;
                default:
                    throw new JsonRpcException(-32000, "Не поддерживаемый режим ККТ", null);
            }

            // OpenDocumentNumber is taken right after GetECRStatus, before the FN calls below
            // overwrite the driver's output properties.
            checkNumber = driver.OpenDocumentNumber;

            driver.FNGetCurrentSessionParams(); // узнаем № сессии
            ProcessError();
            sessionNumber = driver.SessionNumber;

            // After this call, DocumentCount holds the number of unconfirmed documents, which is
            // reported as the backlog.
            driver.FNGetUnconfirmedDocCount();
            ProcessError();

            var backlogDocumentCounter = driver.DocumentCount;

            dynamic commandResult = new ExpandoObject();
            commandResult.CheckNumber = checkNumber;
            commandResult.SessionNumber = sessionNumber;
            commandResult.SessionState = sessionState;

            dynamic statusParameters = new ExpandoObject();
            statusParameters.BacklogDocumentCounter = backlogDocumentCounter;

            // The first backlog document's number and time are added only when the backlog is
            // non-zero. Otherwise those fields are absent from the returned object.
            if(backlogDocumentCounter > 0)
            {
                driver.FNGetInfoExchangeStatus();
                ProcessError();
                var docNumber = driver.DocumentNumber;
                // A month or day of 0 from the device is replaced with 1 so the DateTime
                // constructor does not throw. The result is formatted without a time zone.
                var date = new DateTime(driver.Date.Year, driver.Date.Month == 0 ? 1 : driver.Date.Month, driver.Date.Day == 0 ? 1 : driver.Date.Day, driver.Time.Hour, driver.Time.Minute, driver.Time.Second);
                var dateStr = date.ToString("yyyy-MM-ddTHH:mm:ss");

                statusParameters.BacklogDocumentFirstNumber = docNumber;
                statusParameters.BacklogDocumentFirstDateTime = dateStr;
            }

            commandResult.StatusParameters = statusParameters;
            return commandResult;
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

            // When printing is not required, the report is produced in electronic mode.
            if (!command.PrintRequired)
            {
                SetPrintDocumentModeElectronic();
            }

            driver.Password = SysadminPassword;

            // Запуск выполнения команды "100.Начать формирование отчета о текущем состоянии расчета"
            driver.FNBeginCalculationStateReport();

            // Запуск выполнения команды "102.Сформировать отчет о текущем состоянии расчета"
            driver.FNBuildCalculationStateReport();

            // The build step is followed by the advanced-mode wait and the state check instead of
            // a ProcessError call.
            WaitingAdvancedMode();
            AfterFnOperationStateCheck();

            LoggerHelper("Отчет напечатан");
        }
        #endregion
    }
}
