/*
 * Manages the desktop app's local user accounts and relays their identity to the remote API
 * client. Login checks the PIN against the stored value, keeps a failure count in the repository,
 * sets a timed soft lock at a limit, and can end by deleting the local user. Registration creates
 * an RSA key pair, sends the public key with a new random ZID, and stores the user with a hashed
 * password and the private key encrypted under "UserName:hash". The verification and device
 * methods rebuild that string, decrypt the key, and sign a "||"-joined message that ends in a
 * timestamp. The after-lockout counters and the last timestamp are kept in fields, so they last
 * only as long as this instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Data;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Helper;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
namespace Solviren.App.Desktop.Services;

public class UserService : IUserService
{
    private readonly IUserRepository _userRepository;
    private readonly IScrampleApiClient _scrampleApiClient;
    private readonly IAuditLogService _auditLogService;
    /// <summary>
    /// Read once when the instance is built; it is used with the "Database" setting to open the
    /// context that UpdateUsersLogoutStatusAsync creates itself.
    /// </summary>
    private readonly string DBPassword = ConfigurationManager.AppSettings["DBPassword"];
    /// <summary>
    /// Portal result codes that make IntialLoginVerificationAsync delete the local user.
    /// RemoveDeviceDeletedUserAsync deletes only on DeviceDeletedUserErrorCode.
    /// </summary>
    private const int DeviceDeletedUserErrorCode = 3;
    private const int SuidNotExistErrorCode = 2;
    /// <summary>
    /// Failed counts below this value get the plain "Invalid PIN" message. From this value up to
    /// the lockout limit, the message shows how many attempts remain.
    /// </summary>
    private const int messageLimit = 2;
    private const string ConfirmString = "confirm";
    /// <summary>
    /// Maps a user id to the number of wrong PINs entered after a soft lock has expired while the
    /// stored failure count is still at the limit. It lives only in memory. It is cleared on a
    /// successful login, and also just before the permanent lockout deletes the user.
    /// </summary>
    private readonly Dictionary<int, int> afterlockoutCount = new();
    /// <summary>
    /// Set just before each signed request. The same string goes into both the signed message and
    /// the request's TimeStamp, so they always match within one request.
    /// </summary>
    private string? Timestamp;

    /// <summary>
    /// All three dependencies are required by the methods below. Nothing here checks them for null.
    /// </summary>
    public UserService(IUserRepository userRepository, IAuditLogService auditLogService, IScrampleApiClient scrampleApiClient)
    {
        _auditLogService = auditLogService;
        _userRepository = userRepository;
        _scrampleApiClient = scrampleApiClient;
    }

    /// <summary>
    /// Login API for Desktop to login to device.
    /// </summary>
    /// <param name="username">Username associated with device</param>
    /// <param name="password">password for the device</param>
    /// <param name="selectedOrgName">Organization name of the user for which to login</param>
    /// <returns>UserModel</returns>
    /// <exception cref="UserException">Exception thrown for no user or invalid login attempts</exception>
    public async Task<UserModel> LoginAsync(string? username, string? password, string? selectedOrgName)
    {
        // Both values must be present before any lookup. A null username or password throws
        // ArgumentNullException rather than UserException.
        if (username == null)
        {
            throw new ArgumentNullException(nameof(username));
        }
        if (password == null)
        {
            throw new ArgumentNullException(nameof(password));
        }
        // When an organisation name is given, the user is matched on username and organisation.
        // Otherwise the match is on username alone. Both miss cases throw UserException.
        var user = await (selectedOrgName != null
            ? _userRepository.GetUserByUserNameOrgNameAsync(username, selectedOrgName)
            : _userRepository.GetUserByUserNameAsync(username))
            .ConfigureAwait(true) ?? throw new UserException("no user found");

        //these methods for final release
        await ResetSoftLock(user);
        // ResetSoftLock may have cleared an expired lock in the store, but the user object was
        // loaded before that. The record is therefore read again so that only a lock still in
        // force blocks the login.
        var usercheck = ReloadUserAsync(user.Id);
        if (usercheck.Result.SoftLockTime != null)
        {
            // Gives the whole minutes left until the lock expires, rounded. For example, with a
            // 15-minute lockout, a lock set at 10:00 and a current time of 10:06, now minus 10:15
            // is -9 minutes, and negating that gives 9.
            int diff = -(int)(Math.Round((DateTime.Now - usercheck.Result.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes)).TotalMinutes));
            throw new UserException(string.Join(" ", string.Format(ResourceFile.Message_SoftLockout, diff)));
        }

        //compare existing password with request password [pin. Set failed login flag]
        if (password != user.Password)
        {
            // The failure is recorded first. The reload that follows lets every check below see
            // the count as stored, not the stale value on the loaded user.
            await _userRepository.UpdateUserFailedLoginFlagAsync(user.Id).ConfigureAwait(true);
            // The lock time is set only on the attempt whose count lands exactly on
            // UserLoginFailed. Later failures do not move the lock time.
            if (ReloadUserAsync(user.Id).Result.FailedLogin == GlobalVariables.UserLoginFailed)
            {
                await _userRepository.UpdateUserLockOutTimeFlagAsync(user.Id).ConfigureAwait(true);
            }
            // Reloaded again so that a SoftLockTime written just above is visible to the branches
            // below.
            var updatedUsername = ReloadUserAsync(user.Id);
            // The branches are tried in order. With UserLoginFailed at 5, counts 0 and 1 give
            // "Invalid PIN", and count 3 reports 5 - 3 = 2 attempts left. A count at the limit
            // with a lock set reports the minutes remaining, and a count at the limit with the
            // lock cleared falls to the after-lockout branch.
            if (updatedUsername.Result.FailedLogin < messageLimit)
            {

                throw new UserException("Invalid PIN");
            }
            else if (updatedUsername.Result.FailedLogin >= messageLimit && updatedUsername.Result.FailedLogin < GlobalVariables.UserLoginFailed)
            {

                throw new UserException(string.Join(" ", string.Format(ResourceFile.Message_LoginFailedAttempt, GlobalVariables.UserLoginFailed - updatedUsername.Result.FailedLogin, GlobalVariables.UserLockoutMinutes)));
            }
            else if (updatedUsername.Result.SoftLockTime != null)
            {
                int diff = -(int)(Math.Round((DateTime.Now - updatedUsername.Result.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes)).TotalMinutes));
                throw new UserException(string.Join(" ", string.Format(ResourceFile.Message_SoftLockout, diff)));
            }
            // Added For Newly checks
            else if (updatedUsername.Result.SoftLockTime == null && afterlockoutCount.GetValueOrDefault(user.Id) < GlobalVariables.LockoutAfterSoftLock && updatedUsername.Result.FailedLogin >= GlobalVariables.UserLoginFailed)
            {
                afterlockoutCount[user.Id] = afterlockoutCount.GetValueOrDefault(user.Id) + 1;
                throw new UserException(string.Join(" ", string.Format(ResourceFile.Message_IncorrectPinAfterLockout, GlobalVariables.LockoutAfterSoftLock - afterlockoutCount[user.Id] + 1)));
            }

            // With the counter already at LockoutAfterSoftLock, the next wrong PIN ends up here.
            // The counter entry is dropped, the tracked user record is deleted, and the
            // permanent-lockout message is thrown. With a limit of 3, this happens on the fourth
            // wrong PIN after expiry.
            if (afterlockoutCount.GetValueOrDefault(user.Id) >= GlobalVariables.LockoutAfterSoftLock)
            {
                afterlockoutCount.Remove(user.Id);
                var data = await _userRepository.GetUserByIdTrackingAsync(user.Id).ConfigureAwait(true);
                if (data != null)
                {
                    await _userRepository.RemoveUserAsync(data).ConfigureAwait(true);
                }
                throw new UserException(ResourceFile.Message_PermanentLockout);

            }
            // Reached only when none of the failure cases above applies.
            throw new UserException("Unhandled Exception");
        }
        // On success the failure count is reset and any after-lockout counter is dropped. All
        // logged-in users are then marked logged out, which also writes their audit entries. Only
        // after that is this user's flag set; the reverse order would let the bulk logout clear
        // the flag just set.
        await _userRepository.UpdateUserFailedLoginResetFlagAsync(user.Id).ConfigureAwait(true);
        afterlockoutCount.Remove(user.Id);
        //for setting other user login false before logging into this user
        await UpdateUsersLogoutStatusAsync().ConfigureAwait(true);

        //for setting login status if true when authentication done.
        await _userRepository.UpdateUserLoginFlagAsync(user.Id).ConfigureAwait(true);
        // Password carries the value passed in, not the stored one.
        return new UserModel()
        {
            KeyPair = user.KeyPair,
            OrgEmail = user.Email,
            Password = password,
            SUID = user.SUID.ToString(),
            UserId = user.Id,
            UserName = user.UserName,
            ZID = user.ZID.ToString(),
        };
    }

    /// <summary>
    /// This function will return data for updated user where clause - userid[from dbset]
    /// </summary>
    /// <param name="userid"></param>
    /// <returns></returns>
    /// <exception cref="UserException"></exception>
    public async Task<UserEntity?> ReloadUserAsync(int userid)
    {

        // Uses the tracking lookup and throws when the id is missing, so the nullable return is
        // never actually null.
        var user = await _userRepository.GetUserByIdTrackingAsync(userid).ConfigureAwait(true) ?? throw new UserException("no user found");
        return user;

    }

    /// <summary>
    /// for reset soft lock and set it as null [we can remove this method also when we have 
    /// implemented security question mechanism]
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public async Task ResetSoftLock(UserEntity user)
    {
        // Clears the lock only once SoftLockTime plus UserLockoutMinutes lies in the past. With a
        // 15-minute lockout and a lock set at 10:00, a call at 10:16 clears it and a call at 10:14
        // leaves it. A user with no lock is left untouched.
        if (user.SoftLockTime != null)
        {
            if (user.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes) < DateTime.Now)
                await _userRepository.UpdateUserLockOutTimeResetFlagAsync(user.Id).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// method to register user
    /// </summary>
    /// <param name="request">user request model</param>
    /// <returns>UserRegistrationResponseDto</returns>
    /// <exception cref="ArgumentNullException">thrown by methods being called and during unexpected null value</exception>
    public async Task<UserRegistrationResponseDto> UserRegistrationAsync(UserRegistrationRequest request)
    {
        // Password and Email must be present. ActivationCode is passed on without a check.
        if (request.Password is null)
        {
            throw new ArgumentNullException(nameof(request.Password));
        }
        if (request.Email is null)
        {
            throw new ArgumentNullException(nameof(request.Email));
        }
        var finalRegistrationResponse = await ExecuteUserFinalRegistartionAsync(request.Email, request.ActivationCode, request.Password).ConfigureAwait(true);

        // The message comes from the response's alert when there is one, otherwise from the result
        // code via ApiErrorHelper.
        return new UserRegistrationResponseDto
        {
            IsSuccess = finalRegistrationResponse.IsSuccess,
            UserName = finalRegistrationResponse.UserName,
            ErrorMessage = finalRegistrationResponse.alert == null ? ApiErrorHelper.GetError(finalRegistrationResponse.ResultCode) : finalRegistrationResponse.alert.message
        };
    }


    /// <summary>
    /// Get user entity by username.
    /// </summary>
    /// <param name="username">Username to use for getting user entity.</param>
    public async Task<UserEntity?> GetUserByUserNameAsync(string username)
    {
        return await _userRepository.GetUserByUserNameAsync(username).ConfigureAwait(true);
    }

    /// <summary>
    /// Get user entity by id. 
    /// </summary>
    /// <param name="id">User id for getting user entity.</param>
    public async Task<UserEntity?> GetUserByIdTrackingAsync(int id)
    {
        return await _userRepository.GetUserByIdTrackingAsync(id).ConfigureAwait(true);
    }


    /// <summary>
    /// Get user entity by email.
    /// </summary>
    /// <param name="email">Email to use for getting user entity.</param>
    public async Task<UserEntity?> GetUserByEmailAsync(string email)
    {
        return await _userRepository.GetUserByEmailAsync(email).ConfigureAwait(true);
    }

    /// <summary>
    /// Gets the all users by email asynchronous.
    /// </summary>
    /// <param name="email">The email.</param>
    public async Task<List<UserEntity>> GetAllUsersByEmailAsync(string email)
    {
        return await _userRepository.GetAllUsersByEmailAsync(email).ConfigureAwait(true);
    }

    /// <summary>
    /// Gets the user by zid asynchronous.
    /// </summary>
    /// <param name="zid">The zid.</param>
    public async Task<UserEntity> GetUserByZidAsync(string zid)
    {
        return await _userRepository.GetUserByZidAsync(zid).ConfigureAwait(true);
    }

    /// <summary>
    /// Get all the user with password having encrypted value
    /// </summary>
    public async Task<IEnumerable<UserEntity>> GetAllEncryptedUsersAsync()
    {
        return await _userRepository.GetAllEncryptedUsersAsync().ConfigureAwait(true);
    }
    /// <summary>
    /// Updates password to hashed password.
    /// </summary>
    /// <param name="users"></param>
    /// <returns></returns>
    public async Task<bool> UpdateWithHashedPasswordAsync(UserEntity users)
    {
        return await _userRepository.UpdateWithHashedPasswordAsync(users).ConfigureAwait(true);
    }

    /// <summary>
    /// Turns the code the user supplied into an auth code and an optional org code, then sends a
    /// signed first-step authentication to the portal. When the portal answers with a confirm
    /// action, a second signed confirmation call follows.
    /// </summary>
    public async Task<AuthentcationResult> IntialLoginVerificationAsync(string authCode, int userId, string? selectedOrg)
    {
        string? authenticationCode = null;
        string? orgCode = null;

        // URL inputs are reduced to their "id" query value first, so that value then goes through
        // the same checks below. A URL without "id" becomes an empty string.
        string rawLink = authCode;

        // Check if the custom login link is a URL
        if (rawLink.StartsWith("http", StringComparison.OrdinalIgnoreCase))
        {

            // Extract the query string portion 
            var uri = new Uri(rawLink);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            // Extract log id
            rawLink = queryParams["id"] ?? string.Empty;
        }
        //check if link opened is lid id
        if (rawLink.StartsWith("lid", StringComparison.OrdinalIgnoreCase))
        {
            authenticationCode = rawLink;
            orgCode = selectedOrg;
        }
        //deep link format to login authcode 
        else if (rawLink.Contains(":"))
        {
            // "org1:abc12" gives org "org1" and code "abc12", with no upper-casing. Input with
            // more than one colon, such as "a:b:c", splits into three parts and leaves both codes
            // null.
            var parts = rawLink.Split(':');
            if (parts.Length == 2)
            {
                orgCode = parts[0];
                authenticationCode = parts[1];
            }
        }
        else if (Guid.TryParse(rawLink, out Guid _))
        {
            authenticationCode = rawLink;
            orgCode = selectedOrg;
        }
        else
        {
            // Any other plain code is upper-cased, so "abc12" is sent as "ABC12".
            authenticationCode = rawLink.ToUpper();
            orgCode = selectedOrg;
        }

        // Throws UserException when the user id is not found locally.
        var loggedInUser = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true) ?? throw new UserException("user not found");

        Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        string message;
        // The org segment is added only when an org code exists. This gives "SUID||ZID||CODE||TS"
        // or "SUID||ZID||CODE||ORG||TS", and the timestamp matches the TimeStamp field sent with
        // it.
        if (orgCode == null)
        {
            message = $"{loggedInUser.SUID}||{loggedInUser.ZID}||{authenticationCode}||{Timestamp}";
        }
        else
        {
            message = $"{loggedInUser.SUID}||{loggedInUser.ZID}||{authenticationCode}||{orgCode}||{Timestamp}";
        }
        // The private key is decrypted with "UserName:Password" from the stored record, the same
        // string registration used to encrypt it.
        var userAuthRequest = new UserAuthenticateRequestModel
        {
            AuthCode = authenticationCode,
            ZID = loggedInUser.ZID.ToString(),
            SUID = loggedInUser.SUID.ToString(),
            Signature = SignData(message, EncryptionHelper.Decrypt(loggedInUser.KeyPair, loggedInUser.UserName + ":" + loggedInUser.Password)),
            OrgCode = orgCode,
            TimeStamp = Timestamp,
            TimestampVerify = true
        };

        var authenticationResponse = await _scrampleApiClient.UserInitialAuthenticationAsync(userAuthRequest).ConfigureAwait(true);

        if (authenticationResponse.IsSuccess)
        {
            // For a confirm action, the request is reused with a new timestamp, Confirm set to
            // "yes", and the org code the portal returned. It is signed again, always with the org
            // segment, and sent to the confirmation endpoint.
            if (authenticationResponse.Response?.Action == ConfirmString)
            {
                Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                userAuthRequest.Confirm = "yes";
                userAuthRequest.OrgCode = authenticationResponse.Response.OrgCode;
                userAuthRequest.Signature = SignData($"{loggedInUser.SUID}||{loggedInUser.ZID}||{authenticationCode}||{authenticationResponse.Response.OrgCode}||{Timestamp}", EncryptionHelper.Decrypt(loggedInUser.KeyPair, loggedInUser.UserName + ":" + loggedInUser.Password));
                userAuthRequest.TimeStamp = Timestamp;
                userAuthRequest.TimestampVerify = true;
                var confirmResponse = await _scrampleApiClient.ConfirmAuthentcationVerification(userAuthRequest).ConfigureAwait(true);
                if (confirmResponse.IsSuccess)
                {
                    // Action and OrgCodes are taken from the first response, not the confirmation.
                    // Only IsSuccess and the message reflect the confirmation result.
                    return new AuthentcationResult
                    {
                        IsSuccess = confirmResponse.IsSuccess,
                        ErrorMessage = confirmResponse.Response.alert == null ? ApiErrorHelper.GetError(confirmResponse.Response.ResultCode) : confirmResponse.Response.alert.message,
                        Action = authenticationResponse.Response.Action,
                        OrgCodes = authenticationResponse.Response.OrgCodes
                    };

                }
                return new AuthentcationResult
                {
                    IsSuccess = false,
                    ErrorMessage = confirmResponse.Response.alert == null ? ApiErrorHelper.GetError(confirmResponse.Response.ResultCode) : confirmResponse.Response.alert.message,
                    Action = authenticationResponse.Response.Action,
                    OrgCodes = authenticationResponse.Response.OrgCodes
                };
            }
            else
            {
                // For a successful answer without confirmation, the portal's action, org codes,
                // source and session time are passed straight through.
                return new AuthentcationResult
                {
                    IsSuccess = authenticationResponse.IsSuccess,
                    ErrorMessage = authenticationResponse.Response?.alert == null ? ApiErrorHelper.GetError(authenticationResponse.Response.ResultCode) : authenticationResponse.Response.alert.message,
                    Action = authenticationResponse.Response.Action,
                    OrgCode = authenticationResponse.Response.OrgCode,
                    OrgCodes = authenticationResponse.Response.OrgCodes,
                    Source = authenticationResponse.Response.Source,
                    SessionTime = authenticationResponse.Response.SessionTime
                };
            }
        }
        else if (authenticationResponse.Response.ResultCode == DeviceDeletedUserErrorCode || authenticationResponse.Response.ResultCode == SuidNotExistErrorCode)// added to check If device deleted from the portal or user's SUID not exist at portal.
        {
            // When the portal reports the device deleted or the SUID unknown, the local user is
            // deleted. The failure result below is still returned.
            var userToDelete = await _userRepository.GetUserByIdTrackingAsync(loggedInUser.Id).ConfigureAwait(true);
            if (userToDelete != null)
            {
                await _userRepository.RemoveUserAsync(userToDelete).ConfigureAwait(true);
            }
        }
        // A nonzero ErrorCode always gets the fixed invalid-login message. Otherwise the alert
        // message or the mapped ResultCode is used, and ResultCode is returned so the caller can
        // tell the deletion codes apart.
        return new AuthentcationResult
        {
            IsSuccess = authenticationResponse.IsSuccess,
            ErrorMessage = authenticationResponse.Response.ErrorCode != 0
                ? "Invalid login details. Please try again"
                : authenticationResponse.Response.alert == null ? ApiErrorHelper.GetError(authenticationResponse.Response.ResultCode) : authenticationResponse.Response.alert.message,
            ResultCode = authenticationResponse.Response.ResultCode,
            Action = authenticationResponse.Response.Action,
            OrgCodes = authenticationResponse.Response.OrgCodes
        };
    }

    /// <summary>
    /// Sends the second, signed verification step with the validation code, falling back to the
    /// user's stored org code.
    /// </summary>
    public async Task<AuthentcationResult> FinalLoginVerificationAsync(string validationCode, string authCode, int userId, string orgCode)
    {
        var loggedInUser = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true) ?? throw new UserException("user not found");

        // A null orgCode is replaced by the org code stored for the user, so the signed message
        // always has an org segment, even if that segment is empty.
        var tmporgCode = orgCode;
        if (tmporgCode == null)
        {
            tmporgCode = loggedInUser.OrgCode;
        }

        // The auth code is upper-cased both in the request and in the signed message
        // "SUID||ZID||AUTHCODE||VALIDATION||ORG||TS", so the two stay identical.
        Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        var userAuthRequest = new UserAuthenticateRequestModel
        {
            AuthCode = authCode.ToUpper(),
            ValidationCode = validationCode,
            SUID = loggedInUser.SUID.ToString(),
            ZID = loggedInUser.ZID.ToString(),
            TimeStamp = Timestamp,
            Signature = SignData($"{loggedInUser.SUID}||{loggedInUser.ZID}||{authCode.ToUpper()}||{validationCode}||{tmporgCode}||{Timestamp}", EncryptionHelper.Decrypt(loggedInUser.KeyPair, loggedInUser.UserName + ":" + loggedInUser.Password)),
            OrgCode = tmporgCode,
            TimestampVerify = true
        };

        var authenticationResponse = await _scrampleApiClient.UserFinalAuthenticationAsync(userAuthRequest).ConfigureAwait(true);
        // Only success, Source and the message are returned. No local state changes here, whatever
        // the result.
        return new AuthentcationResult
        {
            IsSuccess = authenticationResponse.IsSuccess,
            Source = authenticationResponse.Response.Source,
            ErrorMessage = authenticationResponse.Response.alert == null ? ApiErrorHelper.GetError(authenticationResponse.Response.ResultCode) : authenticationResponse.Response.alert.message
        };
    }


    /// <summary>
    /// For updating loginstatus true in table as after login true.
    /// </summary>
    public async Task<bool> UpdateUserLoginStatusAsync(UserModel usermodel)
    {
        return await _userRepository.UpdateUserLoginFlagAsync(usermodel.UserId).ConfigureAwait(true);
    }

    /// <summary>
    /// For updating winhello public key after login.
    /// </summary>
    public async Task<bool> UpdateUserWinHelloPublickeyAsync(UserEntity user)
    {
        return await _userRepository.UpdateUserWinHelloPublicKeyAsync(user).ConfigureAwait(true);
    }

    /// <summary>
    /// Return UserEntity by Userid.
    /// </summary>
    public async Task<UserEntity?> GetUserByUserIdEntityAsync(int userid)
    {
        return await _userRepository.GetUserByUserIdEntityAsync(userid).ConfigureAwait(true);
    }

    /// <summary>
    /// Return UserModel by useid.
    /// </summary>
    public async Task<UserModel?> GetUserByUserIdAsync(int userid)
    {
        var request = await _userRepository.GetUserByIdAsync(userid)
            ?? throw new UserException("no user found.");
        return new UserModel()
        {
            KeyPair = request.KeyPair,
            OrgEmail = request.Email,
            SUID = request.SUID.ToString(),
            ZID = request.ZID.ToString(),
            UserName = request.UserName,
            PublicKey = request.PublicKey,
            UserId = request.Id,
            AuthType = request.AuthType
        };
    }

    /// <summary>
    /// Updates the users logout status asynchronous.
    /// </summary>
    public async Task<bool> UpdateUsersLogoutStatusAsync()
    {
        // Uses its own context built from the "Database" setting and DBPassword rather than the
        // repository. The context is disposed when the method returns.
        using var myContext = new SolvirenDBContext(ConfigurationManager.AppSettings["Database"], DBPassword);
        bool isUpdateUsers = false;
        // Every user with IsLoggedIn set is loaded, cleared, and saved one by one, with a
        // SaveChangesAsync call per user.
        var users = await myContext.User.Where(x => x.IsLoggedIn).ToListAsync();
        if (users.Any())
        {
            isUpdateUsers = true;
            foreach (var user in users)
            {
                //this code marks users as logged out before logging in to another user.
                user.IsLoggedIn = false;
                myContext.User.Update(user);
                await myContext.SaveChangesAsync();
            }
        }
        // Audit entries are written only when at least one user was logged in. The method returns
        // true either way.
        if (isUpdateUsers)
        {
            await UpdateAuditLog(users.Select(x => x.UserName).ToList()).ConfigureAwait(true);
        }
        return true;
    }
    /// <summary>
    /// Gets user model based on name.
    /// </summary>
    /// <param name="userName">User name.</param>
    public async Task<IEnumerable<UserModel?>> GetUsersByUserNameAsync(string userName)
    {
        // Only email and username are mapped. A null or empty result gives an empty sequence
        // instead of null.
        var users = await _userRepository.GetRegsiteredUsersAsync(userName).ConfigureAwait(true);
        if (users == null || !users.Any())
        {
            return Enumerable.Empty<UserModel>();
        }

        return users.Select(x => new UserModel
        {
            OrgEmail = x.Email,
            UserName = x.UserName,
        }).ToList();
    }

    public async Task<UserModel> GetSingleUserAsync()
    {
        // With no user, an empty UserModel is returned instead of null, so callers have to inspect
        // its fields.
        var user = await _userRepository.GetUserAsync();
        if (user == null)
        {
            return new UserModel();
        }
        return new UserModel
        {
            OrgEmail = user.Email,
            UserName = user.UserName,
            CreatedOn = user.CreatedOn
        };
    }

    public async Task<IEnumerable<UserModel>> GetAllUsersAsync()
    {
        var users = await _userRepository.GetAllUsersAsync();
        // A null or empty repository result gives an empty sequence rather than null.
        if (users == null || !users.Any())
        {
            return Enumerable.Empty<UserModel>();
        }

        return users.Select(x => new UserModel
        {
            OrgEmail = x.Email,
            UserName = x.UserName,
            OrgName = x.OrgName,
            UserId = x.Id,
            AuthType = x.AuthType,
        }).ToList();
    }
    public async Task<int> GetUsersCountAsync()
    {
        return await _userRepository.GetUsersCountAsync();
    }

    /// <summary>
    /// Deletes inactive users with given userModel.
    /// </summary>
    public async Task<bool> RemoveInactiveUsers(List<AuthHistoryModel> userModel)
    {
        // Returns false for a null or empty list. Otherwise the users matching the usernames are
        // removed, and the method returns true however many matched.
        if (userModel == null || !userModel.Any())
        {
            return false;
        }
        var users = new List<UserEntity>();
        users = await _userRepository.GetUsersByUserNameAsync(userModel.Select(x => x.Username).ToList());
        await _userRepository.RemoveInactiveUsersAsync(users).ConfigureAwait(true);
        return true;
    }


    /// <summary>
    /// Gets inactive users with given days of inactivity.
    /// </summary>
    public async Task<List<AuthHistoryModel>> GetInactiveUsersAsync(int days)
    {
        var users = await _userRepository.GetAllUsersAsync();
        var registeredUsers = new List<AuthHistoryModel>();

        // Users who have logged in are measured from LastLoggedAt, and the rest from CreatedOn.
        // Each user is therefore checked once, and CreatedDate records which date was used.
        var isEntry = users.Where(x => x.LastLoggedAt != null);
        var notEntry = users.Where(x => x.LastLoggedAt == null);
        // Whole calendar days are counted from the date parts only. For example, a last login at
        // 23:59 on the 1st and a check at 00:01 on the 4th gives 3 days, which is included when
        // days is 3.
        registeredUsers.AddRange(isEntry.Where(x => ((int?)(DateTime.Now.Date - x.LastLoggedAt.Value.Date).Days) >= days).Select(x => new AuthHistoryModel { CreatedDate = x.LastLoggedAt.Value, SUID = x.SUID, Username = x.UserName }).ToList());
        registeredUsers.AddRange(notEntry.Where(x => ((int?)(DateTime.Now.Date - x.CreatedOn.Date).Days) >= days).Select(x => new AuthHistoryModel { CreatedDate = x.CreatedOn, SUID = x.SUID, Username = x.UserName }).ToList());
        return registeredUsers;
    }

    /// <summary>
    /// Generates a pair of Public/Private RSA keys based on 2048 bits
    /// </summary>
    /// <returns>Private,Public keys to create a USer with key pair properties </returns>
    private static (string privateKey, string publicKey) GenerateKeyPair()
    {
        // Creates a new 2048-bit RSA key and exports both halves as strings through RSAKeyHelper.
        // The provider is disposed on return.
        using var rsa = new RSACryptoServiceProvider(2048);
        var privateKey = RSAKeyHelper.ExportPrivateKey(rsa, true, true);
        var publicKey = RSAKeyHelper.ExportPublicKey(rsa, true, true);
        return (privateKey, publicKey);
    }


    private static string SignData(string data, string privateKey)
    {
        // The message is signed as UTF-8 bytes with SHA-256 and PKCS#1 v1.5 padding, and the
        // signature is returned as Base64.
        var dataBytes = Encoding.UTF8.GetBytes(data);
        using var rsa = RSAKeyHelper.ImportPrivateKey(privateKey);
        var signedData = rsa.SignData(dataBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return Convert.ToBase64String(signedData);
    }

    /// <summary>
    /// A new key pair and a new random ZID are made for each attempt. When the portal rejects the
    /// request, both are discarded and nothing is stored locally.
    /// </summary>
    private async Task<UserRegistrationResponseDto> ExecuteUserFinalRegistartionAsync(string orgEmail, string activationCode, string password)
    {
        // Generate a new public/private key pair
        var (privateKey, publicKey) = GenerateKeyPair();
        var model = new UserFinalRegistrationModel
        {
            OrgEmail = orgEmail,
            ActivationCode = activationCode,
            PublicKey = publicKey,
            TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
            ZID = Guid.NewGuid(),
        };

        // Only the public key is sent. The private key never leaves this method except in
        // encrypted form.
        var registrationResponse = await _scrampleApiClient.UserRegistrationAsync(model).ConfigureAwait(true);

        if (!registrationResponse.IsSuccess)
        {
            // Failure returns ErrorCode and ResultCode only. The caller maps ResultCode to a
            // message.
            return new UserRegistrationResponseDto
            {
                IsSuccess = registrationResponse.IsSuccess,
                ErrorCode = registrationResponse.Response.ErrorCode,
                ResultCode = registrationResponse.Response.ResultCode
            };
        }
        // The password is stored as its SHA-256 hash, and the private key is encrypted under
        // "UserName:hash". Other methods rebuild exactly that string from UserName and Password to
        // decrypt it. IsHashed marks the stored form and AuthType records PIN entry.
        UserEntity user = new UserEntity
        {
            UserName = registrationResponse.Response.UserName,
            Password = SHA256Helper.ComputeSha256Hash(password),
            SUID = new Guid(registrationResponse.Response.SUID),
            ZID = model.ZID,
            CreatedOn = DateTime.Now,
            KeyPair = EncryptionHelper.Encrypt(privateKey, registrationResponse.Response.UserName + ":" + SHA256Helper.ComputeSha256Hash(password)),
            Email = orgEmail,
            PublicKey = publicKey,
            OrgName = registrationResponse.Response.OrgName,
            OrgCode = registrationResponse.Response.OrgCode,
            IsHashed = true,
            AuthType = ResourceFile.PinEntry,
        };
        await _userRepository.AddUser(user).ConfigureAwait(true);
        return new UserRegistrationResponseDto
        {
            IsSuccess = true,
            UserName = registrationResponse.Response.UserName
        };
    }


    /// <summary>
    /// Adds one logout audit entry per username. It always returns true.
    /// </summary>
    private async Task<bool> UpdateAuditLog(List<string> userNames)
    {
        foreach (var name in userNames)
        {
            var model = new AuditLogDto
            {
                Action = Enums.Action.Logout.ToString(),
                Status = Status.Success.ToString(),
                CreatedBy = name,
                Info = "Sucessfully logged out"
            };
            _auditLogService.AddAuditLog(model);
        }
        return true;
    }


    /// <summary>
    /// Checks if an Email and an ActivationCode are existing in portal.
    /// </summary>
    public async Task<UserRegistrationResponseDto> CheckEmailExistInPortalAsync(string email, string invitationCode)
    {
        // An unsigned check that marks the request as coming from the desktop client. The org code
        // the portal returns is passed back to the caller.
        var emailActivationCodeModel = new UserInitialRegistration
        {
            ActivationCode = invitationCode,
            TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
            OrgEmail = email,
            type = "desktop"
        };
        var emailActivationCodeResponse = await _scrampleApiClient.CheckEmailorActivationCodeExistAsync(emailActivationCodeModel).ConfigureAwait(true);

        return new UserRegistrationResponseDto
        {
            ErrorCode = emailActivationCodeResponse.Response.ErrorCode,
            ErrorMessage = emailActivationCodeResponse.Response.alert == null ? ApiErrorHelper.GetError(emailActivationCodeResponse.Response.ResultCode) : emailActivationCodeResponse.Response.alert.message,
            IsSuccess = emailActivationCodeResponse.IsSuccess,
            OrgCode = emailActivationCodeResponse.Response.OrgCode
        };
    }
    /// <summary>
    /// Remove the user from database when the portal reports the device as deleted.
    /// </summary>
    public async Task<UserRegistrationResponseDto> RemoveDeviceDeletedUserAsync(string email, string suid)
    {
        var deviceDeletedResponse = await _scrampleApiClient.RemoveDeviceDeletedUserAsync(email, suid).ConfigureAwait(true);
        // Only DeviceDeletedUserErrorCode leads to a local delete, found by email with a tracking
        // lookup. The same response fields are returned whether or not a local user matched.
        if (deviceDeletedResponse.Response.ResultCode == DeviceDeletedUserErrorCode)
        {
            var userToDelete = await _userRepository.GetUserByEmailWithTrackingAsync(email).ConfigureAwait(true);
            if (userToDelete != null)
            {
                await _userRepository.RemoveUserAsync(userToDelete).ConfigureAwait(true);
                return new UserRegistrationResponseDto
                {
                    ErrorCode = deviceDeletedResponse.Response.ErrorCode,
                    ErrorMessage = deviceDeletedResponse.Response.alert == null ? ApiErrorHelper.GetError(deviceDeletedResponse.Response.ResultCode) : deviceDeletedResponse.Response.alert.message,
                    IsSuccess = deviceDeletedResponse.IsSuccess,
                    ResultCode = deviceDeletedResponse.Response.ResultCode
                };
            }
        }
        return new UserRegistrationResponseDto
        {
            ErrorCode = deviceDeletedResponse.Response.ErrorCode,
            ErrorMessage = deviceDeletedResponse.Response.alert == null ? ApiErrorHelper.GetError(deviceDeletedResponse.Response.ResultCode) : deviceDeletedResponse.Response.alert.message,
            IsSuccess = deviceDeletedResponse.IsSuccess,
            ResultCode = deviceDeletedResponse.Response.ResultCode
        };
    }

    public async Task<VersionResponseModel> GetLatestVersionAsync()
    {
        var response = await _scrampleApiClient.GetVersionAsync();
        // Only the ErrorCode from the version response is copied into the result.
        var version = new VersionResponseModel
        {
            ErrorCode = response.Response.ErrorCode,
        };
        return version;
    }


    /// <summary>
    /// Send Delete Device Request to portal for request for approval
    /// </summary>
    public async Task<UserRegistrationResponseDto> DeviceDeleteFromDesktopAsync(int userId)
    {
        var user = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true) ?? throw new UserException("user not found");
        // Signs "SUID||ZID||TS" with the user's decrypted private key. RequestZid is the user's
        // own ZID, and the request asks the portal to remove the device. No local record is
        // deleted here.
        Timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        var model = new DeviceDeleteDesktopModel
        {
            SUID = user.SUID.ToString(),
            ZID = user.ZID.ToString(),
            RequestZid = user.ZID.ToString(),
            Signature = SignData($"{user.SUID}||{user.ZID}||{Timestamp}", EncryptionHelper.Decrypt(user.KeyPair, user.UserName + ":" + user.Password)),
            TimeStamp = Timestamp,
            action = "remove",
            TimestampVerify = true
        };

        var authenticationResponse = await _scrampleApiClient.RemoveDeviceDeleteFromDesktopAsync(model).ConfigureAwait(true);

        return new UserRegistrationResponseDto
        {
            ErrorCode = authenticationResponse.Response.ErrorCode,
            ErrorMessage = authenticationResponse.Response.alert == null ? ApiErrorHelper.GetError(authenticationResponse.Response.ResultCode) : authenticationResponse.Response.alert.message,
            ResultCode = authenticationResponse.Response.ResultCode,
            IsSuccess = authenticationResponse.IsSuccess
        };
    }

    public async Task<UserExistResponseModel> GetAllNonExistingUsersFromDBAsync()
    {
        var users = new List<UserEntity>();
        var userExistance = new List<UserExistanceRequestModel>();
        // Every local user's name, org code, SUID and ZID is sent in a single existence check.
        users.AddRange(await _userRepository.GetAllUsersAsync());
        foreach (var user in users)
        {
            userExistance.Add(new UserExistanceRequestModel()
            {
                UserName = user.UserName,
                OrgCode = user.OrgCode,
                SUID = user.SUID.ToString(),
                ZID = user.ZID.ToString()
            });
        }

        var response = await _scrampleApiClient.UserExistanceCheckAsync(userExistance);
        // The portal's list of users to delete is passed back. The caller does the deleting; this
        // method removes nothing.
        return new UserExistResponseModel
        {
            ErrorCode = response.Response.ErrorCode,
            ResultCode = response.Response.ResultCode,
            NonExistingUsers = new NonExistingUsersInfo
            {
                ResultCode = response.Response.ResultCode,
                UserToDelete = response.Response.NonExistingUsers.UserToDelete
            }
        };
    }
    public async Task<UserRegistrationResponseDto> UserRegistrationWinHelloAsync(UserRegistrationRequest request)
    {
        // Only Email is checked. Password and the Windows Hello public key are passed on
        // unchecked.
        if (request.Email is null)
        {
            throw new ArgumentNullException(nameof(request.Email));
        }
        var finalRegistrationResponse = await UserFinalRegistartionWinHelloAsync(request.Email, request.ActivationCode, request.Password, request.PublickeyWinhello).ConfigureAwait(true);

        return new UserRegistrationResponseDto
        {
            IsSuccess = finalRegistrationResponse.IsSuccess,
            UserName = finalRegistrationResponse.UserName,
            ErrorMessage = finalRegistrationResponse.alert == null ? ApiErrorHelper.GetError(finalRegistrationResponse.ResultCode) : finalRegistrationResponse.alert.message
        };
    }
    /// <summary>
    /// Follows the same registration flow as the PIN path. The differences are that AuthType is set
    /// to WinHello and the supplied Windows Hello public key is stored alongside the generated RSA
    /// key pair.
    /// </summary>
    public async Task<UserRegistrationResponseDto> UserFinalRegistartionWinHelloAsync(string orgEmail, string activationCode, string password, string winhellopublicKey)
    {
        // Generate a new public/private key pair
        var (privateKey, publicKey) = GenerateKeyPair();
        var model = new UserFinalRegistrationModel
        {
            OrgEmail = orgEmail,
            ActivationCode = activationCode,
            PublicKey = publicKey,
            TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
            ZID = Guid.NewGuid(),
        };

        var registrationResponse = await _scrampleApiClient.UserRegistrationAsync(model).ConfigureAwait(true);

        if (!registrationResponse.IsSuccess)
        {
            return new UserRegistrationResponseDto
            {
                IsSuccess = registrationResponse.IsSuccess,
                ErrorCode = registrationResponse.Response.ErrorCode,
                ResultCode = registrationResponse.Response.ResultCode
            };
        }
        UserEntity user = new UserEntity
        {
            UserName = registrationResponse.Response.UserName,
            Password = SHA256Helper.ComputeSha256Hash(password),
            SUID = new Guid(registrationResponse.Response.SUID),
            ZID = model.ZID,
            CreatedOn = DateTime.Now,
            KeyPair = EncryptionHelper.Encrypt(privateKey, registrationResponse.Response.UserName + ":" + SHA256Helper.ComputeSha256Hash(password)),
            Email = orgEmail,
            PublicKey = publicKey,
            OrgName = registrationResponse.Response.OrgName,
            OrgCode = registrationResponse.Response.OrgCode,
            IsHashed = true,
            AuthType = ResourceFile.WinHello,
            WinHelloPubKey = winhellopublicKey
        };
        await _userRepository.AddUser(user).ConfigureAwait(true);
        return new UserRegistrationResponseDto
        {
            IsSuccess = true,
            UserName = registrationResponse.Response.UserName
        };
    }
    public async Task<ConfigValuesModel?> GetConfigValuesAsync()
    {
        // Asks the portal for the desktop configuration. It returns null when the response has no
        // DesktopConfig, and otherwise copies each setting into a new model.
        var response = await _scrampleApiClient.GetConfigValuesAsync(
            new ConfigRequestModel
            {
                RequestType = "desktopConfig"
            });
        if (response.Response.DesktopConfig != null)
        {
            return new ConfigValuesModel
            {
                ErrorCode = response.Response.ErrorCode,
                ResultCode = response.Response.ResultCode,
                DesktopConfig = new DesktopConfigInfo
                {
                    DesktopUserInActivityThreshold = response.Response.DesktopConfig.DesktopUserInActivityThreshold,
                    DesktopIdleSession = response.Response.DesktopConfig.DesktopIdleSession,
                    DesktopMaxSession = response.Response.DesktopConfig.DesktopMaxSession,
                    DesktopForceLogout = response.Response.DesktopConfig.DesktopForceLogout,
                    MaxLoginAttempts = response.Response.DesktopConfig.MaxLoginAttempts,
                    LockoutDurationMinutes = response.Response.DesktopConfig.LockoutDurationMinutes,
                    MaxRemoveAccountLoginAttempts = response.Response.DesktopConfig.MaxRemoveAccountLoginAttempts,
                    DesktopAppScreenShareDisabled = response.Response.DesktopConfig.DesktopAppScreenShareDisabled,
                    HelpDocumentationUrl = response.Response.DesktopConfig.HelpDocumentationUrl
                }
            };
        }
        return null;
    }
}
