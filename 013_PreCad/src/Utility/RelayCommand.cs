using System;
using System.Windows.Input;

namespace PreCad.Utility
{
    /// <summary>
    /// ICommand that forwards to delegates. Without a canExecute delegate the command is always
    /// executable; WPF asks again whenever CommandManager suggests a requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> mExecute;
        private readonly Predicate<object?>? mCanExecute;

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
        {
            mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
            mCanExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter)
        {
            return mCanExecute == null || mCanExecute(parameter);
        }

        public void Execute(object? parameter)
        {
            mExecute(parameter);
        }
    }
}
