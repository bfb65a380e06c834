/*
 * Holds a department number and a flag for whether departments are used. Apply only raises
 * DepartmentViewClosingEvent, and the listener reads both values from the view model.
 */
using System;
using WinPos.Helpers;

namespace WinPos.ViewModels
{
    public class DepartmentViewModel : ViewModelBase
    {
        public event EventHandler DepartmentViewClosingEvent;

        private int? department;
        public int? Department
        {
            // An unset department reads as 0, so the binding and the listener never get null,
            // although the setter still accepts null.
            get { return (!department.HasValue ? 0 : department.Value);  }
            set
            {
                department = value;
                RaisePropertyChanged("Department");
            }
        }

        private bool useDepartments;
        public bool UseDepartments
        {
            get { return useDepartments; }
            set
            {
                useDepartments = value;
                RaisePropertyChanged("UseDepartments");
            }
        }


        public RelayCommand ApplyCommand { get; set; }

        public DepartmentViewModel()
        {
            ApplyCommand = new RelayCommand(OnApplyCommand);
        }

        /// <summary>
        /// Nothing is validated; the listener decides what the department value means.
        /// </summary>
        private void OnApplyCommand(object obj)
        {
            DepartmentViewClosingEvent?.Invoke(this, new EventArgs());
        }
    }
}
