// Small replacement of the AutoUpdater.NET library (not served here): the update information
// and the types UpdaterHelper fills in.
using System;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// What the feed says about the latest version. Error is set when the feed could not be
    /// read; IsUpdateAvailable is set by AutoUpdater.Start after comparing the versions.
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public string CurrentVersion { get; set; }

        public string DownloadURL { get; set; }

        public string ChangelogURL { get; set; }

        public Mandatory Mandatory { get; set; }

        public Exception Error { get; set; }

        public bool IsUpdateAvailable { get; internal set; }
    }

    /// <summary>
    /// The feed's text; the handler sets UpdateInfo from it.
    /// </summary>
    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public ParseUpdateInfoEventArgs(string remoteData)
        {
            RemoteData = remoteData;
        }

        public string RemoteData { get; }

        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    /// <summary>
    /// Whether the update must be installed, and how.
    /// </summary>
    public class Mandatory
    {
        public bool Value { get; set; }

        public Mode UpdateMode { get; set; }
    }

    public enum Mode
    {
        Normal
    }
}
