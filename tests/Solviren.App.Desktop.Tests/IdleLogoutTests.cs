/*
 * Checks the idle service's decision to log out. The idle limit is 300 seconds and one user is
 * seeded as logged in. Recorders are subscribed to the logout and page-reload events, and
 * CheckIdleAsync is then called with idle times above, below and equal to the limit. The finally
 * block puts back both global switches, drops the subscriptions and deletes the user, so later
 * tests on the shared provider start clean.
 */
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Solviren.App.Desktop.Core;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Tests;

public class IdleLogoutTests
{
    [Fact]
    public async Task IdleSessionLogsOutAndReturnsToLoginButNotDuringWindowsHello()
    {
        var scope = TestServices.Provider.CreateScope().ServiceProvider;
        var users = scope.GetRequiredService<IUserRepository>();
        var user = new UserEntity
        {
            UserName = "idle", Email = "idle@example.test", OrgName = "Org idle", OrgCode = "ORGidle",
            Password = "hash", KeyPair = "key", PublicKey = "pub", ZID = Guid.NewGuid(), SUID = Guid.NewGuid(),
            IsLoggedIn = true, IsHashed = true, CreatedOn = DateTime.Now, AuthType = "PinEntry"
        };
        await users.AddUser(user);
        // Limit of 300 seconds. The calls below pass 360, 240 and then exactly 300, which shows
        // the limit counts as reached when the idle time equals it.
        GlobalVariables.DesktopIdleSession = 300;

        var events = scope.GetRequiredService<IEventAggregator>();
        var sessions = new List<bool>();
        var pages = new List<PageReloadEventData>();
        // Keeping the delegates in locals gives Unsubscribe the same instances and keeps them
        // referenced for the whole test.
        Action<bool> onLogout = sessions.Add;
        Action<PageReloadEventData> onPage = pages.Add;
        events.GetEvent<UserLogoutEvent>().Subscribe(onLogout);
        events.GetEvent<PageReloadEvent>().Subscribe(onPage);
        var idle = (ApplicationIdleService)scope.GetRequiredService<IApplicationIdleService>();
        try
        {
            // 360 seconds is past the limit, but while Windows Hello is in progress no logout may
            // happen.
            WindowsHello.IsInProgress = true;
            await idle.CheckIdleAsync(TimeSpan.FromSeconds(360));
            WindowsHello.IsInProgress = false;
            // 240 seconds is below the limit, so again nothing must happen.
            await idle.CheckIdleAsync(TimeSpan.FromSeconds(240));
            Assert.Empty(sessions);
            Assert.True((await users.GetUserByIdAsync(user.Id)).IsLoggedIn);

            await idle.CheckIdleAsync(TimeSpan.FromSeconds(300));
            // Exactly one logout event, carrying false, and one page reload to the Login page, and
            // the user's flag is cleared in the database.
            Assert.Equal(new[] { false }, sessions);
            Assert.Equal(AppPage.Login, Assert.Single(pages).AppPage);
            Assert.False((await users.GetUserByIdAsync(user.Id)).IsLoggedIn);
        }
        finally
        {
            WindowsHello.IsInProgress = false;
            GlobalVariables.DesktopIdleSession = 0;
            events.GetEvent<UserLogoutEvent>().Unsubscribe(onLogout);
            events.GetEvent<PageReloadEvent>().Unsubscribe(onPage);
            await users.RemoveUserAsync(await users.GetUserByIdTrackingAsync(user.Id));
        }
    }
}
