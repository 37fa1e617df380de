/*
 * Registers and verifies Windows Hello key credentials for a user identified by email.
 * Registration asks KeyCredentialManager to create a credential named by the email, replacing any
 * existing one. It then stores that credential's public key as Base64 on the user entity and saves
 * it through the user service. Authentication opens the same credential, has it sign a fresh
 * random challenge, and checks the signature against the stored key with RSA PKCS#1 SHA-256. Both
 * paths clear the shared WindowsHello.IsInProgress flag in finally and catch every exception,
 * returning a PasskeyResult.
 */
using Windows.Security.Credentials;
using Microsoft.Extensions.Logging;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Resource;

namespace Solviren.App.Desktop.Services;

public class PasskeyAuthenticator : IPasskeyAuthenticator
{
    /// <summary>
    /// Size of the random challenge. A new one is generated on each attempt, so a signature only
    /// verifies for the attempt that requested it.
    /// </summary>
    private const int ChallengeSizeBytes = 32;

    private readonly IUserRepository _userRepository;
    private readonly IUserService _userService;
    private readonly ILogger _logger;

    public PasskeyAuthenticator(IUserRepository userRepository, IUserService userService, ILoggerFactory logfactory)
    {
        _userRepository = userRepository;
        _userService = userService;
        _logger = logfactory.CreateLogger(typeof(PasskeyAuthenticator));
    }

    /// <summary>
    /// The email is the credential name, so it must match the name RegisterAsync used when creating
    /// the credential.
    /// </summary>
    public async Task<PasskeyResult> AuthenticateAsync(string email)
    {
        try
        {
            var availabilityResult = await PassKeyHelper.ValidatePasskeySupportAsync();
            if (!string.IsNullOrEmpty(availabilityResult))
            {
                return PasskeyResult.Fail(availabilityResult);
            }
            // Set only after the support check passes. The finally block still resets it to false
            // on the early return.
            Solviren.App.Desktop.Services.Enums.WindowsHello.IsInProgress = true;

            var result = await KeyCredentialManager.OpenAsync(email);

            if (result.Status != KeyCredentialStatus.Success)
            {
                return result.Status switch
                {
                    KeyCredentialStatus.NotFound => PasskeyResult.Fail(ResourceFile.Error_Passkey_removed),
                    KeyCredentialStatus.UserCanceled => PasskeyResult.Fail(ResourceFile.Error_Passkey_authenticationCancel),
                    _ => PasskeyResult.Fail(null)
                };
            }

            if (result.Credential == null)
            {
                return PasskeyResult.Fail(ResourceFile.PasskeyCredentialUnavailable);
            }

            //public key validation
            var user = await _userRepository.GetUserByEmailAsync(email).ConfigureAwait(true);

            if (user == null)
            {
                return PasskeyResult.Fail(ResourceFile.UseraccountNotFound);
            }

            if (string.IsNullOrWhiteSpace(user.WinHelloPubKey))
            {
                return PasskeyResult.Fail(ResourceFile.PasskeyCredentialUnavailable);
            }
            // Decoded only to check that the stored key is valid Base64. A malformed key throws
            // FormatException, which the first catch reports as an invalid stored key instead of
            // the generic failure.
            _ = Convert.FromBase64String(user.WinHelloPubKey);

            
            var credential = result.Credential;
            var challenge = global::Windows.Security.Cryptography.CryptographicBuffer.GenerateRandom(ChallengeSizeBytes);

            // The Windows Hello prompt appears here. The private key stays in the platform key
            // store, and only the signature over the challenge comes back.
            var signResult = await credential.RequestSignAsync(challenge);

            // Handle the result
            if (signResult.Status != KeyCredentialStatus.Success)
            {
                if (signResult.Status == KeyCredentialStatus.UserCanceled)
                {
                    return PasskeyResult.Fail(ResourceFile.Error_Passkey_authenticationCancel);
                }
                return PasskeyResult.Fail(ResourceFile.FailedSignPasskeyChallenge);
            }
            var publicKeyBuffer = global::Windows.Security.Cryptography.CryptographicBuffer.DecodeFromBase64String(user.WinHelloPubKey);
            var keyAlgorithmProvider = global::Windows.Security.Cryptography.Core.AsymmetricKeyAlgorithmProvider.OpenAlgorithm(global::Windows.Security.Cryptography.Core.AsymmetricAlgorithmNames.RsaSignPkcs1Sha256);

            // The stored key is imported as an X.509 SubjectPublicKeyInfo blob, the default format
            // that RetrievePublicKey returns in RegisterAsync. A signature from any other key, or
            // over a different challenge, fails this check.
            var IsVerified = global::Windows.Security.Cryptography.Core.CryptographicEngine.VerifySignature(
                keyAlgorithmProvider.ImportPublicKey(publicKeyBuffer, global::Windows.Security.Cryptography.Core.CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo),
                challenge,
                signResult.Result);
            if (!IsVerified)
            {
                return PasskeyResult.Fail(ResourceFile.PasskeyVerificationFailedPleaseRegister);
            }
            return PasskeyResult.Ok();

        }
        catch (FormatException)
        {
            return PasskeyResult.Fail("Stored Passkey public key is invalid.");
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the stack trace.
            _logger.LogError("Error at Winhello Login: {Message}", ex.Message);
            return PasskeyResult.Fail();
        }
        finally
        {
            Solviren.App.Desktop.Services.Enums.WindowsHello.IsInProgress = false;
        }
    }

    public async Task<PasskeyResult> RegisterAsync(UserEntity user)
    {
        try
        {
            // Unlike AuthenticateAsync, the flag is raised before the support check.
            Solviren.App.Desktop.Services.Enums.WindowsHello.IsInProgress = true;
            var availabilityResult = await PassKeyHelper.ValidatePasskeySupportAsync();
            if (!string.IsNullOrEmpty(availabilityResult))
            {
                return PasskeyResult.Fail(availabilityResult);
            }

            // ReplaceExisting overwrites any credential with this name. Until the new key is saved
            // below, a previously stored key no longer matches the device credential.
            var result = await KeyCredentialManager.RequestCreateAsync(user.Email, KeyCredentialCreationOption.ReplaceExisting);

            if (result.Status != KeyCredentialStatus.Success)
            {
                return result.Status switch
                {
                    KeyCredentialStatus.NotFound => PasskeyResult.Fail(ResourceFile.Error_Passkey_removed),
                    KeyCredentialStatus.UserCanceled => PasskeyResult.Fail(ResourceFile.Error_Passkey_RegistrationCancel),
                    _ => PasskeyResult.Fail("Passkey registration failed. Please try again"),
                };
            }

            // Credential is read without a null check after Success. A null would throw and reach
            // the catch below as a generic failure.
            global::Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray(result.Credential.RetrievePublicKey(), out var publicKey);

            user.WinHelloPubKey = System.Convert.ToBase64String(publicKey);
            user.AuthType = ResourceFile.WinHello;
            // The entity is changed in memory before the save. A false return gives a failure
            // result, but the entity still holds the new key and auth type.
            return await _userService.UpdateUserWinHelloPublickeyAsync(user) ? PasskeyResult.Ok(ResourceFile.YouareSuccessfullyRegisteredwithpasskey) : PasskeyResult.Fail(ResourceFile.PasskeyregistrationfailedPleasetry);

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error at RegisterWinHello clicks");
            return PasskeyResult.Fail();
        }
        finally
        {
            Solviren.App.Desktop.Services.Enums.WindowsHello.IsInProgress = false;
        }
    }
}
