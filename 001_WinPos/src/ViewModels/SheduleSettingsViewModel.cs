using System;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Enum;

namespace WinPos.ViewModels
{
    /// <summary>
    /// Daily shift close schedule of one register. The owner applies the schedule on
    /// ApplySheduleCommandEvent, closes the shift on CloseSessionCommandEvent and reports back
    /// through OnSettingsAppliedEvent and OnSessionStateChanged.
    /// </summary>
    public class SheduleSettingsViewModel : ViewModelBase
    {
        public event EventHandler<SheduleSettingsEventArgs> ApplySheduleCommandEvent;
        public event EventHandler CloseSessionCommandEvent;

        private bool useShedule;
        public bool UseShedule
        {
            get { return useShedule; }
            set
            {
                useShedule = value;
                RaisePropertyChanged("UseShedule");
            }
        }

        private DateTime? closeTime;
        public DateTime? CloseTime
        {
            get { return closeTime; }
            set
            {
                closeTime = value;
                RaisePropertyChanged("CloseTime");
            }
        }

        private KkmSessionStatus sessionStatus;
        /// <summary>
        /// Set by the owner and, through OnSessionStateChanged, from the printer's thread.
        /// </summary>
        public KkmSessionStatus SessionStatus
        {
            get { return sessionStatus; }
            set
            {
                sessionStatus = value;
                RaisePropertyChanged("SessionStatus");
                RaisePropertyChanged("SessionStatusDescription");
            }
        }

        public string SessionStatusDescription => "Смена: " + SessionStatus.ToDescription();

        private string appliedResult;
        /// <summary>
        /// Whether the owner applied the last schedule; empty until it answers.
        /// </summary>
        public string AppliedResult
        {
            get { return appliedResult; }
            set
            {
                appliedResult = value;
                RaisePropertyChanged("AppliedResult");
            }
        }

        public RelayCommand ApplySheduleCommand { get; set; }
        public RelayCommand CloseSessionCommand { get; set; }

        public SheduleSettingsViewModel(bool useShedule, DateTime? closeTime)
        {
            UseShedule = useShedule;
            CloseTime = closeTime;
            // A schedule switched on needs a close time; a closed shift cannot be closed again.
            ApplySheduleCommand = new RelayCommand(OnApplySheduleCommand, obj => !UseShedule || CloseTime.HasValue);
            CloseSessionCommand = new RelayCommand(OnCloseSessionCommand, obj => SessionStatus != KkmSessionStatus.Closed);
        }

        /// <summary>
        /// A schedule switched off is sent without a time, as the owner keeps none for it.
        /// </summary>
        private void OnApplySheduleCommand(object obj)
        {
            AppliedResult = null;
            ApplySheduleCommandEvent?.Invoke(this, new SheduleSettingsEventArgs
            {
                UseShedule = UseShedule,
                CloseTime = UseShedule ? CloseTime : null
            });
        }

        private void OnCloseSessionCommand(object obj)
        {
            CloseSessionCommandEvent?.Invoke(this, new EventArgs());
        }

        public void OnSettingsAppliedEvent(object sender, SettingsAppliedArgs args)
        {
            AppliedResult = args.Success ? "Настройки применены" : "Не удалось применить настройки";
        }

        public void OnSessionStateChanged(object sender, SessionStatusEventArgs args)
        {
            SessionStatus = args.Status;
        }
    }
}
