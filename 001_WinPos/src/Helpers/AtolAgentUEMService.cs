/*
 * Makes sure the Windows service named by the constant is running and records the result in a
 * static flag. CheckStatusAgentUEMService reads the status through ServiceController. If the
 * service is already running it returns at once; if it is starting it waits up to 60 seconds;
 * otherwise it starts it through an elevated sc.exe and then waits. Failures are logged, clear the
 * flag and are rethrown as DriverException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

using log4net;
using System.ServiceProcess;
using Atol.Drivers10.Fptr;
using System.Diagnostics;

namespace WinPos.Helpers
{
    public static class AtolAgentUEMService
    {
        private const string DriverAgentUEMServeceName = "uem-agent";

        public static bool ServiceStatusIsRunning { get; set; }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void CheckStatusAgentUEMService()
        {
            Logger.Info($"Проверка состояния службы АТОЛ UEM: Агент");
            using ServiceController driverService = new ServiceController(DriverAgentUEMServeceName);
            // The flag is cleared first, so a true value from an earlier call can't survive any
            // failure path.
            ServiceStatusIsRunning = false;
            // This first Status read sits outside the try, so an exception here, such as
            // InvalidOperationException for an unknown service name, propagates unchanged.
            if (driverService.Status == ServiceControllerStatus.Running)
            {
                Logger.Info($"\tСлужба АТОЛ UEM: Агент уже запущена.");
                ServiceStatusIsRunning = true;
                return;
            }
            try
            {
                if (driverService.Status == ServiceControllerStatus.StartPending)
                {
                    Logger.Info("\tСлужба АТОЛ UEM: Агент находится в состоянии запуска. Ожидание завершения...");
                    // On timeout this throws System.ServiceProcess.TimeoutException, which the
                    // catch maps to the timeout message.
                    driverService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    Logger.Info("\tСлужба АТОЛ UEM: Агент запущена.");
                    ServiceStatusIsRunning = true;
                }
                else if (driverService.Status != ServiceControllerStatus.Running)
                {
                    Logger.Info("\tСлужба АТОЛ UEM: Агент не запущена. Попытка запустить...");
                    StartServeceWithAdmin(DriverAgentUEMServeceName);
                    // Drops the status cached before sc.exe ran.
                    driverService.Refresh();
                    driverService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    Logger.Info("\tСлужба АТОЛ UEM: Агент успешно запущена.");
                    ServiceStatusIsRunning = true;
                }
            }
            catch (Exception ex)
            {
                string uiMessage = "Ошибка работы службы АТОЛ UEM: Агент: " + ex.Message;
                string logMessage = ex.Message;
                var exceptionMessages = new Dictionary<Type, (string uiMessage, string logMessage)>
                {
                    { typeof(InvalidOperationException), ("Ошибка при управлении службой АТОЛ UEM: Агент: " + ex.Message, ex.Message) },
                    { typeof(System.ComponentModel.Win32Exception), ("Ошибка при запуске службы АТОЛ UEM: Агент: " + ex.Message, ex.Message) },
                    { typeof(System.ServiceProcess.TimeoutException), ("Превышено время ожидания запуска службы АТОЛ UEM: Агент", "Превышено время ожидания запуска службы АТОЛ UEM: Агент") }
                };

                // The lookup matches the exact runtime type, so derived types such as
                // ObjectDisposedException keep the default messages.
                if (exceptionMessages.TryGetValue(ex.GetType(), out var messages))
                {
                    (uiMessage, logMessage) = messages;
                }
                Logger.Error(uiMessage);

                ServiceStatusIsRunning = false;
                // Only the log text travels in the exception; the UI text is written to the log.
                throw new DriverException(logMessage);
            }
        }

        static void StartServeceWithAdmin(string serviceName)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "sc.exe";
                process.StartInfo.Arguments = $"start \"{serviceName}\"";
                process.StartInfo.Verb = "runas"; 
                // The runas verb is honoured only through the shell, which shows the elevation
                // prompt; declining it throws Win32Exception.
                process.StartInfo.UseShellExecute = true;
                process.Start();
                // The exit code of sc.exe is not read; success is judged by the caller's later
                // wait.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка при попытке запустить службу UEM: Агент с правами администратора: {ex.Message}");
                ServiceStatusIsRunning = false;
                // The caller's catch receives this DriverException, finds no entry for its type,
                // and wraps its message again with the default prefix.
                throw new DriverException(ex.Message);
            }
        }
    }
}
