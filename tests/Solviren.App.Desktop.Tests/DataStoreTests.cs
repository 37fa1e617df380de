/*
 * Exercises the user repository and the encrypted database context against the test database named
 * in App.config. Each repository test gets a repository from a fresh scope of the shared test
 * provider, seeds users through AddUserAsync, and reads them back through the repository's own
 * queries to check lookups, failed-login counts, lock times, logout and removal. The last two
 * tests work on the database file itself. One checks that the file on disk is encrypted and that a
 * wrong password is refused. The other checks that an old file is taken over under a new name and
 * the current password.
 */
using System.Configuration;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Solviren.App.Desktop.Data;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;

namespace Solviren.App.Desktop.Tests;

public class DataStoreTests
{
    /// <summary>
    /// Read once from appSettings when the class is first used. The null-forgiving operator only
    /// quiets the compiler, so a missing key is not caught here.
    /// </summary>
    private static readonly string DBPassword = ConfigurationManager.AppSettings["DBPassword"]!;

    /// <summary>
    /// Each call opens a new scope from the shared provider, so each test works with its own
    /// repository instance and its scoped dependencies.
    /// </summary>
    private static IUserRepository Users() =>
        TestServices.Provider.CreateScope().ServiceProvider.GetRequiredService<IUserRepository>();

    private static async Task<UserEntity> AddUserAsync(IUserRepository users, string name, bool loggedIn = false)
    {
        var user = new UserEntity
        {
            UserName = name,
            Email = name + "@example.test",
            OrgName = "Org " + name,
            OrgCode = "ORG" + name,
            Password = "hash",
            KeyPair = "key",
            PublicKey = "pub",
            ZID = Guid.NewGuid(),
            SUID = Guid.NewGuid(),
            IsLoggedIn = loggedIn,
            IsHashed = true,
            CreatedOn = DateTime.Now,
            AuthType = "PinEntry"
        };
        await users.AddUser(user);
        return user;
    }

    [Fact]
    public async Task UserAddedIsFoundByNameEmailOrgAndZid()
    {
        var users = Users();
        var user = await AddUserAsync(users, "alice");

        Assert.Equal(user.Id, (await users.GetUserByUserNameAsync("alice")).Id);
        // The upper-case address expects the email lookup to ignore case.
        Assert.Equal(user.Id, (await users.GetUserByEmailAsync("ALICE@example.test")).Id);
        Assert.Equal(user.Id, (await users.GetUserByUserNameOrgNameAsync("alice", "Org alice")).Id);
        // Unlike the user-name query above, which takes the OrgName "Org alice", this query is
        // matched with the OrgCode "ORGalice".
        Assert.Equal(user.Id, (await users.GetUserByEmailOrgNameAsync("alice@example.test", "ORGalice"))!.Id);
        // The ZID is passed as a lower-case string, not as a Guid.
        Assert.Equal(user.Id, (await users.GetUserByZidAsync(user.ZID.ToString().ToLower())).Id);
        // A right user name with a wrong organisation must give null, not the user.
        Assert.Null(await users.GetUserByUserNameOrgNameAsync("alice", "Other org"));
    }

    [Fact]
    public async Task FailedLoginsCountUpAndReset()
    {
        var users = Users();
        var user = await AddUserAsync(users, "bob");

        // Each call adds one, so two calls give a count of 2.
        await users.UpdateUserFailedLoginFlagAsync(user.Id);
        await users.UpdateUserFailedLoginFlagAsync(user.Id);
        Assert.Equal(2, (await users.GetUserByIdAsync(user.Id)).FailedLogin);

        await users.UpdateUserFailedLoginResetFlagAsync(user.Id);
        Assert.Equal(0, (await users.GetUserByIdAsync(user.Id)).FailedLogin);
    }

