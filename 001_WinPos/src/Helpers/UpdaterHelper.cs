/*
 * Runs periodic update checks on top of AutoUpdater.NET. The singleton's constructor hooks the
 * library's parse, check and exit events, starts a first check and arms a 30-minute
 * DispatcherTimer. OnParseUpdateInfoEvent turns the response JSON into update info.
 * OnCheckForUpdateEvent then either re-arms the timer or opens UpdateInfoWindow, and
 * OnViewClosing, driven by the view model's CloseWindow result, either re-arms the timer or
 * downloads the update.
 */
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WinPos.Views;
using WinPos.ViewModels;

namespace WinPos.Helpers
{
    public class UpdaterHelper
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UpdateURL = "https://updates.example/products/PosWindowsUpdates/latest.json";
        /// <summary>
        /// Delay between a finished check and the next one; e.g. a startup check that finds nothing
        /// is followed by another 30 minutes later.
        /// </summary>
        private const int CkeckTimeDelay = 30; // minutes
        private static UpdaterHelper instance;
        private static DispatcherTimer timer;
        private UpdateInfoWindow window;

        public static UpdaterHelper GetInstance()
        {
            // The first call builds the object, which starts checking at once; later calls reuse
            // it.
            if (instance == null) { instance = new UpdaterHelper(); };

            return instance;
        }

        private UpdaterHelper()
        {
            // Register event
            AutoUpdater.ApplicationExitEvent += OnApplicationExitEvent;
            AutoUpdater.CheckForUpdateEvent += OnCheckForUpdateEvent;
            AutoUpdater.ParseUpdateInfoEvent += OnParseUpdateInfoEvent;

            // Started only after the handlers are attached, so the first response goes through
            // them.
            AutoUpdater.Start(UpdateURL);

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMinutes(CkeckTimeDelay);

            timer.Tick += (sender, e) =>
            {
                // Each tick stops the timer, so checks do not repeat until OnCheckForUpdateEvent
                // or OnViewClosing restarts it.
                timer.Stop();
                AutoUpdater.Start(UpdateURL);
            };

            timer.Start();
        }

        ~UpdaterHelper()
        {
            timer.Stop();
        }

        /// <summary>
        /// Обработка информации о доступном обновлении
        /// </summary>
        /// <param name="args"></param>
        private void OnParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
        {
            dynamic json = null;

            try
            {
                // Malformed JSON throws here, which sends the response to the catch branch.
                JToken.Parse(args.RemoteData);
                json = JsonConvert.DeserializeObject(args.RemoteData);
            }
            catch (Exception error)
            {
                // The exception travels in Error, which OnCheckForUpdateEvent logs before
                // returning.
                args.UpdateInfo = new UpdateInfoEventArgs
                {
                    Error = error,
                    CurrentVersion = "0.0.0.0",
                    DownloadURL = "_"
                };

                return;
            }

            // Reads the version, changes and url properties of the JSON dynamically and flags the
            // update as mandatory.
            args.UpdateInfo = new UpdateInfoEventArgs
            {
                CurrentVersion = json.version,
                ChangelogURL = json.changes,
                Mandatory = new Mandatory
                {
                    Value = true,
                    UpdateMode = Mode.Normal
                },
                DownloadURL = json.url,
            };
        }
        
        /// <summary>
        /// Событие завершения просмотра информации об обновлении
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="result"></param>
        private void OnViewClosing(object sender, Tuple<bool, UpdateInfoEventArgs> result)
        {
            
            if (!result.Item1)
            {
                // Declining closes the window and re-arms the timer, so the offer comes back on a
                // later check.
                window.Close();
                timer.Start();
            }
            else
            {
                try
                {
                    // Only a true result ends the process; on false the window stays open and the
                    // timer stays stopped.
                    if (AutoUpdater.DownloadUpdate(result.Item2))
                    {
                        // Закрываем приложение
                        // т.к. то что оно не закроется, говорит о том,
                        // что обновление прошло не успешно
                        System.Environment.Exit(0);
                    }

                }
                catch (Exception exception)
                {
                    // Download errors are shown in a message box; the window stays open and the
                    // timer is not restarted.
                    MessageBox.Show(exception.Message, exception.GetType().ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        
        /// <summary>
        /// Обработчик события CheckForUpdateEvent
        /// </summary>
        /// <param name="args"></param>
        private void OnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // The next check waits only while the update window is open ("Позже" starts it).
            if (args == null || !args.IsUpdateAvailable)
            {
                timer.Start();
            }

            if (args == null)
            {
                return;
            }
            else if (args.Error != null)
            {
                Logger.Error("Ошибка при попытке обновления", args.Error);
                return;
            }
            else if (args.IsUpdateAvailable)
            {
                // Kept in a field so OnViewClosing can close it later.
                window = new UpdateInfoWindow();
                UpdateInfoViewModel vm = new UpdateInfoViewModel(args);

                vm.CloseWindow += OnViewClosing;

                window.DataContext = vm;
                window.Show();
            }
        }

        /// <summary>
        /// Handle for ApplicationExit
        /// </summary>
        private void OnApplicationExitEvent()
        {
            // The process ends after a two-second pause.
            Thread.Sleep(2000);
            System.Environment.Exit(0);
        }
    }
}
