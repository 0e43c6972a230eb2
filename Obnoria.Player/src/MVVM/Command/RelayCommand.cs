/*
 * Adapts parameterless delegates to ICommand for binding. Execute runs the stored action, and
 * CanExecute asks the optional predicate. CanExecuteChanged is raised only when
 * RaiseCanExecuteChanged is called, so callers must call it after the predicate's inputs change.
 */
using System;
using System.Windows.Input;

namespace MVVM.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;


        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A missing action is rejected here, so Execute never has to check for null; the
            // predicate may be null.
            if (execute == null) throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }


        public bool CanExecute(Object parameter)
        {
            // With no predicate the command is always enabled. The parameter is ignored here and
            // in Execute.
            return _canExecute == null || _canExecute();
        }

        public void Execute(Object parameter)
        {
            _execute();
        }
    }

}
