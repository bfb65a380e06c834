/*
 * Three ICommand classes for a window's close, maximize/restore and minimize actions. Each expects
 * the target Window as the command parameter, does nothing when the parameter is not a Window, and
 * can always execute.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WinPos.StyleableWindow
{
    public class WindowCloseCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// CanExecute never changes its answer, so this event is never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var window = parameter as Window;
            window?.Close();
        }
    }

    public class WindowMaximizeCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var window = parameter as Window;
            if (window != null)
            {
                // Maximize works as a toggle: a maximized window returns to Normal, and any other
                // state, minimized included, becomes Maximized.
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }
    }

    public class WindowMinimizeCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var window = parameter as Window;
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
