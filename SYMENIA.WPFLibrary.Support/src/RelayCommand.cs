using System;
using System.Windows.Input;
using Microsoft.Extensions.Logging;

namespace SYMENIA.WPFLibrary.Support
{
    /// <summary>
    /// Process-wide logger; while it is null, command failures are rethrown instead of logged.
    /// </summary>
    public static class RelayCommandLoggerSite
    {
        public static ILogger Logger { get; set; }
    }

    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly Action<object> _executeParameter;
        private readonly Func<object, bool> _canExecuteParameter;
        /// <summary>
        /// Commands built with the RelayCommand(RelayCommand) constructor set this and an
        /// execute delegate that forwards to it.
        /// </summary>
        private RelayCommand doAccept;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // Exactly one of the two delegate pairs is set per instance; the parameterless pair is
            // used when no object-taking delegate was given.
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _executeParameter = execute ?? throw new ArgumentNullException("execute");
            _canExecuteParameter = canExecute;
        }

        public RelayCommand(RelayCommand doAccept)
        {
            this.doAccept = doAccept;
            _executeParameter = parameter => doAccept.Execute(parameter);
        }

        #endregion // Constructors

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            try
            {
                // A parameter-aware predicate wins; with no predicate at all the command is always
                // enabled.
                if (_canExecuteParameter != null)
                    return _canExecuteParameter(parameter);
                return _canExecute == null ? true : _canExecute();
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace when no logger is configured.
                if (RelayCommandLoggerSite.Logger == null)
                    throw;

                RelayCommandLoggerSite.Logger.LogError(e, "CanExecute command failed");
                // A failing predicate disables the command instead of crashing the binding that
                // queried it.
                return false;
            }
        }

        public event EventHandler CanExecuteChanged
        {
            // Re-evaluation is driven by WPF's CommandManager, which only holds weak references to
            // handlers, so subscribers must stay referenced elsewhere.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            try
            {
                // With neither delegate set, this call throws a NullReferenceException, which is
                // then logged or rethrown like any other failure.
                if (_executeParameter != null)
                    _executeParameter(parameter);
                else
                    _execute();
            }
            catch (Exception e)
            {
                // Without a logger the exception reaches the caller; with one it is logged and
                // swallowed, so the caller cannot tell the command failed.
                if (RelayCommandLoggerSite.Logger == null)
                    throw;

                RelayCommandLoggerSite.Logger.LogError(e, "CanExecute command failed");
            }
        }

        #endregion // ICommand Members
    }
}
