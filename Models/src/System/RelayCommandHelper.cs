using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Models
{
    /// <summary>
    /// Runs a command's work off the UI thread once at a time: while it runs, the busy key that getCommand
    /// returns cannot execute (GetCanExecuteBool is false) and `command` is told to re-ask; the key is released
    /// when the work ends or the time-out passes.
    /// </summary>
    public static class RelayCommandHelper
    {
        private static readonly HashSet<object> Running = new HashSet<object>();

        public static bool GetCanExecuteBool(Func<object> getCommand)
        {
            object command = getCommand();
            lock (Running) return command == null || !Running.Contains(command);
        }

        public static Task RunMethodAsync<TCommand>(Func<TCommand> getCommand, object command, Action method, int timeoutSeconds = 0)
        {
            return Run(getCommand(), command, method, timeoutSeconds);
        }

        public static Task RunMethodAsync<TParameter, TCommand>(Func<TCommand> getCommand, object command, Action method, int timeoutSeconds = 0)
        {
            return Run(getCommand(), command, method, timeoutSeconds);
        }

        private static async Task Run(object key, object command, Action method, int timeoutSeconds)
        {
            lock (Running)
            {
                if (key != null && !Running.Add(key)) return;
            }
            RaiseCanExecuteChanged(command);
            try
            {
                Task work = Task.Run(method);
                if (timeoutSeconds > 0) await Task.WhenAny(work, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds)));
                else await work;
            }
            finally
            {
                lock (Running) Running.Remove(key);
                RaiseCanExecuteChanged(command);
            }
        }

        // RelayCommand (MvvmLight CommandWpf) asks WPF's CommandManager, which is missing where WPF does not run.
        private static void RaiseCanExecuteChanged(object command)
        {
            try { command?.GetType().GetMethod("RaiseCanExecuteChanged", Type.EmptyTypes)?.Invoke(command, null); }
            catch (Exception) { }
        }
    }
}