    [Fact]
    public async Task LockOutTimeIsSetAndReset()
    {
        var users = Users();
        var user = await AddUserAsync(users, "carol");

        // Setting gives SoftLockTime a value, and resetting clears it back to null.
        await users.UpdateUserLockOutTimeFlagAsync(user.Id);
        Assert.NotNull((await users.GetUserByIdAsync(user.Id)).SoftLockTime);

        await users.UpdateUserLockOutTimeResetFlagAsync(user.Id);
        Assert.Null((await users.GetUserByIdAsync(user.Id)).SoftLockTime);
    }

    [Fact]
    public async Task LoginFlagIsSetAndEveryUserLogsOut()
    {
        var users = Users();
        var dave = await AddUserAsync(users, "dave");
        // A second user already logged in makes the logout cover more than the one user logged in
        // here.
        await AddUserAsync(users, "erin", loggedIn: true);

        await users.UpdateUserLoginFlagAsync(dave.Id);
        var stored = await users.GetUserByIdAsync(dave.Id);
        Assert.True(stored.IsLoggedIn);
        Assert.NotNull(stored.LastLoggedAt);

        // UpdateUsersLogoutFlagAsync is called through the concrete UserRepository type. It gets
        // every logged-in user, including any left by other tests, and the list must then be
        // empty.
        await ((UserRepository)users).UpdateUsersLogoutFlagAsync(await users.GetLoggedInUsersAsync());
        Assert.Empty(await users.GetLoggedInUsersAsync());
    }

    [Fact]
    public async Task UserAndInactiveUsersAreRemoved()
    {
        var users = Users();
        var frank = await AddUserAsync(users, "frank");
        // A separate context writes rows with only UserName set, going round the repository, so
        // the removal is tested on sparse rows.
        using (var earlierRun = new SolvirenDBContext(ConfigurationManager.AppSettings["Database"]!, DBPassword))
        {
            earlierRun.User.AddRange(new UserEntity { UserName = "grace" }, new UserEntity { UserName = "heidi" });
            earlierRun.SaveChanges();
        }

        // Removal is given the tracked instance of the row, fetched by GetUserByIdTrackingAsync.
        await users.RemoveUserAsync(await users.GetUserByIdTrackingAsync(frank.Id));
        Assert.Null(await users.GetUserByIdAsync(frank.Id));

        // Both rows are found by name and removed in one call.
        await users.RemoveInactiveUsersAsync(await users.GetUsersByUserNameAsync(new List<string> { "grace", "heidi" }));
        Assert.Empty(await users.GetUsersByUserNameAsync(new List<string> { "grace", "heidi" }));
    }

    [Fact]
    public void FileIsEncryptedAndRefusesAWrongPassword()
    {
        // The context is resolved first so the database file is in place before its bytes are
        // read.
        TestServices.Provider.GetRequiredService<SolvirenDBContext>();
        string file = DBHelper.GetDBPath(ConfigurationManager.AppSettings["Database"]!);

        // A plain SQLite file starts with the 15 ASCII bytes "SQLite format 3". Any other start
        // shows that the contents are encrypted.
        Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15));
        // The context constructor itself must throw on a wrong password, so the key is checked as
        // soon as the context is created.
        Assert.Throws<SqliteException>(() => new SolvirenDBContext(ConfigurationManager.AppSettings["Database"]!, "wrong password"));
    }

    [Fact]
    public void OldFileIsMovedAndRekeyed()
    {
        // The old file is written with the old password so there is a row to carry over.
        using (var old = new SolvirenDBContext(ConfigurationManager.AppSettings["OldDatabase"]!, ConfigurationManager.AppSettings["oldPassword"]!))
        {
            old.User.Add(new UserEntity { UserName = "legacy" });
            old.SaveChanges();
        }

        // Opening the new name with the current password is expected to take over the old file's
        // data.
        using var moved = new SolvirenDBContext("Rekeyed.db", DBPassword);

        // The old file must be gone, and its single row must now be read under the new name.
        Assert.False(File.Exists(DBHelper.GetDBPath(ConfigurationManager.AppSettings["OldDatabase"]!)));
        Assert.Equal("legacy", moved.User.Single().UserName);
    }
}
