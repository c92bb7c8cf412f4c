using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ralnelia.ViewModels.Base
{
    /// <summary>
    /// A command that runs an asynchronous method; it can always execute.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<object, Task> _execute;

        public AsyncCommand(Func<Task> execute)
            : this(_ => execute())
        {
        }

        public AsyncCommand(Func<object, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            await _execute(parameter);
        }
    }

    /// <summary>
    /// An AsyncCommand whose parameter has the type T.
    /// </summary>
    public class AsyncCommand<T> : AsyncCommand
    {
        public AsyncCommand(Func<T, Task> execute)
            : base(parameter => execute((T)parameter))
        {
        }
    }
}
