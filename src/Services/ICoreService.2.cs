using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Core.Mediator;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.ViewModels;

namespace Solviren.App.Desktop.Services {
    /// <summary>
    /// Contract for app start-up and page changes. Start-up comes in two forms: an async one with
    /// no inputs and a sync one driven only by the login flag.
    /// </summary>
    public interface ICoreService {
        /// <summary>
        /// Initializes the application by setting up necessary components and configurations.
        /// </summary>
        Task<AppDto> InitializeAppAsync();
        /// <summary>
        /// Navigation is driven by a reload event, while ChangePage below takes the target view
        /// model directly.
        /// </summary>
        void NavigatePage(AppDto app, PageReloadEventData e);
        /// <summary>
        /// The reload event is optional and defaults to null, so callers may switch pages without
        /// one.
        /// </summary>
        void ChangePage(AppDto app, ViewModelBase nextPage, PageReloadEventData pageReloadEvent = null);
        /// <summary>
        /// Initializes the application state.
        /// </summary>
        /// <param name="isLoggedIn">A value indicating whether the user is logged in or not.</param>
        /// <returns>An instance of the AppDto class representing the initialized application state.</returns>
        AppDto InitializeApp(bool isLoggedIn);
    }
}
