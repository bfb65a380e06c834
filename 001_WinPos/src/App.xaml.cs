using log4net;
using log4net.Config;
using Quartz;
using Quartz.Impl;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using WinPos.Model;
using WinPos.RpcService;

namespace WinPos
{
    public partial class App : Application
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IScheduler Scheduler { get; private set; }

        /// <summary>
        /// Created once: each JsonRpcService registers its methods for the whole program.
        /// </summary>
        public static JsonRpc1CService RpcServer { get; private set; }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            Logger.Info("WinPos started");

            Scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            Scheduler.Start().Wait();

            RpcServer = new JsonRpc1CService();
            RpcServer.RpcThreadException += OnRpcThreadException;

            MainWindow = new MainWindow();
            MainWindow.Show();
            Helpers.UpdaterHelper.GetInstance();
        }

        /// <summary>
        /// Starts the JSON-RPC server for 1C with the useRpcServer, rpcIpAddress and rpcPort settings.
        /// </summary>
        public static void StartRpcServer(bool useRpcServer, string ip, int port)
        {
            if (!useRpcServer) return;
            RpcServer.IpAdress = ip;
            RpcServer.Port = port;
            RpcServer.Start();
        }

        private void OnRpcThreadException(object sender, ErrorArgs e)
        {
            Logger.Error("Ошибка RPC сервера: " + e.Description);
            Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(e.Description, "Ошибка RPC сервера", MessageBoxButton.OK, MessageBoxImage.Error)));
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            RpcServer?.Stop();
            Scheduler?.Shutdown().Wait();
            Logger.Info("WinPos stopped");
        }
    }
}
