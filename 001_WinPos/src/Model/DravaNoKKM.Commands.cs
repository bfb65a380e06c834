/*
 * Dispatches RPC commands, held in the `command` field, to handlers that drive a fiscal device
 * through `driver`, and reports each outcome by raising `CommandResponce`. Most handlers set
 * `driver.Password` before a driver call and run `ProcessError` before reading driver properties.
 * RequestKM stores its outcome in the shared `processingKMResult`, and GetProcessingKMResult
 * returns that value without querying the device, so it reflects the most recent request. A
 * `KKMException` raised inside a handler becomes a message/code response; other exception types
 * are not caught here.
 */
using System;
using System.Dynamic;
using KKTDrvLib;
using log4net;
using WinPos.Helpers;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.Model
{
	internal partial class DravaNoKKM: IKkm
	{
		/// <summary>
		/// The logger is named after the declaring type, which is resolved through reflection when
		/// the class is initialised.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Reads session parameters, FN warning flags and backlog information from the device, then
		/// assembles them into an `ExpandoObject` whose only member is `OutputParameters`.
		/// `ProcessError` runs only after the session query, so `ReceiptNumber` is read after that
		/// check passes.
		/// </summary>
		private object GetReportCurrentStatusOfSettlementsData()
		{
			driver.Password = SysadminPassword;
			driver.FNGetCurrentSessionParams();
			ProcessError();
			int receiptNumber = driver.ReceiptNumber;
			// The document count is derived as the receipt number plus one. For example, a
			// `ReceiptNumber` of 41 reports 41 checks and 42 documents.
			int numberOfDocuments = receiptNumber + 1;
			bool urgentReplacementFN = false;
			bool memoryOverflowFN = false;
			bool resourcesExhaustionFN = false;
			bool oFDTimeout = false;
			GetFNWarningFlags(ref urgentReplacementFN, ref resourcesExhaustionFN, ref memoryOverflowFN, ref oFDTimeout);
			int backlogDocumentsCounterLocal = 0;
			int? backlogDocumentFirstNumber = null;
			DateTime? backlogDocumentFirstDateTime = null;
			// Both helpers fill their values by ref. Any value they leave untouched keeps the
			// default set just above: zero, null or false.
			GetBacklogDocumentsInfo(ref backlogDocumentsCounterLocal, ref backlogDocumentFirstNumber, ref backlogDocumentFirstDateTime);
			dynamic response = new ExpandoObject();
			dynamic outputParameters = new ExpandoObject();
			outputParameters.NumberOfChecks = receiptNumber;
			outputParameters.NumberOfDocuments = numberOfDocuments;
			outputParameters.BacklogDocumentsCounter = backlogDocumentsCounterLocal;
			// The first-backlog properties are added only when the counter is positive, so a zero
			// counter leaves them absent from the dynamic object. This guard is also the only
			// thing protecting `.Value` on the nullable date.
			if (backlogDocumentsCounterLocal > 0)
			{
				outputParameters.BacklogDocumentFirstNumber = backlogDocumentFirstNumber;
				outputParameters.BacklogDocumentFirstDateTime = backlogDocumentFirstDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss");
			}
			outputParameters.UrgentReplacementFN = urgentReplacementFN;
			outputParameters.MemoryOverflowFN = memoryOverflowFN;
			outputParameters.ResourcesExhaustionFN = resourcesExhaustionFN;
			// `ResourcesFN` is always reported as 0 and is not read from the device.
			outputParameters.ResourcesFN = 0;
			outputParameters.OFDTimeout = oFDTimeout;
			response.OutputParameters = outputParameters;
			return response;
		}

		private void RPC_OpenCashDrawer()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Открыть денежный ящик", false);
			driver.Password = SysadminPassword;
			driver.OpenDrawer();
			ProcessError();
		}

		/// <summary>
		/// Delegates to `GetLineLength` and logs the returned width before passing it back to the
		/// dispatcher.
		/// </summary>
		private int RPC_GetLineLength()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Получить ширину строки", false);
			int lineLength = GetLineLength();
			LoggerHelper(string.Format("\tширина строки: {0}", lineLength), false);
			return lineLength;
		}

		/// <summary>
		/// This handler and the close handler below only log; neither makes a driver call, yet the
		/// dispatcher still answers "OK".
		/// </summary>
		private void RPC_OpenSessionRegistrationKM()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Открыть сессию регистрации КМ", false);
		}

		private void RPC_CloseSessionRegistrationKM()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Закрыть сессию регистрации КМ", false);
		}

		/// <summary>
		/// Runs the marking-code check, then copies the driver's server status into
		/// `processingKMResult` for a later GetProcessingKMResult call. The returned object reports
		/// which of the fractional-quantity and not-send-to-server options the check actually used.
		/// </summary>
		private object RPC_RequestKM(RequestMarkingCodeParams requestKM)
		{
			ReflectionHelper();
			LoggerHelper("RPC: Запрос КМ", false);
			LoggerHelper("\tGUID: " + requestKM.GUID, false);
			// A missing measure falls back to `Measure(0)`, and the raw code is passed in the
			// `Unknown` slot of `MarkCode`.
			Measure measure = requestKM.MeasureOfQuantity != null ? new Measure(requestKM.MeasureOfQuantity) : new Measure(0);
			MarkCode markCode = new MarkCode
			{
				Unknown = requestKM.MarkingCode
			};
			var checkResult = BeginCheckingMarkingCode((PlaningMarkingStatus)requestKM.PlannedStatus, (decimal)requestKM.Quantity, measure, markCode, requestKM.FractionalQuantity, requestKM.NotSendToServer);
			int serverCheckingStatus = driver.KMServerCheckingStatus;
			processingKMResult.GUID = requestKM.GUID;
			// Only `KMStatusInfo.Ok` counts as success. Any other status keeps its raw value in
			// `ResultCode` but is reported as `WrongRequestParameters` in `StatusInfo`.
			processingKMResult.Result = serverCheckingStatus == KMStatusInfo.Ok;
			processingKMResult.ResultCode = serverCheckingStatus;
			processingKMResult.StatusInfo = serverCheckingStatus == KMStatusInfo.Ok ? KMStatusInfo.Ok : KMStatusInfo.WrongRequestParameters;
			// A `MarkingType2` of zero means handling is not required; any other value marks it
			// mandatory.
			processingKMResult.HandleCode = driver.MarkingType2 == 0 ? KMHandleCode.No : KMHandleCode.Mandatory;
			return new
			{
				FractionalQuantityUsed = checkResult.Item1,
				NotSendToServerUsed = checkResult.Item2
			};
		}

		private ProcessingKMResult RPC_GetProcessingKMResult()
		{
			ReflectionHelper();
			LoggerHelper("RPC: Получить результаты запроса КМ", false);
			return processingKMResult;
		}

		private void RPC_ConfirmKM(ConfirmMarkingCodeParams inputParams)
		{
			ReflectionHelper();
			LoggerHelper("RPC: Подтвердить выбытие КМ", false);
			LoggerHelper("\tGUID: " + inputParams.GUID, false);
			driver.Password = SysadminPassword;
			// Every confirmation type other than `Confirm` takes the decline branch.
			// `ProcessError` runs after either driver call.
			if (inputParams.ConfirmationType == ConfirmationKMType.Confirm)
			{
				driver.FNAcceptMakringCode();
				LoggerHelper("\tКМ будет реализована в составе документа о реализации маркированного товара.", false);
			}
			else
			{
				driver.FNDeclineMarkingCode();
				LoggerHelper("\tКМ не будет реализована. НЕ войдет в документ о реализации маркированного товара.", false);
			}
			ProcessError();
		}

		/// <summary>
		/// Fills the document number and timestamp through the ref arguments, using two separate
		/// device queries.
		/// </summary>
		private void RPC_GetDocumentOutputParametersAdditionals(ref int checkNumber, ref string dateTime)
		{
			driver.Password = SysadminPassword;
			driver.FNGetStatus();
			ProcessError();
			DateTime date = driver.Date;
			DateTime time = driver.Time;
			// The date part comes from `driver.Date` and the clock part from `driver.Time`,
			// truncated to whole seconds and formatted without a time zone, for example
			// "2024-03-05T14:07:09".
			dateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second).ToString("yyyy-MM-ddTHH:mm:ss");
			// The session query runs after the status query, so `ReceiptNumber` is read only after
			// both error checks pass.
			driver.FNGetCurrentSessionParams();
			ProcessError();
			checkNumber = driver.ReceiptNumber;
		}

		private void RPC_GetOutputParametersAdditionalsStateInfo(ref int shiftState, ref string dateTime)
		{
			driver.Password = SysadminPassword;
			driver.GetECRStatus();
			ProcessError();
			int ecrMode = driver.ECRMode;
			// Only two device modes are mapped explicitly. Every other `ECRMode` value is reported
			// as an open session.
			if (ecrMode == (int)ShtrihKkmMode.CLOSED_SESSION)
			{
				shiftState = (int)RpcShiftStateEnum.CLOSED_SESSION;
			}
			else if (ecrMode == (int)ShtrihKkmMode.OPEN_SESSION_EXPIRED)
			{
				shiftState = (int)RpcShiftStateEnum.SESSION_EXPIRED;
			}
			else
			{
				shiftState = (int)RpcShiftStateEnum.OPEN_SESSION;
			}
			// The password is set again before the second device query.
			driver.Password = SysadminPassword;
			driver.FNGetStatus();
			ProcessError();
			DateTime date = driver.Date;
			DateTime time = driver.Time;
			dateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second).ToString("yyyy-MM-ddTHH:mm:ss");
		}

		/// <summary>
		/// Fills four counter sets from the non-clearable sums and from operation registers. The
		/// sum mapping is type 1 to `Summ1`, type 2 to `Summ3`, type 3 to `Summ2` and type 4 to
		/// `Summ4`.
		/// </summary>
		private void RPC_GetOutputParametersAdditionalsOperationCounters(ref OperationCounters countersType1, ref OperationCounters countersType2, ref OperationCounters countersType3, ref OperationCounters countersType4)
		{
			driver.Password = SysadminPassword;
			driver.FNGetNonClearableSumm();
			ProcessError();
			countersType1.TotalChecksAmount = driver.Summ1;
			countersType2.TotalChecksAmount = driver.Summ3;
			countersType3.TotalChecksAmount = driver.Summ2;
			countersType4.TotalChecksAmount = driver.Summ4;
			countersType1.CheckCount = GetOperationRegister(148);
			countersType2.CheckCount = GetOperationRegister(149);
			countersType3.CheckCount = GetOperationRegister(150);
			countersType4.CheckCount = GetOperationRegister(151);
			// Correction-check counts are read only for types 1 and 3; types 2 and 4, and all
			// correction amounts, are fixed at zero.
			countersType1.CorrectionCheckCount = GetOperationRegister(200);
			countersType2.CorrectionCheckCount = 0;
			countersType3.CorrectionCheckCount = GetOperationRegister(201);
			countersType4.CorrectionCheckCount = 0;
			countersType1.TotalCorrectionChecksAmount = 0m;
			countersType2.TotalCorrectionChecksAmount = 0m;
			countersType3.TotalCorrectionChecksAmount = 0m;
			countersType4.TotalCorrectionChecksAmount = 0m;
		}

		/// <summary>
		/// Routes `command.Method` to a handler and raises `CommandResponce` once per call on every
		/// path that completes normally: with handler data, with "OK", or with an error message and
		/// code.
		/// </summary>
		private void ProcessCommand()
		{
			try
			{
				switch (command.Method)
				{
				case "GetDataKKT":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = RPC_GetDataKKT()
					});
					break;
				case "OpenShift":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = RPC_OpenSession(command)
					});
					break;
				case "CloseShift":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = RPC_CloseSession(command)
					});
					break;
				case "ProcessCheck":
				case "ProcessCorrectionCheck":
				{
					// The command data is converted into a check, its positions are formatted, and
					// the check is processed with both flags false. Only a zero result reaches the
					// success response.
					int rpcResult = RPC_ProcessCheck(CheckFormatter.FormatPositions(StructureConverter.GetCheckFromCommand(command.Data)), false, false);
					if (rpcResult != 0)
					{
						// Results below -10000 are turned into an exception by their own code. Any
						// other nonzero result is reported with the driver's current result code
						// and description.
						if (rpcResult < -10000)
						{
							throw KKMException.KKMExceptionExtension.FromCode(rpcResult);
						}
						throw new KKMException(driver.ResultCode, driver.ResultCodeDescription);
					}
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = GenerateResponceCheck(rpcResult, driver.ResultCodeDescription)
					});
					break;
				}
				case "PrintTextDocument":
					RPC_PrintTextDocument(StructureConverter.GetCheckFromCommand(command.Data));
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "CashInOutcome":
					RPC_CashInOutcome(StructureConverter.GetCheckFromCommand(command.Data));
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "PrintXReport":
					RPC_PrintXReport();
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "GetCurrentStatus":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = RPC_GetCurrentStatus()
					});
					break;
				case "ReportCurrentStatusOfSettlements":
					// The report is printed first; the status data is queried from the device only
					// after printing returns.
					RPC_PrintReportCurrentStatusOfSettlementsData(command);
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = GetReportCurrentStatusOfSettlementsData()
					});
					break;
				case "OpenCashDrawer":
					RPC_OpenCashDrawer();
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "GetLineLength":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { LineLength = RPC_GetLineLength() }
					});
					break;
				case "OpenSessionRegistrationKM":
					RPC_OpenSessionRegistrationKM();
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "CloseSessionRegistrationKM":
					RPC_CloseSessionRegistrationKM();
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "RequestKM":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { RequestKMResult = RPC_RequestKM(StructureConverter.GetRequestKMFromCommand(command.Data)) }
					});
					break;
				case "GetProcessingKMResult":
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { ProcessingCode = 0, ProcessingKMResult = RPC_GetProcessingKMResult() }
					});
					break;
				case "ConfirmKM":
					RPC_ConfirmKM(StructureConverter.GetConfirmMarkingCodeParamsFromCommand(command.Data));
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Result = "OK" }
					});
					break;
				case "GetDocumentOutputParametersAdditionals":
				{
					// These locals start as 0 and empty and are overwritten by the handler, which
					// fills them by ref.
					int checkNumber = 0;
					string dateTime = string.Empty;
					RPC_GetDocumentOutputParametersAdditionals(ref checkNumber, ref dateTime);
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { CheckNumber = checkNumber, DateTime = dateTime }
					});
					break;
				}
				case "GetOutputParametersAdditionalsStateInfo":
				{
					int shiftState = 0;
					string shiftDateTime = string.Empty;
					RPC_GetOutputParametersAdditionalsStateInfo(ref shiftState, ref shiftDateTime);
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { ShiftState = shiftState, ShiftDateTime = shiftDateTime }
					});
					break;
				}
				case "GetOutputParametersAdditionalsCashBalance":
					// The balance is read from the cash register identified by
					// `CashboxCashSumRegisterNumber`.
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { CashBalance = GetCashRegister(CashboxCashSumRegisterNumber) }
					});
					break;
				case "GetOutputParametersAdditionalsOperationCounters":
				{
					// Each counter set is created fresh, filled by the handler, then flattened
					// with `ToObject` for the response.
					OperationCounters countersType1 = new OperationCounters();
					OperationCounters countersType2 = new OperationCounters();
					OperationCounters countersType3 = new OperationCounters();
					OperationCounters countersType4 = new OperationCounters();
					RPC_GetOutputParametersAdditionalsOperationCounters(ref countersType1, ref countersType2, ref countersType3, ref countersType4);
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new
						{
							CountersType1 = countersType1.ToObject(),
							CountersType2 = countersType2.ToObject(),
							CountersType3 = countersType3.ToObject(),
							CountersType4 = countersType4.ToObject()
						}
					});
					break;
				}
				default:
					// An unknown method name produces an error payload with code -32000 rather
					// than an exception.
					CommandResponce?.Invoke(this, new RpcEventResultArgs
					{
						Data = new { Message = "Unsupported method", Code = -32000 }
					});
					break;
				}
			}
			catch (KKMException ex)
			{
				// The exception's description and code are returned as the response data, so the
				// caller sees a device error in the same form as a normal result.
				CommandResponce?.Invoke(this, new RpcEventResultArgs
				{
					Data = new { Message = ex.ErrorDecription, Code = ex.ErrorCode }
				});
			}
		}
	}
}
