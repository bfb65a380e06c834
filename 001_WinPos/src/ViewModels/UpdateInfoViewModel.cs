using AutoUpdaterDotNET;
using System;
using WinPos.Helpers;

namespace WinPos.ViewModels
{
    /// <summary>
    /// Offers an available update. CloseWindow carries true when the user accepts it, false when
    /// the user declines, together with the update to download.
    /// </summary>
    public class UpdateInfoViewModel : ViewModelBase
    {
        public event EventHandler<Tuple<bool, UpdateInfoEventArgs>> CloseWindow;

        private readonly UpdateInfoEventArgs updateInfo;

        /// <summary>
        /// The feed's "changes" text, which UpdaterHelper keeps in ChangelogURL.
        /// </summary>
        public string Markdown => updateInfo.ChangelogURL;

        public string Version => updateInfo.CurrentVersion;

        public RelayCommand AcceptCommand { get; set; }
        public RelayCommand DeclineCommand { get; set; }

        public UpdateInfoViewModel(UpdateInfoEventArgs updateInfo)
        {
            this.updateInfo = updateInfo;
            AcceptCommand = new RelayCommand(obj => CloseWindow?.Invoke(this, Tuple.Create(true, updateInfo)));
            DeclineCommand = new RelayCommand(obj => CloseWindow?.Invoke(this, Tuple.Create(false, updateInfo)));
        }
    }
}
