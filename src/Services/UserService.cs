/*
 * Manages the local user accounts of a desktop client: PIN login with lockout, PIN and Windows
 * Hello registration, two-step login verification against a remote API, and cleanup of inactive or
 * remotely removed users. Local data goes through IUserRepository and remote calls go through
 * IScrampleApiClient, whose HttpEnvelope replies ExtractError turns into a success flag, a
 * non-null payload, an error code and an error message. Registration makes an RSA key pair, sends
 * the public key, and stores the private key encrypted under the user name joined to the SHA-256
 * hash of the PIN. The verification and device-removal calls rebuild that same key from the stored
 * hash, decrypt the private key and pass it to the API client. Failed-login counts and soft-lock
 * times live in the database, while the count of wrong PINs after a lockout lives only in this
 * instance's memory.
 */
using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Exceptions;
using Solviren.App.Desktop.Services.Helper;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using System.ComponentModel.DataAnnotations;
using Solviren.App.Desktop.Resource;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Services
{
    /// <summary>
    /// Login does not stop at a single failure: repeated wrong PINs lead to a message, then a timed
    /// soft lock, then a further count that ends with the account being deleted.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IUserRepository _userRepository;
        private readonly IScrampleApiClient _scrampleApiClient;
        private readonly IAuditLogService _auditLogService;
        /// <summary>
        /// With fewer failed attempts than this, a wrong PIN gets only the plain "Invalid PIN"
        /// message, with no count of remaining tries.
        /// </summary>
        private const int messageLimit = 2;
        /// <summary>
        /// Value of the action field in the initial verification reply that makes
        /// IntialLoginVerificationAsync send a second, confirming request.
        /// </summary>
        private const string ConfirmString = "confirm";
        /// <summary>
        /// Wrong PINs entered after a soft lock has expired, keyed by user id. It is kept only in
        /// memory, so it starts over for a new service instance, and it is cleared on a successful
        /// login or when the account is deleted.
        /// </summary>
        private readonly Dictionary<int, int> afterlockoutCount = new();
        private readonly string DBPassword = ConfigurationManager.AppSettings["DBPassword"];
        public UserService(IUserRepository userRepository, IAuditLogService auditLogService, IScrampleApiClient scrampleApiClient)
        {
            _auditLogService = auditLogService;
            _userRepository = userRepository;
            _scrampleApiClient = scrampleApiClient;
        }

        /// <summary>
        /// Checks the PIN against the stored Password with plain string inequality, so the caller
        /// must pass the value in the form stored at registration. Every rejection is a thrown
        /// UserException whose message the user sees. A success returns a UserModel that carries
        /// the entered password, not the stored one.
        /// </summary>
        public async Task<UserModel> LoginAsync(string username, string password, string selectedOrgName)
        {
            if (username == null) throw new ArgumentNullException(nameof(username));
            if (password == null) throw new ArgumentNullException(nameof(password));

            // A non-null org name narrows the lookup to that organisation. This matters when one
            // user name is registered under several organisations.
            var user = selectedOrgName != null ? await _userRepository.GetUserByUserNameOrgNameAsync(username, selectedOrgName).ConfigureAwait(true) : await _userRepository.GetUserByUserNameAsync(username).ConfigureAwait(true);

            if (user == null) throw new UserException("no user found");

            // An expired soft lock is cleared first, so that a user whose lock has run out is
            // judged again on the PIN instead of being rejected.
            await ResetSoftLock(user);

            // Reloads the user because ResetSoftLock changed the row in the repository and not the
            // entity already in hand.
            user = await ReloadUserAsync(user.Id).ConfigureAwait(true);

            if (user.SoftLockTime != null)
            {
                // The difference is negative while the lock runs, so negating it gives the minutes
                // left. With 15 lockout minutes and a lock set 6 minutes ago, now minus (lock +
                // 15) is -9, so the message shows 9.
                var dateTimeDiff = DateTime.Now - user.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes);
                int min = -(int)Math.Round(dateTimeDiff.TotalMinutes);
                throw new UserException(String.Join(" ", string.Format(ResourceFile.Message_SoftLockout, min)));
            }

            if (password != user.Password)
            {
                // The failure counter is raised in the repository before any check, so the checks
                // below see the count including this attempt.
                await _userRepository.UpdateUserFailedLoginFlagAsync(user.Id).ConfigureAwait(true);
                user = await ReloadUserAsync(user.Id).ConfigureAwait(true);

                // The lock time is set only when the count equals the limit exactly. Later
                // failures that push the count past it fall through to the post-lockout counter
                // below, as long as the stored count stays above the limit.
                if (user.FailedLogin == GlobalVariables.UserLoginFailed)
                {
                    await _userRepository.UpdateUserLockOutTimeFlagAsync(user.Id).ConfigureAwait(true);
                }
                // Reloads again so that SoftLockTime reflects a lock that may have just been set.
                user = await ReloadUserAsync(user.Id).ConfigureAwait(true);

                if (user.FailedLogin < messageLimit)
                {
                    throw new UserException("Invalid PIN");
                }
                else if (user.FailedLogin >= messageLimit && user.FailedLogin < GlobalVariables.UserLoginFailed)
                {
                    // The first placeholder is the number of tries left. With a limit of 5 and
                    // FailedLogin at 3, the message says 2 tries remain and gives the lockout
                    // minutes.
                    throw new UserException(String.Join(" ", string.Format(ResourceFile.Message_LoginFailedAttempt, GlobalVariables.UserLoginFailed - user.FailedLogin, GlobalVariables.UserLockoutMinutes)));
                }

                // Reached on the failure that hit the limit exactly, because the lock was set just
                // above. The minutes shown are then close to the full lockout duration.
                if (user.SoftLockTime != null)
                {
                    var dateTimeDiff = DateTime.Now - user.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes);
                    int min = -(int)Math.Round(dateTimeDiff.TotalMinutes);
                    throw new UserException(String.Join(" ", string.Format(ResourceFile.Message_SoftLockout, min)));
                }

                // Runs only after an expired lock has been cleared while the stored count is still
                // at or past the limit. Each wrong PIN then spends one of
                // GlobalVariables.LockoutAfterSoftLock extra chances.
                if (user.SoftLockTime == null && afterlockoutCount.GetValueOrDefault(user.Id) < GlobalVariables.LockoutAfterSoftLock && user.FailedLogin >= GlobalVariables.UserLoginFailed)
                {
                    afterlockoutCount[user.Id] = afterlockoutCount.GetValueOrDefault(user.Id) + 1;
                    // Shows the chances left before this attempt was counted. With
                    // LockoutAfterSoftLock 3, the first wrong PIN raises the counter to 1 and
                    // shows 3, and the third raises it to 3 and shows 1. The next failure fails
                    // the "< 3" test and goes to permanent removal.
                    throw new UserException(string.Join(" ", string.Format(ResourceFile.Message_IncorrectPinAfterLockout, (GlobalVariables.LockoutAfterSoftLock - (afterlockoutCount[user.Id]-1)))));
                }
                else if (afterlockoutCount.GetValueOrDefault(user.Id) >= GlobalVariables.LockoutAfterSoftLock)
                {
                    // The in-memory counter is dropped before the account is deleted, so no stale
                    // entry is left for a reused id.
                    afterlockoutCount.Remove(user.Id);
                    // Fetches a tracked entity because RemoveUserAsync is given the tracked
                    // instance, as the other removal paths in this class also do.
                    var permananentlockeduser = await _userRepository.GetUserByIdTrackingAsync(user.Id).ConfigureAwait(true);
                    if (permananentlockeduser != null)
                    {
                        await _userRepository.RemoveUserAsync(permananentlockeduser).ConfigureAwait(true);
                    }
                    throw new UserException(ResourceFile.Message_PermanentLockout);

                }
                // Fallback for a failed PIN that matched none of the branches above.
                throw new UserException("Unhandled Exception");
            }
            else
            {
                // The success path clears the stored failure count and the in-memory post-lockout
                // count, so the next wrong PIN starts the sequence from the beginning.
                await _userRepository.UpdateUserFailedLoginResetFlagAsync(user.Id).ConfigureAwait(true);
                afterlockoutCount.Remove(user.Id);
                // Every user still marked as logged in is logged out, with an audit entry each,
                // before this user is flagged as logged in.
                await UpdateUsersLogoutStatusAsync().ConfigureAwait(true);
                await _userRepository.UpdateUserLoginFlagAsync(user.Id).ConfigureAwait(true);
                return new UserModel()
                {
                    KeyPair = user.KeyPair,
                    OrgEmail = user.Email,
                    Password = password,
                    SUID = user.SUID.ToString(),
                    UserId = user.Id,
                    UserName = user.UserName,
                    ZID = user.ZID.ToString()
                };
            }
        }

        /// <summary>
        /// Used by LoginAsync after each repository update to read the current row. Unlike the
        /// plain getters, it throws UserException when the row no longer exists.
        /// </summary>
        public async Task<UserEntity> ReloadUserAsync(int userid)
        {
            var user = await _userRepository.GetUserByIdTrackingAsync(userid).ConfigureAwait(true);

            if (user == null) throw new UserException("no user found");

            return user;
        }

        /// <summary>
        /// Deletes the local accounts whose user names appear in the given history entries. It
        /// returns false only for a null or empty list, and returns true even when no stored user
        /// matched a name.
        /// </summary>
        public async Task<bool> RemoveInactiveUsers(List<AuthHistoryModel> userModel)
        {
            if (userModel != null && userModel.Any())
            {
                var userList = await _userRepository.GetUsersByUserNameAsync(userModel.Select(x => x.Username).ToList()).ConfigureAwait(true);
                await _userRepository.RemoveInactiveUsersAsync(userList).ConfigureAwait(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the lock only once it has expired. A lock set at 10:00 with 15 lockout minutes is
        /// cleared by a call after 10:15, while earlier calls leave it in place.
        /// </summary>
        public async Task ResetSoftLock(UserEntity user)
        {
            if (user.SoftLockTime != null && user.SoftLockTime.Value.AddMinutes(GlobalVariables.UserLockoutMinutes) < DateTime.Now)
            {
                await _userRepository.UpdateUserLockOutTimeResetFlagAsync(user.Id).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Registration with a PIN requires both email and password. The Windows Hello variant
        /// below requires only the email.
        /// </summary>
        public async Task<UserRegistrationResponseDto> UserRegistrationAsync(UserRegistrationRequest request)
        {
            if (request.Password == null) throw new System.ArgumentNullException(nameof(request.Password));
            if (request.Email == null) throw new System.ArgumentNullException(nameof(request.Email));

            return await UserFinalRegistartionAsync(request.Email, request.ActivationCode, request.Password).ConfigureAwait(true);
        }

        public async Task<UserRegistrationResponseDto> UserRegistrationWinHelloAsync(UserRegistrationRequest request)
        {
            if (request.Email == null) throw new System.ArgumentNullException(nameof(request.Email));

            return await UserFinalRegistartionWinHelloAsync(request.Email, request.ActivationCode, request.Password, request.PublickeyWinhello).ConfigureAwait(true);
        }

        public async Task<UserEntity> GetUserByUserNameAsync(string username)
        {
            return await _userRepository.GetUserByUserNameAsync(username).ConfigureAwait(true);
        }

        public async Task<UserEntity> GetUserByIdTrackingAsync(int id)
        {
            return await _userRepository.GetUserByIdTrackingAsync(id).ConfigureAwait(true);
        }

        public async Task<UserEntity> GetUserByEmailAsync(string email)
        {
            return await _userRepository.GetUserByEmailAsync(email).ConfigureAwait(true);
        }

        public async Task<List<UserEntity>> GetAllUsersByEmailAsync(string email)
        {
            return await _userRepository.GetAllUsersByEmailAsync(email).ConfigureAwait(true);
        }

        public async Task<UserEntity> GetUserByZidAsync(string zid)
        {
            return await _userRepository.GetUserByZidAsync(zid).ConfigureAwait(true);
        }


        public async Task<UserModel> GetUserByUserIdAsync(int userid)
        {
            var user = await _userRepository.GetUserByIdAsync(userid).ConfigureAwait(true) ?? throw new UserException("no user found.");
            return new UserModel()
            {
                KeyPair = user.KeyPair,
                OrgEmail = user.Email,
                SUID = user.SUID.ToString(),
                ZID = user.ZID.ToString(),
                UserName = user.UserName,
                PublicKey = user.PublicKey,
                UserId = user.Id,
                AuthType = user.AuthType
            };
        }

        public async Task<UserEntity> GetUserByUserIdEntityAsync(int userid)
        {
            return await _userRepository.GetUserByUserIdEntityAsync(userid).ConfigureAwait(true);
        }

        public async Task<IEnumerable<UserEntity>> GetAllEncryptedUsersAsync()
        {
            return await _userRepository.GetAllEncryptedUsersAsync().ConfigureAwait(true);
        }

        public async Task<bool> UpdateWithHashedPasswordAsync(UserEntity users)
        {
            return await _userRepository.UpdateWithHashedPasswordAsync(users).ConfigureAwait(true);
        }

        /// <summary>
        /// First step of a two-step login. The code the user gives is sent with the stored ZID and
        /// SUID. A "confirm" action in the reply triggers a second request, and an unknown ZID or
        /// SUID in the error deletes the local account. The result tells the caller which action or
        /// organisations the server asked for next.
        /// </summary>
        public async Task<AuthentcationResult> IntialLoginVerificationAsync(string authCode, int userId, string selectedOrg)
        {
            // The org code taken from the auth code wins over selectedOrg. It falls back to
            // selectedOrg only for codes that hold no org part.
            var (guid, orgCode) = ParseAuthCode(authCode, selectedOrg);
            UserEntity userEntity;

            userEntity = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true);

            if (userEntity == null)
            {
                throw new UserException("user not found");
            }

            var userModel = new UserAuthenticateRequestModel
            {
                AuthCode = guid,
                ZID = userEntity.ZID.ToString(),
                SUID = userEntity.SUID.ToString(),
                OrgCode = orgCode
            };

            // The key string is the user name joined by a colon to the stored Password. Because
            // Password holds the SHA-256 hash, this rebuilds the same key used to encrypt KeyPair
            // at registration.
            var privateKey = EncryptionHelper.Decrypt(userEntity.KeyPair, userEntity.UserName + ":" + userEntity.Password);

            var response = await _scrampleApiClient.UserInitialAuthenticationAsync(userModel, orgCode, privateKey).ConfigureAwait(true);

            var (isSuccess, loginResponse, errorCode, errorMessage) = ExtractError(response);

            if (isSuccess)
            {
                // On a confirm action, the same request is sent again with Confirm set to "yes"
                // and the org code from the reply. The request is routed to the stored org code
                // when the reply's org code is blank.
                if (loginResponse.Action == ConfirmString)
                {
                    userModel.Confirm = "yes";
                    userModel.OrgCode = loginResponse.OrgCode;
                    var orgCodeSelect = string.IsNullOrWhiteSpace(loginResponse.OrgCode) ? userEntity.OrgCode : loginResponse.OrgCode;
                    response = await _scrampleApiClient.ConfirmAuthentcationVerification(userModel, orgCodeSelect, privateKey).ConfigureAwait(true);
                    var (isConfirmSucccess, confirmResponse, confimErrorCode, confirmErrorMessage) = ExtractError(response);

                    // The result takes its success flag and message from the confirmation, but its
                    // action and org list from the first reply.
                    return new AuthentcationResult()
                    {
                        IsSuccess = isConfirmSucccess,
                        ErrorMessage = confirmErrorMessage,
                        Action = loginResponse.Action,
                        OrgCodes = loginResponse.OrgCodes
                    };


                }

                return new AuthentcationResult()
                {
                    IsSuccess = true,
                    Action = loginResponse.Action,
                    OrgCode = loginResponse.OrgCode,
                    OrgCodes = loginResponse.OrgCodes,
                    Source = loginResponse.Source,
                    SessionTime = loginResponse.SessionTime,
                    Code = loginResponse.Code,
                };
            }
            else
            {

                // These two codes mean the server no longer knows this device or user, so the
                // local account is removed. The result still reports the failure to the caller.
                if (errorCode == "ZID_DOESNOT_EXIST" || errorCode == "SUID_DOESNOT_EXIST")
                {
                    userEntity = await _userRepository.GetUserByIdTrackingAsync(userEntity.Id).ConfigureAwait(true);
                    if (userEntity != null)
                    {
                        await _userRepository.RemoveUserAsync(userEntity).ConfigureAwait(true);
                    }
                }

                return new AuthentcationResult()
                {
                    IsSuccess = false,
                    ErrorMessage = errorMessage,
                    Action = loginResponse.Action,
                    OrgCodes = loginResponse.OrgCodes,
                    Code = errorCode
                };
            }
        }

        // The request code as the server knows it: taken out of a link's id or an ORG:code, a
        // typed code in capitals.
        private static (string Guid, string OrgCode) ParseAuthCode(string authCode, string selectedOrgCode)
        {
            // A link is reduced to its "id" query parameter, or to an empty string when there is
            // none. A string that starts with "http" but is not an absolute URI makes the Uri
            // constructor throw UriFormatException.
            if (authCode.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                var uri = new Uri(authCode);
                authCode = System.Web.HttpUtility.ParseQueryString(uri.Query)["id"] ?? string.Empty;
            }
            var guid = string.Empty;
            var orgCode = string.Empty;
            // This test runs before the colon test, so a "lid" code is kept whole even if it
            // contains a colon.
            if (authCode.StartsWith("lid", StringComparison.OrdinalIgnoreCase))
            {
                guid = authCode;
                orgCode = selectedOrgCode;

            }
            else if (authCode.Contains(":"))
            {
                // "ABC:1234" gives org "ABC" and code "1234". A string with two or more colons,
                // such as "a:b:c", has more than two parts, so both values stay empty.
                var parts = authCode.Split(':');
                if (parts.Length == 2)
                {
                    orgCode = parts[0];
                    guid = parts[1];
                }
            }
            else if (Guid.TryParse(authCode, out _))
            {
                // A well-formed GUID is passed on with its letter case unchanged.
                guid = authCode;
                orgCode = selectedOrgCode;
            }
            else
            {
                // Any other typed code is sent in capitals. "ab12cd" becomes "AB12CD" with the
                // selected org code.
                guid = authCode.ToUpper();
                orgCode = selectedOrgCode;
            }
            return (guid, orgCode);
        }

        /// <summary>
        /// Second step of the login: sends the validation code with the same auth code. It returns
        /// only success, the source and the error message, and leaves local data unchanged.
        /// </summary>
        public async Task<AuthentcationResult> FinalLoginVerificationAsync(string validationCode, string authCode, int userId, string orgCode)
        {
            var userEntity = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true);



            if (userEntity == null)
            {
                throw new UserException("user not found");
            }


            var requestOrgCode = orgCode;
            // A null org code falls back to the organisation stored with the user. ParseAuthCode
            // still receives the original value, but only its Guid part is used here.
            if (requestOrgCode == null)
            {
                requestOrgCode = userEntity.OrgCode;
            }

            var model = new UserAuthenticateRequestModel
            {
                AuthCode = ParseAuthCode(authCode, orgCode).Guid,
                ValidationCode = validationCode,
                ZID = userEntity.ZID.ToString(),
                SUID = userEntity.SUID.ToString(),
                OrgCode = requestOrgCode
            };
            var privateKey = EncryptionHelper.Decrypt(userEntity.KeyPair, userEntity.UserName + ":" + userEntity.Password);
            var response = await _scrampleApiClient.UserFinalAuthenticationAsync(model, requestOrgCode, privateKey).ConfigureAwait(true);

            var (isSuccess, loginResponse, _, errorMessage) = ExtractError(response);

            return new AuthentcationResult()
            {
                IsSuccess = isSuccess,
                Source = loginResponse.Source,
                ErrorMessage = errorMessage
            };
        }

        public async Task<bool> UpdateUserLoginStatusAsync(UserModel usermodel)
        {
            return await _userRepository.UpdateUserLoginFlagAsync(usermodel.UserId).ConfigureAwait(true);
        }

        /// <summary>
        /// Asks the server whether an email or invitation code can register from the desktop. The
        /// timestamp is local time in yyyyMMddHHmmss form, for example 20240105093000 for 09:30:00.
        /// </summary>
        public async Task<UserRegistrationResponseDto> CheckEmailExistInPortalAsync(string email, string invitationCode)
        {
            var response = await _scrampleApiClient.CheckEmailorActivationCodeExistAsync(new UserInitialRegistration
            {
                ActivationCode = invitationCode,
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
                OrgEmail = email,
                type = "desktop"

            }).ConfigureAwait(true);
            var (isSuccess, userRegistrationResponse, errorCode, _) = ExtractError(response);

            return new UserRegistrationResponseDto
            {
                ErrorMessage = response.Error?.Message ?? userRegistrationResponse.ErrorMessage,
                Code = errorCode,
                IsSuccess = isSuccess,
                OrgCode = userRegistrationResponse.OrgCode,
                UserName = userRegistrationResponse.UserName,
                alert = userRegistrationResponse.alert
            };
        }

        /// <summary>
        /// The local account is created only after the server accepts the public key. On failure
        /// nothing is stored, and the generated key pair is discarded.
        /// </summary>
        private async Task<UserRegistrationResponseDto> UserFinalRegistartionAsync(string orgEmail, string activationCode, string password)
        {
            var (privateKey, publicKey) = GenerateRandomKey();

            var model = new UserFinalRegistrationModel
            {
                OrgEmail = orgEmail,
                ActivationCode = activationCode,
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
                PublicKey = publicKey,
                ZID = Guid.NewGuid()
            };

            var (isSuccess, userRegistrationResponse, errorCode, errorMessage) = ExtractError(await _scrampleApiClient.UserRegistrationAsync(model).ConfigureAwait(true));

            if (isSuccess)
            {
                // The PIN is stored only as its SHA-256 hash. The private key is encrypted with
                // "UserName:hash", the same string the verification methods rebuild from UserName
                // and Password.
                var user = new UserEntity()
                {
                    UserName = userRegistrationResponse.UserName,
                    Password = SHA256Helper.ComputeSha256Hash(password),
                    SUID = new Guid(userRegistrationResponse.SUID),
                    ZID = model.ZID,
                    CreatedOn = DateTime.Now,
                    KeyPair = EncryptionHelper.Encrypt(privateKey, userRegistrationResponse.UserName + ":" + SHA256Helper.ComputeSha256Hash(password)),
                    Email = orgEmail,
                    PublicKey = publicKey,
                    OrgName = userRegistrationResponse.OrgName,
                    OrgCode = userRegistrationResponse.OrgCode,
                    IsHashed = true,
                    AuthType = ResourceFile.PinEntry
                };

                await _userRepository.AddUser(user).ConfigureAwait(true);

                return new UserRegistrationResponseDto
                {
                    IsSuccess = true,
                    UserName = userRegistrationResponse.UserName
                };
            }

            return new UserRegistrationResponseDto
            {
                IsSuccess = isSuccess,
                ErrorMessage = errorMessage,
                Code = errorCode
            };

        }

        /// <summary>
        /// Same flow as the PIN registration, except that the account is marked as Windows Hello
        /// and also stores the Windows Hello public key from the request.
        /// </summary>
        public async Task<UserRegistrationResponseDto> UserFinalRegistartionWinHelloAsync(string orgEmail, string activationCode, string password, string winhellopublicKey)
        {
            var (privateKey, publicKey) = GenerateRandomKey();

            var model = new UserFinalRegistrationModel
            {
                OrgEmail = orgEmail,
                ActivationCode = activationCode,
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
                PublicKey = publicKey,
                ZID = Guid.NewGuid()
            };

            var (isSuccess, userRegistrationResponse, errorCode, errorMessage) = ExtractError(await _scrampleApiClient.UserRegistrationAsync(model).ConfigureAwait(true));

            if (isSuccess)
            {
                var user = new UserEntity()
                {
                    UserName = userRegistrationResponse.UserName,
                    Password = SHA256Helper.ComputeSha256Hash(password),
                    SUID = new Guid(userRegistrationResponse.SUID),
                    ZID = model.ZID,
                    CreatedOn = DateTime.Now,
                    KeyPair = EncryptionHelper.Encrypt(privateKey, userRegistrationResponse.UserName + ":" + SHA256Helper.ComputeSha256Hash(password)),
                    Email = orgEmail,
                    PublicKey = publicKey,
                    OrgName = userRegistrationResponse.OrgName,
                    OrgCode = userRegistrationResponse.OrgCode,
                    IsHashed = true,
                    AuthType = ResourceFile.WinHello,
                    WinHelloPubKey = winhellopublicKey
                };

                await _userRepository.AddUser(user).ConfigureAwait(true);

                return new UserRegistrationResponseDto
                {
                    IsSuccess = true,
                    UserName = userRegistrationResponse.UserName
                };
            }

            return new UserRegistrationResponseDto
            {
                IsSuccess = isSuccess,
                ErrorMessage = errorMessage,
                Code = errorCode
            };

        }

        /// <summary>
        /// Returns the success flag, the payload, the error code and the error message. A null
        /// payload is replaced by a new T and a missing error by empty strings, so callers can read
        /// result fields without null checks even when the call failed.
        /// </summary>
        private static (bool, T, string, string) ExtractError<T>(HttpEnvelope<T> envelope) where T : new()
        {
            var data = envelope.Data;
            return (envelope.Success, data != null ? data : new T(), envelope.Error?.Code ?? string.Empty, envelope.Error?.Message ?? string.Empty);
        }

        private static (string, string) GenerateRandomKey()
        {
            // Makes a 2048-bit RSA key. The using statement disposes the provider once both keys
            // are exported as strings.
            using var rsaKP = new RSACryptoServiceProvider(2048);
            var privateKey = RSAKeyHelper.ExportPrivateKey(rsaKP, true, true);
            var publicKey = RSAKeyHelper.ExportPublicKey(rsaKP, true, true);

            return (privateKey, publicKey);
        }

        private static string SignData(string strToSign, string privateKey)
        {
            byte[] bytesToSign = Encoding.UTF8.GetBytes(strToSign);

            var rsa = RSAKeyHelper.ImportPrivateKey(privateKey);
            var sign = rsa.SignData(bytesToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            return Convert.ToBase64String(sign);
        }

        /// <summary>
        /// Writes one successful-logout audit entry for each given user name and returns true.
        /// </summary>
        private async Task<bool> AddLogoutAuditLogs(List<string> userNames)
        {
            foreach (var userName in userNames)
            {
                var auditLog = new AuditLogDto()
                {
                    Action = Enums.Action.Logout.ToString(),
                    Status = Enums.Status.Success.ToString(),
                    CreatedBy = userName,
                    Info = "Sucessfully logged out"
                };
                _auditLogService.AddAuditLog(auditLog);
            }
            return true;
        }

        /// <summary>
        /// Returns null when the reply is missing, unsuccessful or has no DesktopConfig. Otherwise
        /// it copies each desktop setting into a new model.
        /// </summary>
        public async Task<ConfigValuesModel> GetConfigValuesAsync()
        {
            var respones = await _scrampleApiClient.GetConfigValuesAsync(new ConfigRequestModel() { RequestType = "desktopConfig" });
            if (respones != null && respones.Success && respones.Data?.DesktopConfig != null)
            {
                return (new ConfigValuesModel()
                {
                    DesktopConfig = new DesktopConfigInfo()
                    {
                        DesktopUserInActivityThreshold = respones.Data.DesktopConfig.DesktopUserInActivityThreshold,
                        DesktopIdleSession = respones.Data.DesktopConfig.DesktopIdleSession,
                        DesktopMaxSession = respones.Data.DesktopConfig.DesktopMaxSession,
                        DesktopForceLogout = respones.Data.DesktopConfig.DesktopForceLogout,
                        MaxLoginAttempts = respones.Data.DesktopConfig.MaxLoginAttempts,
                        LockoutDurationMinutes = respones.Data.DesktopConfig.LockoutDurationMinutes,
                        MaxRemoveAccountLoginAttempts = respones.Data.DesktopConfig.MaxRemoveAccountLoginAttempts,
                        DesktopAppScreenShareDisabled = respones.Data.DesktopConfig.DesktopAppScreenShareDisabled,
                        HelpDocumentationUrl = respones.Data.DesktopConfig.HelpDocumentationUrl
                    }
                });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds every user still flagged as logged in, clears the flags, and audits each name. It
        /// returns true whether or not anyone was logged in.
        /// </summary>
        public async Task<bool> UpdateUsersLogoutStatusAsync()
        {
            var activeDBUsersList = (await _userRepository.GetLoggedInUsersAsync().ConfigureAwait(true)).ToList();
            var result = false;
            // The audit entries are written only when at least one user was logged out, so an
            // empty list produces no entries.
            if (activeDBUsersList.Any())
            {
                result = true;
                await _userRepository.UpdateUsersLogoutFlagAsync(activeDBUsersList).ConfigureAwait(true);
            }
            if (result)
            {
                await AddLogoutAuditLogs(activeDBUsersList.Select(m => m.UserName).ToList()).ConfigureAwait(true);
            }
            return true;
        }

        public async Task<IEnumerable<UserModel>> GetUsersByUserNameAsync(string userName)
        {
            var users = await _userRepository.GetRegsiteredUsersAsync(userName).ConfigureAwait(true);

            // A null or empty result becomes an empty sequence, and only the email and user name
            // are copied.
            return users != null && users.Any() ? users.Select(x => new UserModel { OrgEmail = x.Email, UserName = x.UserName }).ToList() : Enumerable.Empty<UserModel>();
        }

        public async Task<IEnumerable<UserModel>> GetAllUsersAsync()
        {
            var users = await _userRepository.GetAllUsersAsync().ConfigureAwait(true);

            return users != null && users.Any() ? users.Select(x => new UserModel { OrgEmail = x.Email, UserName = x.UserName, OrgName = x.OrgName, UserId = x.Id, AuthType = x.AuthType }).ToList() : Enumerable.Empty<UserModel>();
        }

        public async Task<UserModel> GetSingleUserAsync()
        {
            var user = await _userRepository.GetUserAsync().ConfigureAwait(true);

            // When no user is stored, an empty UserModel is returned instead of null.
            return user != null ? new UserModel { OrgEmail = user.Email, UserName = user.UserName, CreatedOn = user.CreatedOn } : new UserModel();
        }

        public async Task<int> GetUsersCountAsync()
        {
            return await _userRepository.GetUsersCountAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Returns users whose last activity lies at least the given number of calendar days back.
        /// It uses the last login where one exists and the creation time for users who never logged
        /// in. A value of 0 returns every user.
        /// </summary>
        public async Task<List<AuthHistoryModel>> GetInactiveUsersAsync(int days)
        {
            var userList = new List<AuthHistoryModel>();

            var users = await _userRepository.GetAllUsersAsync().ConfigureAwait(true);
            var activeUsers = users.Where(x => x.LastLoggedAt.HasValue);
            var inactiveUsers = users.Where(x => !x.LastLoggedAt.HasValue);

            // Only the date parts are subtracted, so a login late on a day 30 days back counts as
            // 30 days even if slightly fewer than 30 × 24 hours have passed.
            userList.AddRange(activeUsers.Where(x => (DateTime.Now.Date - x.LastLoggedAt.Value.Date).Days >= days).Select(x => new AuthHistoryModel()
            {
                CreatedDate = x.LastLoggedAt.Value,
                SUID = x.SUID,
                Username = x.UserName
            }).ToList());

            // Users who never logged in are judged by their creation date, and that date is
            // reported as CreatedDate.
            userList.AddRange(inactiveUsers.Where(x => (DateTime.Now.Date - x.CreatedOn.Date).Days >= days).Select(x => new AuthHistoryModel()
            {
                CreatedDate = x.CreatedOn,
                SUID = x.SUID,
                Username = x.UserName
            }).ToList());

            return userList;
        }

        /// <summary>
        /// Asks the server to remove this device for the user, with the request ZID set to the
        /// user's own ZID. The local account is left in place, and the caller acts on the returned
        /// result.
        /// </summary>
        public async Task<UserRegistrationResponseDto> DeviceDeleteFromDesktopAsync(int userId)
        {
            var userEntity = await _userRepository.GetUserByIdAsync(userId).ConfigureAwait(true) ?? throw new UserException("user not found");
            var model = new DeviceDeleteDesktopModel()
            {
                SUID = userEntity.SUID.ToString(),
                ZID = userEntity.ZID.ToString(),
                RequestZid = userEntity.ZID.ToString(),
                action = "remove"
            };
            // Rebuilds the private key the same way as the verification methods, from UserName and
            // the stored hash.
            var privateKey = EncryptionHelper.Decrypt(userEntity.KeyPair, userEntity.UserName + ":" + userEntity.Password);
            var response = await _scrampleApiClient.RemoveDeviceDeleteFromDesktopAsync(model, userEntity.OrgCode, privateKey);
            var (isSuccess, userRegistrationResponse, errorCode, _) = ExtractError(response);
            return new UserRegistrationResponseDto
            {
                ErrorMessage = response.Error?.Message ?? userRegistrationResponse.ErrorMessage,
                Code = errorCode,
                IsSuccess = isSuccess,
                alert = userRegistrationResponse.alert
            };
        }

        /// <summary>
        /// Sends the identifiers of every local user to the server. It returns the users the server
        /// reports as gone, or an empty list when the reply has none, and deletes nothing itself.
        /// </summary>
        public async Task<UserExistResponseModel> GetAllNonExistingUsersFromDBAsync()
        {
            var userList = new List<UserExistanceRequestModel>();
            var users = await _userRepository.GetAllUsersAsync();

            //add to userList
            foreach (var user in users)
            {
                userList.Add(new UserExistanceRequestModel()
                {
                    UserName = user.UserName,
                    OrgCode = user.OrgCode,
                    SUID = user.SUID.ToString(),
                    ZID = user.ZID.ToString()
                });
            }
            var response = await _scrampleApiClient.UserExistanceCheckAsync(userList);

            return new UserExistResponseModel
            {
                NonExistingUsers = new NonExistingUsersInfo
                {
                    UserToDelete = response.Data?.NonExistingUsers?.UserToDelete ?? new List<UserExistanceRequestModel>(),
                }
            };
        }

        public async Task<bool> UpdateUserWinHelloPublickeyAsync(UserEntity user)
        {
            return await _userRepository.UpdateUserWinHelloPublicKeyAsync(user).ConfigureAwait(true);
        }
    }
}
