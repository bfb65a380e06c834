using System.ComponentModel;

namespace WinPos.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property name it is given.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
