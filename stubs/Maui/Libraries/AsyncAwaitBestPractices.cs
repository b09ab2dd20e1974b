// Stand-in for AsyncAwaitBestPractices(.MVVM) (not served for plain net10.0): a command that really runs its task
// when executed, on the caller's (UI) thread; an exception is handed to onException, or else written to the error log.
using System.Windows.Input;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null)
        {
            try { await task; }
            catch (Exception e)
            {
                if (onException != null) onException(e);
                else Console.Error.WriteLine(e);
            }
        }
    }
}

namespace AsyncAwaitBestPractices.MVVM
{
    public class AsyncCommand : ICommand
    {
        readonly Func<Task> execute;
        readonly Func<object, bool> canExecute;
        readonly Action<Exception> onException;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            this.execute = execute; this.canExecute = canExecute; this.onException = onException;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => execute().SafeFireAndForget(onException);
    }
}
