// Replacement for the AustinHarris.JsonRpc library (not served here): for now only the exception
// the registers throw with a JSON-RPC error code; the JSON-RPC issue brings the rest.
using System;

namespace AustinHarris.JsonRpc
{
    public class JsonRpcException : Exception
    {
        public JsonRpcException(int code, string message, object data) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }
}
