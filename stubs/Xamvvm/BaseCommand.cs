// Stands in for Xamvvm's BaseCommand: an ICommand over a sync or async delegate.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamvvm
{
    public class BaseCommand : ICommand
    {
        readonly Func<object, Task> execute;

        public BaseCommand(Action<object> execute)
        {
            this.execute = p => { execute(p); return Task.CompletedTask; };
        }

        public BaseCommand(Func<object, Task> execute)
        {
            this.execute = execute;
        }

        // Always executable, so it never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await execute(parameter);
    }
}
