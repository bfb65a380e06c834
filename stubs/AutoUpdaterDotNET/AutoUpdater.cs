// Small replacement of the AutoUpdater.NET library (not served here): the update check and the
// installer download that UpdaterHelper calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;

namespace AutoUpdaterDotNET
{
    public delegate void ApplicationExitEventHandler();

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        /// <summary>
        /// Raised after the installer is started, in place of closing the program here.
        /// </summary>
        public static event ApplicationExitEventHandler ApplicationExitEvent;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static event ParseUpdateInfoHandler ParseUpdateInfoEvent;

        /// <summary>
        /// Downloads the feed without blocking the caller, has ParseUpdateInfoEvent's handler read
        /// it, then raises CheckForUpdateEvent on the caller's context (the UI thread when called
        /// from it). A failed download or a bad version comes as Error.
        /// </summary>
        public static async void Start(string appCast)
        {
            UpdateInfoEventArgs info;
            try
            {
                string remoteData;
                using (var client = new WebClient())
                {
                    remoteData = await client.DownloadStringTaskAsync(appCast);
                }

                var parseArgs = new ParseUpdateInfoEventArgs(remoteData);
                ParseUpdateInfoEvent?.Invoke(parseArgs);
                info = parseArgs.UpdateInfo;
                if (info != null && info.Error == null)
                {
                    var installed = Assembly.GetEntryAssembly().GetName().Version;
                    info.IsUpdateAvailable = new Version(info.CurrentVersion) > installed;
                }
            }
            catch (Exception error)
            {
                info = new UpdateInfoEventArgs { Error = error };
            }

            CheckForUpdateEvent?.Invoke(info);
        }

        /// <summary>
        /// Downloads the installer into the temporary folder and starts it. True means the
        /// installer runs and the program should exit.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var uri = new Uri(args.DownloadURL);
            var fileName = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "update.exe";
            }

            var installer = Path.Combine(Path.GetTempPath(), fileName);
            using (var client = new WebClient())
            {
                client.DownloadFile(uri, installer);
            }

            Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            ApplicationExitEvent?.Invoke();
            return true;
        }
    }
}
