// Replacement for the AustinHarris.JsonRpc library (not served here): the exception a method
// throws to answer with its own JSON-RPC error code, message and data.
using System;

namespace AustinHarris.JsonRpc
{
    public class JsonRpcException : Exception
    {
        public int Code { get; }

        public object ErrorData { get; }

        public JsonRpcException(int code, string message, object data) : base(message)
        {
            Code = code;
            ErrorData = data;
        }
    }
}
