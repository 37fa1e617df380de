/*
 * Contract for building the app's AppDto state, either asynchronously or from a known login flag,
 * and for moving that state to another page.
 */
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.ViewModels;
using System.Threading.Tasks;
namespace Solviren.App.Desktop.Services;

public interface ICoreService
{
    Task<AppDto> InitializeAppAsync();
    AppDto InitializeApp(bool isLoggedIn);

    void NavigatePage(AppDto app, PageReloadEventData e);
    void ChangePage(AppDto app, ViewModelBase nextPage, PageReloadEventData pageReloadEvent = null);

}
