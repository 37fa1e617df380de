using System.Windows.Input;

namespace Solviren.App.Desktop.Helpers;

/// <summary>
/// Command that runs an asynchronous action; Execute returns at the first await. It can always
/// execute.
/// </summary>
public class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;

    public AsyncRelayCommand(Func<Task> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public async void Execute(object? parameter) => await _execute().ConfigureAwait(true);
}

/// <summary>
/// Asynchronous command that hands the CommandParameter, cast to T, to its action.
/// </summary>
public class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T, Task> _execute;

    public AsyncRelayCommand(Func<T, Task> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public async void Execute(object? parameter) => await _execute((T)parameter!).ConfigureAwait(true);
}
