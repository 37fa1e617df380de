/*
 * Drives PIN login through the user service against users seeded in the local database. Each user
 * gets a real RSA key pair whose private half is encrypted under the name and the PIN hash. The
 * constructor sets the global lockout settings the service reads, and the tests check the message
 * given at each wrong PIN, the soft lock, the tries allowed once a lock ends and the final removal
 * of the user. Each test uses a random name prefix so rows from other tests on the shared database
 * don't interfere. One test also reads the audit log to find the logout entry written for the user
 * logged out by another login.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Helper;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Tests;

public class PinLoginTests
{
    /// <summary>
    /// The plain PIN. The service is always given its SHA-256 hash, and that hash is what is stored
    /// as the Password.
    /// </summary>
    private const string Pin = "246810";
    private readonly IServiceProvider _scope = TestServices.Provider.CreateScope().ServiceProvider;
    private readonly IUserService _userService;
    private readonly IUserRepository _users;

    public PinLoginTests()
    {
        // As the start sets them from the server's desktop config.
        GlobalVariables.UserLoginFailed = 3;
        GlobalVariables.UserLockoutMinutes = 5;
        // Three wrong PINs give a soft lock of five minutes. After that lock ends, two more wrong
        // PINs are allowed, and the messages below count down 2 and then 1.
        GlobalVariables.LockoutAfterSoftLock = 2;
        _userService = _scope.GetRequiredService<IUserService>();
        _users = _scope.GetRequiredService<IUserRepository>();
    }

    private async Task<UserEntity> AddUserAsync(string name, bool loggedIn = false)
    {
        // The private key is encrypted with the string name + ":" + PIN hash, so only that name
        // together with the right PIN can open it.
        using var rsa = new RSACryptoServiceProvider(2048);
        var pinHash = SHA256Helper.ComputeSha256Hash(Pin);
        var user = new UserEntity
        {
            UserName = name,
            Email = name + "@example.test",
            OrgName = "Org",
            OrgCode = "ORG",
            Password = pinHash,
            KeyPair = EncryptionHelper.Encrypt(RSAKeyHelper.ExportPrivateKey(rsa, true, true), name + ":" + pinHash),
            PublicKey = RSAKeyHelper.ExportPublicKey(rsa, true, true),
            ZID = Guid.NewGuid(),
            SUID = Guid.NewGuid(),
            IsLoggedIn = loggedIn,
            IsHashed = true,
            CreatedOn = DateTime.Now,
            AuthType = ResourceFile.PinEntry
        };
        await _users.AddUser(user);
        return user;
    }

    /// <summary>
    /// The hash of "000000" is never the right PIN. The organisation is null, so no organisation is
    /// chosen.
    /// </summary>
    private Task<UserException> WrongPinAsync(string name) =>
        Assert.ThrowsAsync<UserException>(() => _userService.LoginAsync(name, SHA256Helper.ComputeSha256Hash("000000"), null!));

    private static string ReadAuditFile()
    {
        // Flushing pushes pending NLog entries to the file. ReadWrite sharing lets the file be
        // read while the logger may still hold it open.
        NLog.LogManager.Flush();
        var path = Path.Combine(TestServices.DataFolder, "Solviren", "Logs", "audit.log");
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    [Fact]
    public async Task RightPinLogsInAndLogsOutTheOthersWithAnAuditEntry()
    {
        // Eight hex characters of a new GUID make the names unique to this run.
        var name = "pin-" + Guid.NewGuid().ToString("N")[..8];
        var other = await AddUserAsync(name + "-other", loggedIn: true);
        var user = await AddUserAsync(name);
        // A wrong PIN first, so the test can check that the right one resets FailedLogin to 0.
        await WrongPinAsync(name);

        var model = await _userService.LoginAsync(name, SHA256Helper.ComputeSha256Hash(Pin), "Org");

        Assert.Equal(user.Id, model.UserId);
        Assert.Equal(user.ZID.ToString(), model.ZID);
        var stored = await _users.GetUserByIdAsync(user.Id);
        Assert.True(stored.IsLoggedIn);
        Assert.Equal(0, stored.FailedLogin);
        Assert.False((await _users.GetUserByIdAsync(other.Id)).IsLoggedIn);
        // The other user must be logged out, with an audit entry whose JSON fields match this text
        // exactly and name that user as CreatedBy.
        Assert.Contains("\"Action\":\"Logout\",\"Info\":\"Sucessfully logged out\",\"Status\":\"Success\",\"CreatedBy\":\"" + other.UserName + "\"", ReadAuditFile());
    }

    [Fact]
    public async Task UserLoggedOutByAnotherLoginStaysLoggedOutAfterAWrongPin()
    {
        var name = "out-" + Guid.NewGuid().ToString("N")[..8];
        var first = await AddUserAsync(name + "-first");
        await AddUserAsync(name);
        // The first user logs in, then the second login logs the first one out.
        await _userService.LoginAsync(first.UserName, SHA256Helper.ComputeSha256Hash(Pin), null!);
        await _userService.LoginAsync(name, SHA256Helper.ComputeSha256Hash(Pin), null!);

        // A wrong PIN for the logged-out user must not log that user back in.
        await WrongPinAsync(first.UserName);

        Assert.False((await _users.GetUserByIdAsync(first.Id)).IsLoggedIn);
        // Only names with this test's "out-" prefix are kept, so logged-in users from other tests
        // are ignored.
        Assert.Equal([name], (await _users.GetLoggedInUsersAsync()).Select(u => u.UserName).Where(n => n.StartsWith("out-")));
    }

    [Fact]
    public async Task WrongPinsCountDownThenSoftLockRefusesEvenTheRightPin()
    {
        var name = "soft-" + Guid.NewGuid().ToString("N")[..8];
        await AddUserAsync(name);

        // With three tries and a five-minute lock, the first wrong PIN gives "Invalid PIN" and the
        // second gives the attempt message (1 try left, 5 minutes). The third gives the soft lock
        // for 5 minutes.
        Assert.Equal("Invalid PIN", (await WrongPinAsync(name)).Message);
        Assert.Equal(string.Format(ResourceFile.Message_LoginFailedAttempt, 1, 5), (await WrongPinAsync(name)).Message);
        Assert.Equal(string.Format(ResourceFile.Message_SoftLockout, 5), (await WrongPinAsync(name)).Message);

        // During the lock even the right PIN is refused with the same message and does not log the
        // user in.
        var locked = await Assert.ThrowsAsync<UserException>(() => _userService.LoginAsync(name, SHA256Helper.ComputeSha256Hash(Pin), null!));
        Assert.Equal(string.Format(ResourceFile.Message_SoftLockout, 5), locked.Message);
        Assert.False((await _users.GetUserByUserNameAsync(name)).IsLoggedIn);
        // An unknown name must also throw UserException. Here the raw PIN is passed, not its hash.
        await Assert.ThrowsAsync<UserException>(() => _userService.LoginAsync("nobody-" + name, Pin, null!));
    }

    private async Task LockOutUntilTheLockEndsAsync(UserEntity user)
    {
        // Enough wrong PINs (3) to reach the soft lock. The lock time is then moved 31 minutes
        // back, well past the 5-minute lock, so the lock counts as over.
        for (var i = 0; i < GlobalVariables.UserLoginFailed; i++)
        {
            await WrongPinAsync(user.UserName);
        }
        var tracked = await _users.GetUserByIdTrackingAsync(user.Id);
        tracked.SoftLockTime = DateTime.Now.AddMinutes(-31);
        // The tracked row is saved through UpdateWithHashedPasswordAsync so the moved lock time is
        // stored.
        await _users.UpdateWithHashedPasswordAsync(tracked);
    }

    [Fact]
    public async Task WrongPinsAfterTheSoftLockEndsRemoveTheUser()
    {
        var name = "perm-" + Guid.NewGuid().ToString("N")[..8];
        var user = await AddUserAsync(name);
        var other = await AddUserAsync(name + "-other");
        await LockOutUntilTheLockEndsAsync(user);
        await LockOutUntilTheLockEndsAsync(other);

        // The first wrong PIN after the lock leaves 2 tries, matching LockoutAfterSoftLock.
        Assert.Equal(string.Format(ResourceFile.Message_IncorrectPinAfterLockout, 2), (await WrongPinAsync(name)).Message);
        // Each user's tries after a lockout count apart, and a right PIN starts them afresh.
        Assert.Equal(string.Format(ResourceFile.Message_IncorrectPinAfterLockout, 2), (await WrongPinAsync(other.UserName)).Message);
        // A right PIN for the other user starts its count afresh, so locking it again and missing
        // once shows 2 again.
        await _userService.LoginAsync(other.UserName, SHA256Helper.ComputeSha256Hash(Pin), null!);
        await LockOutUntilTheLockEndsAsync(other);
        Assert.Equal(string.Format(ResourceFile.Message_IncorrectPinAfterLockout, 2), (await WrongPinAsync(other.UserName)).Message);
        // This user's second miss shows 1, so the other user's tries did not change this user's
        // count.
        Assert.Equal(string.Format(ResourceFile.Message_IncorrectPinAfterLockout, 1), (await WrongPinAsync(name)).Message);
        Assert.NotNull(await _users.GetUserByIdAsync(user.Id));

        // The third miss after the lock gives the permanent lockout message and deletes this user
        // only.
        Assert.Equal(ResourceFile.Message_PermanentLockout, (await WrongPinAsync(name)).Message);
        Assert.Null(await _users.GetUserByIdAsync(user.Id));
        Assert.NotNull(await _users.GetUserByIdAsync(other.Id));
    }
}
