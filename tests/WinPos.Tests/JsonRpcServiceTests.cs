/*
 * Starts a real JsonRpc1CService on a loopback port shared by every test in the class and talks to
 * it over TCP, one JSON line per request and per reply. The fixture's RpcCommand handler records
 * each command and answers at once through OnResult. The target "broken" gets an error-shaped
 * object and any other target gets Result OK. The tests check that named and positional params
 * both become the right Command, that the handler's object is returned as the result, and that
 * register errors and unknown methods come back as JSON-RPC errors.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinPos.Model;
using WinPos.RpcService;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// The JSON-RPC server as the program runs it, on a free loopback port; its RpcCommand handler
    /// stands in for the queue and answers through OnResult.
    /// </summary>
    public class RpcServerFixture : IDisposable
    {
        public readonly JsonRpc1CService Service = new JsonRpc1CService();
        public readonly int Port;
        /// <summary>
        /// The last command the handler received, which tests read after each Call returns.
        /// </summary>
        public RpcCommandEvent LastCommand;

        public RpcServerFixture()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and released so the
            // service can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Subscribed before Start, so every request has a handler.
            Service.RpcCommand += (sender, e) =>
            {
                LastCommand = e;
                // An object with Message and Code is turned by the service into a JSON-RPC error,
                // as FailuresComeBackAsJsonRpcErrors expects.
                Service.OnResult(this, new RpcEventResultArgs
                {
                    Data = e.TargetPos == "broken" ? (object)new { Message = "Нет бумаги", Code = 107 } : new { Result = "OK" }
                });
            };
            Service.IpAdress = "127.0.0.1";
            Service.Port = Port;
            Service.Start();
        }

        public void Dispose()
        {
            Service.Stop();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one server for the class and dispose it after the last
    /// test.
    /// </summary>
    public class JsonRpcServiceTests : IClassFixture<RpcServerFixture>
    {
        private readonly RpcServerFixture server;

        public JsonRpcServiceTests(RpcServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Sends one request line and reads the reply line from the same connection, within 10 seconds.
        /// </summary>
        private JObject Call(object request)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            TcpClient client = null;
            // The server may not be listening yet. Refused connections are retried every 50 ms,
            // and once the deadline passes the exception filter lets the SocketException through.
            while (client == null)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", server.Port);
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(50);
                }
            }
            using (client)
            {
                client.ReceiveTimeout = 10000;
                client.SendTimeout = 10000;
                var stream = client.GetStream();
                // UTF8Encoding(false) writes no byte order mark, which would otherwise precede the
                // JSON on the line.
                var writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.WriteLine(JsonConvert.SerializeObject(request));
                writer.Flush();
                // Reads exactly one line, so the service must end its reply with a newline.
                return JObject.Parse(new StreamReader(stream, Encoding.UTF8).ReadLine());
            }
        }

        [Fact]
        public void CallsByNameAndByPositionReachTheQueueAndGetItsReply()
        {
            // inputParameters is itself a JSON string, which the service unpacks into the cashier
            // fields checked below.
            var reply = Call(new
            {
                jsonrpc = "2.0",
                method = "OpenShift",
                @params = new { deviceID = "kkm1", taskId = 5, inputParameters = "{\"CashierName\":\"Петров\",\"CashierVATIN\":\"771234567890\",\"PrintRequired\":false}" },
                id = 1
            });

            // JToken.EqualityComparer compares structure, so the order of keys in the reply does
            // not matter.
            Assert.Equal(JToken.Parse("{\"jsonrpc\":\"2.0\",\"result\":{\"Result\":\"OK\"},\"id\":1}"), reply, JToken.EqualityComparer);
            var shift = server.LastCommand;
            Assert.Equal("kkm1", shift.TargetPos);
            Assert.Equal("OpenShift", shift.Command.Method);
            Assert.Equal(5, shift.Command.Id);
            Assert.Equal("Петров", shift.Command.Cashier);
            Assert.Equal("771234567890", shift.Command.CashierVATIN);
            Assert.False(shift.Command.PrintRequired);

            var checkJson = "{\"Parameters\":{\"CashierName\":\"Петров\",\"PaymentType\":1,\"TaxVariant\":0},"
                + "\"Positions\":{\"FiscalString\":[{\"Name\":\"Хлеб\",\"Quantity\":2,\"PriceWithDiscount\":25,\"SumWithDiscount\":50,\"Tax\":\"none\",\"SignMethodCalculation\":4,\"SignCalculationObject\":1}]},"
                + "\"Payments\":{\"Cash\":50}}";
            // Positional params in order: device, task id, cashier, a flag and the check JSON. The
            // string id a7 must be echoed back unchanged.
            reply = Call(new { jsonrpc = "2.0", method = "ProcessCheck", @params = new object[] { "kkm1", 7, "Петров", false, checkJson }, id = "a7" });

            Assert.Equal("a7", (string)reply["id"]);
            Assert.Equal("OK", (string)reply["result"]["Result"]);
            Assert.Equal("ProcessCheck", server.LastCommand.Command.Method);
            // The 1C package reaches the handler converted to a Check and serialized in
            // Command.Data.
            var check = JsonConvert.DeserializeObject<Check>(server.LastCommand.Command.Data);
            Assert.Equal(7, check.Id);
            Assert.Equal("Хлеб", check.Positions[0].Name);
            Assert.Equal(50m, check.Payments[0].Sum);
        }

        [Fact]
        public void FailuresComeBackAsJsonRpcErrors()
        {
            // The params here are all strings, including the task id.
            var registerError = Call(new { jsonrpc = "2.0", method = "PrintXReport", @params = new[] { "broken", "3", "" }, id = 2 });
            var unknownMethod = Call(new { jsonrpc = "2.0", method = "NoSuchMethod", @params = new[] { "kkm1" }, id = 3 });

            Assert.Equal(JToken.Parse("{\"jsonrpc\":\"2.0\",\"error\":{\"code\":107,\"message\":\"Нет бумаги\"},\"id\":2}"), registerError, JToken.EqualityComparer);
            // -32601 is the JSON-RPC 2.0 code for a method that does not exist.
            Assert.Equal(-32601, (int)unknownMethod["error"]["code"]);
            Assert.Equal(3, (int)unknownMethod["id"]);
        }
    }
}
