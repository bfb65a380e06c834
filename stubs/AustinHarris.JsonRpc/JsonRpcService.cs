// Replacement for the AustinHarris.JsonRpc library (not served here): a service's methods marked
// [JsonRpcMethod], private ones too, become callable by name when the service is created.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AustinHarris.JsonRpc
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JsonRpcMethodAttribute : Attribute
    {
        /// <summary>
        /// The JSON-RPC name; an empty name means the C# method name.
        /// </summary>
        public string JsonMethodName { get; }

        public JsonRpcMethodAttribute(string jsonMethodName = "")
        {
            JsonMethodName = jsonMethodName;
        }
    }

    public abstract class JsonRpcService
    {
        /// <summary>
        /// One table for the whole program: a second service with the same names takes them over.
        /// </summary>
        internal static readonly Dictionary<string, KeyValuePair<object, MethodInfo>> Methods = new Dictionary<string, KeyValuePair<object, MethodInfo>>();

        protected JsonRpcService()
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var method in GetType().GetMethods(flags))
            {
                var attribute = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                string name = string.IsNullOrEmpty(attribute.JsonMethodName) ? method.Name : attribute.JsonMethodName;
                lock (Methods)
                {
                    Methods[name] = new KeyValuePair<object, MethodInfo>(this, method);
                }
            }
        }
    }
}
