// Replacement for the AustinHarris.JsonRpc library (not served here): handles one JSON-RPC 2.0
// request off the caller's thread, puts the reply text in the state and calls its callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AustinHarris.JsonRpc
{
    public class JsonRpcStateAsync : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private readonly ManualResetEvent completed = new ManualResetEvent(false);

        public JsonRpcStateAsync(AsyncCallback callback, object asyncState)
        {
            this.callback = callback;
            AsyncState = asyncState;
        }

        /// <summary>
        /// The request text.
        /// </summary>
        public string JsonRpc { get; set; }

        /// <summary>
        /// The reply text, set before the callback is called.
        /// </summary>
        public string Result { get; set; }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => completed;
        public bool CompletedSynchronously => false;
        public bool IsCompleted { get; private set; }

        internal void SetCompleted()
        {
            IsCompleted = true;
            completed.Set();
            callback?.Invoke(this);
        }
    }

    public static class JsonRpcProcessor
    {
        /// <summary>
        /// The context is the caller's; the methods called here take only their JSON parameters.
        /// </summary>
        public static void Process(JsonRpcStateAsync async, object context = null)
        {
            Task.Run(() =>
            {
                async.Result = Handle(async.JsonRpc);
                async.SetCompleted();
            });
        }

        private static string Handle(string json)
        {
            JToken id = null;
            try
            {
                JObject request;
                try
                {
                    request = JToken.Parse(json ?? string.Empty) as JObject;
                }
                catch (JsonException)
                {
                    return Error(null, -32700, "Parse error", null);
                }
                // A batch, which is a JSON array of requests, is not a JObject, so this stub
                // answers it with a single Invalid Request reply. The library instead answers each
                // request in the batch.
                if (request == null || request["method"]?.Type != JTokenType.String)
                {
                    return Error(request?["id"], -32600, "Invalid Request", null);
                }
                id = request["id"];
                string name = (string)request["method"];

                KeyValuePair<object, MethodInfo> target;
                lock (JsonRpcService.Methods)
                {
                    if (!JsonRpcService.Methods.TryGetValue(name, out target))
                    {
                        return Error(id, -32601, "Method not found", name);
                    }
                }

                object[] args;
                try
                {
                    args = BindParameters(target.Value.GetParameters(), request["params"]);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return Error(id, -32602, "Invalid params", ex.Message);
                }

                object result;
                try
                {
                    result = target.Value.Invoke(target.Key, args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                var reply = new JObject { ["jsonrpc"] = "2.0", ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result), ["id"] = id };
                return reply.ToString(Formatting.None);
            }
            catch (JsonRpcException ex)
            {
                return Error(id, ex.Code, ex.Message, ex.ErrorData);
            }
            catch (Exception ex)
            {
                return Error(id, -32603, "Internal error", ex.Message);
            }
        }

        /// <summary>
        /// Parameters come by position (an array) or by C# parameter name (an object); a missing one
        /// takes its default when it is optional.
        /// </summary>
        private static object[] BindParameters(ParameterInfo[] parameters, JToken given)
        {
            var byPosition = given as JArray;
            var byName = given as JObject;
            if (given != null && given.Type != JTokenType.Null && byPosition == null && byName == null)
            {
                throw new ArgumentException("params must be an array or an object");
            }
            if (byPosition != null && byPosition.Count > parameters.Length)
            {
                throw new ArgumentException($"too many parameters: {byPosition.Count}, expected {parameters.Length}");
            }
            var unknown = byName?.Properties().Select(p => p.Name).FirstOrDefault(n => parameters.All(p => p.Name != n));
            if (unknown != null)
            {
                throw new ArgumentException($"unknown parameter: {unknown}");
            }

            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                JToken value = byPosition != null ? (i < byPosition.Count ? byPosition[i] : null) : byName?[parameters[i].Name];
                if (value != null)
                {
                    args[i] = value.ToObject(parameters[i].ParameterType);
                }
                else if (parameters[i].IsOptional)
                {
                    args[i] = parameters[i].DefaultValue;
                }
                else
                {
                    throw new ArgumentException($"missing parameter: {parameters[i].Name}");
                }
            }
            return args;
        }

        private static string Error(JToken id, int code, string message, object data)
        {
            var error = new JObject { ["code"] = code, ["message"] = message };
            if (data != null)
            {
                error["data"] = JToken.FromObject(data);
            }
            return new JObject { ["jsonrpc"] = "2.0", ["error"] = error, ["id"] = id }.ToString(Formatting.None);
        }
    }
}
