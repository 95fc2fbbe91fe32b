namespace Quadalin.Common
{
    using System;
    using System.Windows.Input;
    using Quadalin.Attributes;

    /// <summary>
    /// ICommand that hands its parameter, cast to T, to the view model's methods.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute", "execute is null");
            }

            this._execute = execute;
            this._canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            this._execute(Cast(parameter));
        }

        /// <summary>
        /// A null parameter gives default(T), so a value type command runs without one.
        /// </summary>
        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }
}
