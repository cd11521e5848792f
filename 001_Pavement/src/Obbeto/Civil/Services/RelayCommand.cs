/*
 * Wraps delegates as a WPF ICommand. Execute passes the command parameter to the action.
 * CanExecute ignores the parameter and asks the optional predicate, and CommandManager, not the
 * command itself, decides when bindings re-ask.
 */
using System;
using System.Windows.Input;

namespace Obbeto.Civil.Services
{
    /// <summary>Command of a view model; CanExecute is requeried through CommandManager.</summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null) : this(_ => execute(), canExecute) { }

        public RelayCommand(Action<object?> execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// With no predicate, the command is always executable.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object? parameter) => _execute(parameter);
    }
}
