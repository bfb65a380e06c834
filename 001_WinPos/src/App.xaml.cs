using log4net;
using log4net.Config;
using Quartz;
using Quartz.Impl;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WinPos
{
    public partial class App : Application
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IScheduler Scheduler { get; private set; }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            Logger.Info("WinPos started");

            Scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            Scheduler.Start().Wait();

            MainWindow = new MainWindow();
            MainWindow.Show();
            Helpers.UpdaterHelper.GetInstance();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            Scheduler?.Shutdown().Wait();
            Logger.Info("WinPos stopped");
        }
    }
}
