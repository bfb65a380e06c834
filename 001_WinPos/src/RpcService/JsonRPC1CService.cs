using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AustinHarris.JsonRpc;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using Command = WinPos.Model.Entities.Command;

namespace WinPos.RpcService
{
    /// <summary>
    /// Exposes register commands as JSON-RPC methods over a line-based TCP socket. Each call raises
    /// an event for the register side, then blocks until OnResult delivers the answer. result and
    /// waitHandler are shared, so calls must not overlap: a second waiting call could take the
    /// first one's answer.
    /// </summary>
    public class JsonRpc1CService : JsonRpcService
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler<ErrorArgs> RpcThreadException;
        public event EventHandler<SettingsChangesEventArgs> RPCIsEnabledNotify;

        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    // Fires only on an actual change. The constructor's false equals the default,
                    // so it raises nothing.
                    RPCIsEnabledNotify?.Invoke(this, new SettingsChangesEventArgs { IsEnabled = isEnabled });
                }
            }
        }

        public int Port { get; set; }
        public string IpAdress { get; set; }

        /// <summary>
        /// Событие входящей команды от внешней системы, 
        /// возникает когда внешняя система запрашивает обработать текущую команду, 
        /// для обработки имеющиеся обработчики подписываются на это событие
        /// </summary>
        /// <remarks>
        /// В команде содержится номер задания, который должен возвратиться в результирующем объекте
        /// Результирующий объект необходимо вернуть передав событие EventBusLocator.Instance.Send с соответствующим номером задания
        /// </remarks>
        public event EventHandler<RpcCommandEvent> RpcCommand;

        /// <summary>
        /// Событие команды тестирования устройства внешней системой,
        /// для обработки имеющиеся обработчики подписываются на это событие
        /// </summary>
        public event EventHandler<RpcEventArgs> RpcTestDeviceCommand;

        /// <summary>
        /// Событие запроса копии чека из внешней системы,
        /// для обработки имеющиеся обработчики подписываются на это событие
        /// </summary>
        public event EventHandler<RpcEventArgs> RpcReprintCheckCommand;

        /// <summary>
        /// An AutoResetEvent releases one waiter per Set and then resets. A Set made while no call
        /// is waiting stays pending, so the next call is released at once and receives the earlier
        /// result.
        /// </summary>
        private AutoResetEvent waitHandler = new AutoResetEvent(false);

        /// <summary>
        /// Called by the register side with the answer for the pending call. result is stored
        /// before Set so the thread that wakes reads the new value.
        /// </summary>
        public void OnResult(object sender, RpcEventResultArgs args)
        {
            result = args.Data;
            waitHandler.Set();
        }

        private object result;
        private Action<StreamWriter, string> action;

        /// <summary>
        /// Seconds a call waits for its register's answer.
        /// </summary>
        private const int WaitTime = 500;

        public JsonRpc1CService()
        {
            AsyncCallback rpcResultHandler = (state) =>
            {
                // AsyncState is the writer of the connection the request came in on, as passed in
                // action below.
                JsonRpcStateAsync async = (JsonRpcStateAsync)state;//casting to async object
                string jsonResult = async.Result;

                using (StreamWriter sw = (StreamWriter)async.AsyncState)
                {
                    Logger.Debug($"RPC Output: {jsonResult}");
                    // One response per line, matching SocketListener, which reads one request per
                    // line. Flush sends the response to the client right away instead of leaving
                    // it in the buffer.
                    sw.WriteLine(jsonResult);
                    sw.Flush();
                }
            };

            // SocketListener calls this for every line it reads, and the response goes back
            // through the same connection's writer.
            action = (sw, s) =>
            {
                JsonRpcProcessor.Process(new JsonRpcStateAsync(rpcResultHandler, sw) { JsonRpc = s }, sw);
            };

            IsEnabled = false;
        }

        private Thread rpcThread;
        /// <summary>
        /// The listener gets its own thread because SocketListener.Start loops on accept until
        /// stopped. IsEnabled turns true as soon as the thread starts, before the socket is bound,
        /// so a bad address or port is reported later through RpcThreadException.
        /// </summary>
        public void Start()
        {
            rpcThread = new System.Threading.Thread(new ThreadStart(() =>
            {
                SafeThreadCaller(() => { SocketListener.Start(IpAdress, Port, action); }, ThreadExceptionHandler);
            }));
            rpcThread.Name = "rpcThread";
            rpcThread.Start();
            IsEnabled = true;
        }

        /// <summary>
        /// The listener is closed first so a blocked accept returns, and then the thread is
        /// aborted. Any exception is swallowed and the remaining steps are skipped, including
        /// resetting IsEnabled. Calling Stop before Start also ends in the catch.
        /// </summary>
        public void Stop()
        {
            try
            {
                SocketListener.Stop();
                rpcThread.Abort();
                rpcThread = null;
                IsEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// method may be null. handler must not be null, because it is invoked from inside the
        /// catch.
        /// </summary>
        private void SafeThreadCaller(Action method, Action<Exception> handler)
        {
            try
            {
                method?.Invoke();
            }
            catch (Exception ex)
            {
                handler.Invoke(ex);
            }
        }

        /// <summary>
        /// The abort raised by Stop is only logged. Any other exception has already ended the
        /// listener thread and is reported as fatal, with a null sender.
        /// </summary>
        private void ThreadExceptionHandler(Exception e)
        {
            string message = $"{e.GetType().Name}: {e.Message}";
            Logger.Error(message);
            if (e.GetType() != typeof(ThreadAbortException))
            {
                RpcThreadException?.Invoke(null, new ErrorArgs() { IsFatal = true, Description = message });
            }

        }

        /// <summary>
        /// Any result type with a Message property counts as an error answer. It is rethrown as a
        /// JsonRpcException carrying its Code, which must be an int, and its Message. A null result
        /// fails here.
        /// </summary>
        private void CheckErrors()
        {
            Type objectType = result.GetType();
            if (objectType.GetProperty("Message") != null)
            {
                throw new JsonRpcException((int)objectType.GetProperty("Code")?.GetValue(result), (string)objectType.GetProperty("Message")?.GetValue(result), null);
            }
        }

        /// <summary>
        /// Формирует команду для передачи обработчикам
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="method">Название метода</param>
        /// <param name="inputParameters">JSON с параметрами</param>
        /// <returns>Возвращает сформированный объект команды</returns>
        private Command BuildCommand(int taskId, string method, string inputParameters = null)
        {
            InputParameters inputParams = null;
            // With null or empty inputParameters nothing is parsed: Cashier and CashierVATIN stay
            // null and both flags below default to true.
            if (!string.IsNullOrEmpty(inputParameters))
            {
                inputParams = JsonConvert.DeserializeObject<InputParameters>(inputParameters);
            }

            return new Command
            {
                Id = taskId,
                Cashier = inputParams?.CashierName,
                CashierVATIN = inputParams?.CashierVATIN,
                Method = method,
                PrintRequired = inputParams?.PrintRequired ?? true,
                TimeSynchronization = inputParams?.TimeSynchronization ?? true
            };
        }

        private object WaitForResult()
        {
            // A call that no register answers, such as one for an unknown deviceID, does not hold
            // the service for good.
            if (!waitHandler.WaitOne(TimeSpan.FromSeconds(WaitTime)))
            {
                // -32000 lies in the range JSON-RPC 2.0 reserves for server errors (-32000 to
                // -32099).
                throw new JsonRpcException(-32000, "Нет ответа от ККМ", null);
            }
            // Reached only after a signal, so a timed-out call never inspects a result.
            CheckErrors();
            return result;
        }

        /// <summary>
        /// Открытие смены
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">JSON с входными параметрами метода ДТО ВходныеПараметры: КассирИНН Строка, КассирНаименование Строка, ПечататьНаБумагу Булево, СинхронизироватьВремяККТ Булево</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object OpenShift(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod(), inputParameters);

            // The event runs its handlers synchronously. If nothing is subscribed, nothing answers
            // and the call waits the full WaitTime.
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Закрытие смены
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">Входные параметры (см. сигнатуру <see cref="JsonRpc1CService.OpenShift"/>)</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object CloseShift(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod(), inputParameters);

            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Печать Х-отчета без гашения
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">Входные параметры (см. сигнатуру <see cref="JsonRpc1CService.OpenShift"/>)</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object PrintXReport(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod(), inputParameters);

            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Печать отчета о текущем состоянии расчетов
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">Входные параметры (см. сигнатуру <see cref="JsonRpc1CService.OpenShift"/>)</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object ReportCurrentStatusOfSettlements(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod(), inputParameters);

            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Печать чека расчетов
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="cashierName">ФИО кассира</param>
        /// <param name="jsonData">JSON с данными объекта ДО Чек</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, НомерЧека, СдачаСумма,           ДанныеРаспечатанногоДокумента, номерДокументаККТ, номерСмены</returns>
        [JsonRpcMethod("")]
        private object ProcessCheck(string deviceID, int taskId, string cashierName, bool isElectronic, string jsonData)
        {
            // No inputParameters are passed here, so PrintRequired and TimeSynchronization are
            // true and Cashier is null.
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());

            // The check is parsed and converted before the event is raised, so malformed jsonData
            // throws before any register is contacted.
            var check1C_Package = JsonConvert.DeserializeObject<Model.Entities.CheckPackage>(jsonData);

            var check = RPCCheckConverter.ConvertCheck(taskId, isElectronic, check1C_Package);

            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(check);
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Печать чека коррекции
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="cashierName">ФИО кассира</param>
        /// <param name="jsonData">JSON с данными об объекте ДО Чек коррекции</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, НомерЧека, СдачаСумма,           ДанныеРаспечатанногоДокумента, номерДокументаККТ, номерСмены</returns>
        [JsonRpcMethod("")]
        private object ProcessCorrectionCheck(string deviceID, int taskId, string cashierName, string jsonData)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());

            // DateParseHandling.None keeps date strings as text in the JObject, so ToObject reads
            // them as sent rather than after a DateTime round trip that can change zone or format.
            // jsonData must be a JSON object.
            var check1C_Package = (JsonConvert.DeserializeObject(jsonData, new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None
            }) as JObject).ToObject<CheckCorrectionPackage>();

            var check = RPCCheckConverter.ConvertCheck(taskId, check1C_Package);
            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(check);
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Получение состояния ККТ
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, НомерСмены, НомерЧека, Денег, Смена, ПеречеСостояния, ВыводимыеРеквизиты, ВерсияПО, СерийныйНомерККТ, НаименованиеУстройства, РасширенноеНаименованиеУстройства, НомерВерсииФФД, КоличествоНефискальныхДокументовВОчереди, КоличествоФискальныхДокументовВОчереди</returns>
        [JsonRpcMethod("")]
        private object GetCurrentStatus(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Печать служебного документа
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="document">JSON со списком объектов ДО ПозицияДокументПечати: ТекстСлужебногоДокумента Строка, ПозицияЭтикеткиЭлементаПечатнойФормы1С Строка)</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object PrintTextDocument(string deviceID, int taskId, string document)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());

            // document must be a JSON array of PrintPosition1C items.
            var printPositions = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Model.Entities.PrintPosition1C>>(document);

            var check = RPCCheckConverter.ConvertCheck(taskId, printPositions);

            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(check);
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        /// <summary>
        /// Открытие денежного ящика
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object OpenCashDrawer(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Внесение или выемка
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="summ">Сумма, положительная для внесения, отрицательная для выемки Число</param>
        /// <param name="inputParameters">JSON с входными параметрами метода ДТО ВходныеПараметры: КассирИНН Строка, КассирНаименование Строка</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object CashInOutcome(string deviceID, int taskId, decimal summ, string inputParameters = null)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod(), inputParameters);

            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(Model.Check.CreateCashInCheck(command, summ));
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });

            return WaitForResult();
        }

        [JsonRpcMethod("")]
        private object GetLineLength(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Получение данных о ККТ
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными: Код, Описание, Устройства, РасширенныеПараметрыВыводаСостоянияПриложения, РасширенныеПараметрыВыводаСчетчиковОпераций, РасширенныеПараметрыВыводаНаличныхДенег</returns>
        [JsonRpcMethod("")]
        private object GetDataKKT(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Тестирование устройства
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными: Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object DeviceTest(string deviceID, int taskId)
        {
            // Uses its own event and builds no Command, so taskId is not passed on. This wait has
            // no time limit, unlike WaitForResult.
            RpcTestDeviceCommand?.Invoke(this, new RpcEventArgs() { TargetPos = deviceID });
            waitHandler.WaitOne();
            CheckErrors();

            return result;
        }

        /// <summary>
        /// Печать копии чека
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="checkNumber">Номер чека</param>
        /// <returns>JSON с выходными данными: Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object PrintCheckCopy(string deviceID, int taskId, string checkNumber)
        {
            // checkNumber travels as Data. As in DeviceTest, the wait has no time limit.
            RpcReprintCheckCommand?.Invoke(this, new RpcEventArgs() { TargetPos = deviceID, Data = checkNumber });
            waitHandler.WaitOne();
            CheckErrors();

            return result;
        }

        /// <summary>
        /// КомандаПолучитьРеквизитыВыводаСостоянияПриложения
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, флагБумагаЕсть, флагБумагаНаЛиниях, флагКрышкаПринтераОткрыта</returns>
        [JsonRpcMethod("")]
        private object GetOutputParametersAdditionalsStateInfo(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// КомандаПолучитьРеквизитыВыводаСчетчиковОпераций
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, ОбщееКоличествоЧековДляПредпоследнейЗаписиКЛ, ОбщееКоличествоЧековДляПоследнейЗаписиКЛ, КоличествоОткрытиеСменыДляПредпоследнейЗаписиКЛ, КоличествоОткрытиеСменыДляПоследнейЗаписиКЛ, ЧисловойРежимККТДляПредпоследнейЗаписиКЛ, ЧисловойРежимККТДляПоследнейЗаписиКЛ, КоличествоПродажДляПредпоследнейЗаписиКЛ, КоличествоПродажДляПоследнейЗаписиКЛ</returns>
        [JsonRpcMethod("")]
        private object GetOutputParametersAdditionalsOperationCounters(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// КомандаПолучитьРеквизитыВыводаНаличныхДенег
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, НаличныеДеньги, НаличныеДеньгиБезВыемокВнесений</returns>
        [JsonRpcMethod("")]
        private object GetOutputParametersAdditionalsCashBalance(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Команда получения выходных реквизитов для документа
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства, ВыводимыеНаПечатьРеквизиты</returns>
        [JsonRpcMethod("")]
        private object GetDocumentOutputParametersAdditionals(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Открытие сессии регистрации КМ
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object OpenSessionRegistrationKM(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Закрытие сессии регистрации км
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object CloseSessionRegistrationKM(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Запрос обработки кода маркировки
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">оДанныеЗапросаКМ: ШтрихКод Строка, НеобходимаПроверкаИПередачаВИС Булево, ТипДанных Число</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object RequestKM(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());

            // Parsing and re-serializing keeps only members RequestMarkingCodeParams defines,
            // because Newtonsoft ignores unknown members by default. The cashier fields and flags
            // keep their defaults, since inputParameters is not given to BuildCommand.
            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<RequestMarkingCodeParams>(inputParameters));
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        [JsonRpcMethod("")]
        private object GetProcessingKMResult(string deviceID, int taskId)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }

        /// <summary>
        /// Подтверждение обработки КМ
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="taskId">Идентификатор задания</param>
        /// <param name="inputParameters">Json объект ПараметрыПодтвержденияКМ(ДанныеДляПроверки Строка, НеобходимаПроверкаИПередачаВИС Булево)</param>
        /// <returns>JSON с выходными данными Код, Описание, Устройства</returns>
        [JsonRpcMethod("")]
        private object ConfirmKM(string deviceID, int taskId, string inputParameters)
        {
            var command = BuildCommand(taskId, Reflection.GetCurrentMethod());

            // Same round trip as RequestKM, through ConfirmMarkingCodeParams.
            command.Data = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<ConfirmMarkingCodeParams>(inputParameters));
            RpcCommand?.Invoke(this, new RpcCommandEvent() { TargetPos = deviceID, Command = command });
            return WaitForResult();
        }
    }
}
