using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Interface;
using System.Windows;
using System.Windows.Input;

namespace Solviren.App.Desktop.ViewModels;

/// <summary>
/// The main window's view model: it holds the shell state and turns the pages' PageReloadEvent and
/// UserLogoutEvent into CoreService calls, on the UI thread.
/// </summary>
public class MainViewModel : ViewModelBase
{
    private readonly ICoreService _coreService;
    private readonly IApplicationIdleService _applicationIdleService;
    private AppDto _app = new();
    private ICommand? _menuCommand;

    public MainViewModel(ICoreService coreService, IEventAggregator eventAggregator, IApplicationIdleService applicationIdleService)
    {
        _coreService = coreService;
        _applicationIdleService = applicationIdleService;
        eventAggregator.GetEvent<PageReloadEvent>().Subscribe(e => OnUiThread(() => _coreService.NavigatePage(App, e)));
        eventAggregator.GetEvent<UserLogoutEvent>().Subscribe(isLoggedIn => OnUiThread(() => OnUserLogout(isLoggedIn)));
    }

    public AppDto App { get => _app; private set => SetProperty(ref _app, value); }

    /// <summary>
    /// The CommandParameter is the page view model chosen in the menu.
    /// </summary>
    public ICommand MenuCommand => _menuCommand ??= new RelayCommand(page =>
    {
        if (page is ViewModelBase nextPage)
        {
            _coreService.ChangePage(App, nextPage);
        }
    });

    /// <summary>
    /// Loads the first page; the start awaits it before showing the main window.
    /// </summary>
    public async Task InitializeAsync()
    {
        App = await _coreService.InitializeAppAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// A new shell for the session state, still showing the current page until the publisher asks
    /// for the next one; a session that ends also stops its idle and max-session timers.
    /// </summary>
    private void OnUserLogout(bool isLoggedIn)
    {
        if (!isLoggedIn)
        {
            _applicationIdleService.LogoutIdleTimer();
            MaxSessionTimerStopEvent();
        }
        var app = _coreService.InitializeApp(isLoggedIn);
        app.CurrentPage = App.CurrentPage;
        App = app;
    }

    private static void OnUiThread(Action action)
    {
        Application.Current.Dispatcher.Invoke(action);
    }
}
