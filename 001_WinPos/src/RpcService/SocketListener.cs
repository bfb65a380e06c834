/*
 * Runs a blocking TCP line server. Start binds the listener and serves one client at a time,
 * handing each received line and a writer on the same stream to the handler. Stop clears the flag
 * and closes the listener to end the loop.
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace WinPos.RpcService
{
    class SocketListener
    {
        static TcpListener server;
        static bool work = false;

        static ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Start(string ipAddress, int listenPort, Action<StreamWriter, string> handleRequest)
        {
            server = new TcpListener(IPAddress.Parse(ipAddress), listenPort);
            work = true;
            server.Start();
            while (work)
            {

                // Any failure in a connection is logged and the loop checks the flag again. This
                // includes the exception raised when Stop closes the listener during
                // AcceptTcpClient.
                try
                {
                    using (TcpClient client = server.AcceptTcpClient())
                    using (NetworkStream ns = client.GetStream())
                    {
                        var sr = new StreamReader(ns, Encoding.UTF8);
                        // UTF8Encoding(false) writes no byte-order mark, so replies begin with the
                        // JSON itself.
                        var sw = new StreamWriter(ns, new UTF8Encoding(false));
                        // Lines are read until the client closes its side; only then is the next
                        // client accepted.
                        while (!sr.EndOfStream)
                        {
                            string strToRead = sr.ReadLine();
                            Logger.Debug($"RPC input: {strToRead}");
                            handleRequest(sw, strToRead);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.Error($"RPC: {ex.Message}");
                }
            }

            if (server != null)
            {
                Stopinternal();
            }
        }

        public static void Stop()
        {
            work = false;
            Stopinternal();
        }

        private static void Stopinternal()
        {
            server.Server.Close();
            server.Stop();
            server = null;
        }
    }
}
