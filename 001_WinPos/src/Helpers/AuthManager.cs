using System;
using System.Security.Cryptography;
using System.Text;

namespace WinPos.Helpers
{
    /// <summary>
    /// Подпись запросов к серверу (заголовок X-HMAC-Signature).
    /// The server's exact string-to-sign is not known here: the signature is HMAC-SHA256, keyed
    /// by the secret, over the method, the URL and the body joined by line feeds, as lowercase hex.
    /// </summary>
    public static class AuthManager
    {
        public static string Sign(string method, string url, string body, string secret)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret ?? string.Empty)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + url + "\n" + (body ?? string.Empty)));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
