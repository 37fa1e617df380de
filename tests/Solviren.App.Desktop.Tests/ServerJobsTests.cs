/*
 * Runs the user service's server-facing operations against the local HTTP server from the shared
 * collection fixture. The operations covered are registration with a PIN or Windows Hello,
 * approval of sign-in requests, choice of organisation, device removal, version and desktop-config
 * reads, and the heartbeat check. Tests set up server state through the fixture, posting
 * invitations and requests or putting version, config and heartbeat values. They then call the
 * service and check both its result and the state the server recorded. InviteAsync, RegisterAsync
 * and RequestAsync build on one another, so most tests start from a freshly registered local user
 * with a random email. Values put on the shared server stay for later tests, so the heartbeat test
 * puts its value back in a finally block.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Helper;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Tests;

[Collection(ScrampleServer.Collection)]
public class ServerJobsTests
{
    /// <summary>
    /// Sent as the registration Password. The stored key is later opened with the user name and
    /// this PIN's hash.
    /// </summary>
    private const string Pin = "135790";
    private readonly ScrampleServer _server;
    private readonly IServiceProvider _scope = TestServices.Provider.CreateScope().ServiceProvider;
    private readonly IUserService _userService;
    private readonly IUserRepository _users;

    /// <summary>
    /// xUnit passes in the one server instance shared by the collection.
    /// </summary>
    public ServerJobsTests(ScrampleServer server)
    {
        _server = server;
        _userService = _scope.GetRequiredService<IUserService>();
        _users = _scope.GetRequiredService<IUserRepository>();
    }

    private async Task<(string Email, string Code)> InviteAsync(bool removed = false)
    {
        var email = "u" + Guid.NewGuid().ToString("N")[..8] + "@example.test";
        var invitation = await _server.SendAsync(HttpMethod.Post, "invitations",
            new { email, orgCode = "ORG1", orgName = "Org One", userName = email[..9], removed });
        return (email, invitation.GetProperty("activationCode").GetString()!);
    }

    private async Task<UserEntity> RegisterAsync()
    {
        var (email, code) = await InviteAsync();
        // Registration must succeed. The new local row is then read back by its email.
        Assert.True((await _userService.UserRegistrationAsync(new UserRegistrationRequest { Email = email, ActivationCode = code, Password = Pin })).IsSuccess);
        return await _users.GetUserByEmailAsync(email);
    }

    private async Task<(string Code, string ValidationCode)> RequestAsync(object request)
    {
        var created = await _server.SendAsync(HttpMethod.Post, "requests", request);
        // The request's code, and the validation code a verify-code request is finished with.
        return (created.GetProperty("code").GetString()!, created.GetProperty("validationCode").GetString()!);
    }

    private async Task<JsonElement> ServerRequestAsync(string code) => await _server.SendAsync(HttpMethod.Get, "requests/" + code);

    [Fact]
    public async Task RegisterWithPinKeepsTheServersIdentityAndAKeyThePinOpens()
    {
        var (email, code) = await InviteAsync();

        // The check returns the invitation's organisation before the registration is run.
        var check = await _userService.CheckEmailExistInPortalAsync(email, code);
        var result = await _userService.UserRegistrationAsync(new UserRegistrationRequest { Email = email, ActivationCode = code, Password = Pin });

        Assert.True(check.IsSuccess);
        Assert.Equal("ORG1", check.OrgCode);
        Assert.True(result.IsSuccess);
        var user = await _users.GetUserByEmailAsync(email);
        // The server's device record, looked up by the local ZID. Its SUID must equal the local
        // one.
        var device = await _server.SendAsync(HttpMethod.Get, "devices/" + user.ZID);
        Assert.Equal(device.GetProperty("suid").GetString(), user.SUID.ToString());
        Assert.Equal(("ORG1", "Org One", email[..9], ResourceFile.PinEntry), (user.OrgCode, user.OrgName, user.UserName, user.AuthType));
        // The private key is opened with UserName + ":" + the PIN hash. Data signed with it
        // verifies under the public key the server holds, which proves both halves belong to the
        // same pair.
        using var privateKey = RSAKeyHelper.ImportPrivateKey(EncryptionHelper.Decrypt(user.KeyPair, user.UserName + ":" + SHA256Helper.ComputeSha256Hash(Pin)));
        using var serverKey = RSA.Create();
        serverKey.ImportFromPem(device.GetProperty("publicKey").GetString());
        var data = Encoding.UTF8.GetBytes("proof");
        Assert.True(serverKey.VerifyData(data, privateKey.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public async Task UnknownInvitationIsRefusedAndARemovedAppIsPassedOn()
    {
        var (email, code) = await InviteAsync();
        // Picks whichever of the two codes differs from the real one, so the wrong code can never
        // match by chance.
        var wrong = code == "111111" ? "222222" : "111111";
        var (removedEmail, removedCode) = await InviteAsync(removed: true);

        var check = await _userService.CheckEmailExistInPortalAsync(email, wrong);
        var registration = await _userService.UserRegistrationAsync(new UserRegistrationRequest { Email = email, ActivationCode = wrong, Password = Pin });
        var removed = await _userService.CheckEmailExistInPortalAsync(removedEmail, removedCode);

        Assert.False(check.IsSuccess);
        Assert.NotEmpty(check.ErrorMessage);
        Assert.False(registration.IsSuccess);
        // A refused registration must leave no local row.
        Assert.Null(await _users.GetUserByEmailAsync(email));
        Assert.True(removed.IsSuccess);
        // For a removed app the check still succeeds, but reports DesktopAppRemoved and the
        // organisation.
        Assert.Equal((ResponseCodes.DesktopAppRemoved, "ORG1"), (removed.Code, removed.OrgCode));
    }

    [Fact]
    public async Task RegisterWithWindowsHelloKeepsItsPublicKey()
    {
        var (email, code) = await InviteAsync();
        // 64 random bytes in Base64 serve as the Windows Hello public key. No PIN is sent.
        var helloKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));

        var result = await _userService.UserRegistrationWinHelloAsync(new UserRegistrationRequest
        {
            UserName = email, Email = email, ActivationCode = code, Password = string.Empty, PublickeyWinhello = helloKey
        });

        Assert.True(result.IsSuccess);
        var user = await _users.GetUserByEmailAsync(email);
        // The user is stored with the Windows Hello auth type and keeps the exact key it was
        // registered with.
        Assert.Equal((ResourceFile.WinHello, helloKey), (user.AuthType, user.WinHelloPubKey));
        // The server must show the new device as active.
        Assert.True((await _server.SendAsync(HttpMethod.Get, "devices/" + user.ZID)).GetProperty("active").GetBoolean());
    }

    [Fact]
    public async Task ApproveARequestAtOnceOrAfterConfirming()
    {
        var user = await RegisterAsync();
        // A "done" request is approved by the first call. A "confirm" request answers with the
        // confirm action, yet the server also records it as done.
        var (done, _) = await RequestAsync(new { email = user.Email, mode = "done" });
        var (confirm, _) = await RequestAsync(new { email = user.Email, mode = "confirm" });

        var doneResult = await _userService.IntialLoginVerificationAsync(done, user.Id, null!);
        var confirmResult = await _userService.IntialLoginVerificationAsync(confirm, user.Id, null!);

        Assert.Equal((true, "done", "ORG1"), (doneResult.IsSuccess, doneResult.Action, doneResult.OrgCode));
        Assert.Equal((true, "confirm"), (confirmResult.IsSuccess, confirmResult.Action));
        Assert.Equal("done", (await ServerRequestAsync(done)).GetProperty("state").GetString());
        Assert.Equal("done", (await ServerRequestAsync(confirm)).GetProperty("state").GetString());
    }

    [Fact]
    public async Task VerifyCodeRequestTakesOnlyTheRightTwoDigits()
    {
        var user = await RegisterAsync();
        // "Q" plus five upper-case hex characters. It is passed lower-cased below, so it must
        // match regardless of case.
        var shortCode = "Q" + Guid.NewGuid().ToString("N")[..5].ToUpperInvariant();
        // The server returns the request code and its two-digit validation code. The ttl of 45
        // comes back as the SessionTime "45".
        var (code, digits) = await RequestAsync(new { code = shortCode, email = user.Email, mode = "verify-code", source = "WEBAUTHN", ttl = 45 });

        var first = await _userService.IntialLoginVerificationAsync(shortCode.ToLowerInvariant(), user.Id, null!);
        // Picks whichever of "10" and "11" differs from the right digits. The code is lower-cased
        // as above.
        var wrong = await _userService.FinalLoginVerificationAsync(digits == "10" ? "11" : "10", code.ToLowerInvariant(), user.Id, first.OrgCode);
        var right = await _userService.FinalLoginVerificationAsync(digits, code.ToLowerInvariant(), user.Id, first.OrgCode);

        Assert.Equal((true, ResponseCodes.VerifyCode, ResponseCodes.WEBAUTHN, "45"), (first.IsSuccess, first.Action, first.Source, first.SessionTime));
        Assert.False(wrong.IsSuccess);
        Assert.NotEmpty(wrong.ErrorMessage);
        Assert.True(right.IsSuccess);
        Assert.Equal("done", (await ServerRequestAsync(code)).GetProperty("state").GetString());
    }

    [Fact]
    public async Task VerifyCodeRequestApprovedByLinkIsFinishedWithItsDigits()
    {
        var user = await RegisterAsync();
        var (code, digits) = await RequestAsync(new { email = user.Email, mode = "verify-code", source = "WEBAUTHN", ttl = 45 });
        // Both verification calls are given the approval link instead of the bare code, so the
        // request must be found from the link's id.
        var link = "https://portal.fabrikam.example/approve?id=" + code;

        var first = await _userService.IntialLoginVerificationAsync(link, user.Id, null!);
        var final = await _userService.FinalLoginVerificationAsync(digits, link, user.Id, first.OrgCode);

        Assert.True(first.IsSuccess);
        Assert.True(final.IsSuccess, final.ErrorMessage);
        Assert.Equal("done", (await ServerRequestAsync(code)).GetProperty("state").GetString());
    }

    [Fact]
    public async Task SeveralOrganisationsAskForAChoiceThenTakeIt()
    {
        var user = await RegisterAsync();
        var (code, _) = await RequestAsync(new
        {
            email = user.Email, mode = "done",
            orgs = new[] { new { orgCode = "ORG1", orgName = "Org One" }, new { orgCode = "ORG2", orgName = "Org Two" } }
        });

        var ask = await _userService.IntialLoginVerificationAsync(code, user.Id, null!);
        // The second call passes the organisation picked from the list. Index 1 is ORG2, and the
        // server must then record it.
        var chosen = await _userService.IntialLoginVerificationAsync(code, user.Id, ask.OrgCodes[1].OrgCode);

        Assert.Equal((false, ResponseCodes.UserExistInMultipleOrganization), (ask.IsSuccess, ask.Code));
        Assert.Equal(["Org One", "Org Two"], ask.OrgCodes.Select(o => o.OrgName));
        Assert.Equal((true, "ORG2"), (chosen.IsSuccess, chosen.OrgCode));
        Assert.Equal("ORG2", (await ServerRequestAsync(code)).GetProperty("org").GetString());
    }

    [Fact]
    public async Task ALinkWithIdAndAnOrgPrefixedCodeAreApproved()
    {
        var user = await RegisterAsync();
        // These requests are tied to the device's ZID instead of the email.
        var (linked, _) = await RequestAsync(new { zid = user.ZID.ToString(), mode = "done" });
        var (prefixed, _) = await RequestAsync(new { zid = user.ZID.ToString(), mode = "done" });

        // The id is read from the link, and the "ORG1:" prefix must give ORG1 as the organisation.
        var link = await _userService.IntialLoginVerificationAsync("http://127.0.0.1/approve?id=" + linked, user.Id, null!);
        var org = await _userService.IntialLoginVerificationAsync("ORG1:" + prefixed, user.Id, null!);

        Assert.True(link.IsSuccess);
        Assert.Equal((true, "ORG1"), (org.IsSuccess, org.OrgCode));
    }

    [Fact]
    public async Task AKeyTheServerDoesNotKnowIsRefusedAndTheUserKept()
    {
        var user = await RegisterAsync();
        var (code, _) = await RequestAsync(new { email = user.Email, mode = "done" });
        using var other = new RSACryptoServiceProvider(2048);
        var tracked = await _users.GetUserByIdTrackingAsync(user.Id);
        // Replaces the key with a new RSA pair, still encrypted under the name and stored PIN
        // hash, so it opens locally but the server never saw its public half.
        tracked.KeyPair = EncryptionHelper.Encrypt(RSAKeyHelper.ExportPrivateKey(other, true, true), tracked.UserName + ":" + tracked.Password);
        await _users.UpdateWithHashedPasswordAsync(tracked);

        var result = await _userService.IntialLoginVerificationAsync(code, user.Id, null!);

        Assert.False(result.IsSuccess);
        Assert.NotEmpty(result.ErrorMessage);
        // The request stays "new" on the server, and the local user is not deleted.
        Assert.Equal("new", (await ServerRequestAsync(code)).GetProperty("state").GetString());
        Assert.NotNull(await _users.GetUserByIdAsync(user.Id));
    }

    [Fact]
    public async Task RemovedDeviceIsListedAsGoneAndItsSignInRemovesTheLocalUser()
    {
        var removed = await RegisterAsync();
        var kept = await RegisterAsync();
        var (code, _) = await RequestAsync(new { email = removed.Email, mode = "done" });

        var removal = await _userService.DeviceDeleteFromDesktopAsync(removed.Id);
        // Deleting the same device a second time must fail with REQ_ZID_DOESNOT_EXIST.
        var again = await _userService.DeviceDeleteFromDesktopAsync(removed.Id);
        // The list of users gone from the server must hold the removed ZID and not the kept one.
        var gone = (await _userService.GetAllNonExistingUsersFromDBAsync()).NonExistingUsers!.UserToDelete.Select(u => u.ZID).ToList();
        // Signing in with the removed device gives ZidDoesnotExist, and the local user is deleted.
        var signIn = await _userService.IntialLoginVerificationAsync(code, removed.Id, null!);

        Assert.True(removal.IsSuccess);
        Assert.Equal((false, "REQ_ZID_DOESNOT_EXIST"), (again.IsSuccess, again.Code));
        Assert.Contains(removed.ZID.ToString(), gone);
        Assert.DoesNotContain(kept.ZID.ToString(), gone);
        Assert.Equal((false, ResponseCodes.ZidDoesnotExist), (signIn.IsSuccess, signIn.Code));
        Assert.Null(await _users.GetUserByIdAsync(removed.Id));
        Assert.NotNull(await _users.GetUserByIdAsync(kept.Id));
    }

    [Fact]
    public async Task VersionAndDesktopConfigAreReadFromTheServer()
    {
        // Puts a version range and two desktop settings on the shared server before they are read
        // back.
        await _server.SendAsync(HttpMethod.Put, "version", new { min = "1.2.0", latest = "1.4.1" });
        await _server.SendAsync(HttpMethod.Put, "desktop-config", new { desktopMaxSession = 1800, desktopAppScreenShareDisabled = true });

        var version = await _scope.GetRequiredService<IScrampleApiClient>().SetVersionAsync(new ConfigRequestModel { RequestType = "version" });
        var config = (await _userService.GetConfigValuesAsync()).DesktopConfig;

        Assert.Equal(("1.2.0", "1.4.1"), (version.Data!.Version!.Min, version.Data.Version.Latest));
        // MaxLoginAttempts 5 and LockoutDurationMinutes 15 are not put by this test, so they are
        // the server's own values.
        Assert.Equal((1800, true, 5, 15), (config.DesktopMaxSession, config.DesktopAppScreenShareDisabled, config.MaxLoginAttempts, config.LockoutDurationMinutes));
    }

    [Fact]
    public async Task HeartbeatTellsOnlineFromOffline()
    {
        // A NetworkMonitorService created directly must report online while the heartbeat says so.
        using var monitor = new NetworkMonitorService();
        Assert.True(await monitor.IsInternetAvailable());
        try
        {
            await _server.SendAsync(HttpMethod.Put, "heartbeat", new { online = false });
            Assert.False(await monitor.IsInternetAvailable());
        }
        finally
        {
            // Puts the server back online so later tests in the collection see it answering.
            await _server.SendAsync(HttpMethod.Put, "heartbeat", new { online = true });
        }
    }
}
