// Stand-in for MvvmCross (MvvmCross.Commands): commands running a Func<Task>. ExecuteAsync returns the task (awaitable
// by tests); Execute starts it without waiting. As in MvvmCross, unless concurrent executions are allowed, a command
// that is running cannot execute (CanExecute is false) and a second Execute is ignored.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    /// <summary>
    /// These commands have no Cancel and no constructor taking a Func with a CancellationToken, so
    /// a running task cannot be cancelled through the command, unlike MvvmCross's MvxAsyncCommand.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected bool CanStart => _allowConcurrentExecutions || _running == 0;

        protected async Task Run(Func<Task> execute)
        {
            if (!_allowConcurrentExecutions && Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return;
            }
            if (_allowConcurrentExecutions)
            {
                Interlocked.Increment(ref _running);
            }
            else
            {
                RaiseCanExecuteChanged();
            }
            try
            {
                await (execute() ?? Task.CompletedTask).ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                if (!_allowConcurrentExecutions)
                {
                    RaiseCanExecuteChanged();
                }
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanStart && (_canExecute == null || _canExecute());

        public bool CanExecute() => CanExecute(null);

        public Task ExecuteAsync(object parameter = null)
            => CanExecute(parameter) ? Run(_execute) : Task.CompletedTask;

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);

        public void Execute() => Execute(null);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanStart && (_canExecute == null || _canExecute(parameter));

        public bool CanExecute(object parameter) => CanExecute(ToParameter<T>(parameter));

        public bool CanExecute() => CanExecute(default(T));

        public Task ExecuteAsync(T parameter)
            => CanExecute(parameter) ? Run(() => _execute(parameter)) : Task.CompletedTask;

        public void Execute(T parameter) => _ = ExecuteAsync(parameter);

        public void Execute(object parameter) => Execute(ToParameter<T>(parameter));

        public void Execute() => Execute(default(T));
    }
}
