/*
 * Declares the asynchronous user operations as one contract, and every member returns a Task.
 * Lookups come back either as UserEntity records or as UserModel objects. Registration and device
 * removal return UserRegistrationResponseDto values, and the two login verification steps return
 * AuthentcationResult.
 */
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Interface
{
    public interface IUserService
    {
        Task<UserModel> LoginAsync(string username, string password, string selectedOrgName);
        Task<UserRegistrationResponseDto> UserRegistrationAsync(UserRegistrationRequest request);
        Task<UserRegistrationResponseDto> UserRegistrationWinHelloAsync(UserRegistrationRequest request);
        Task<UserEntity> GetUserByUserNameAsync(string username);
        Task<List<UserEntity>> GetAllUsersByEmailAsync(string email);
        Task<UserEntity> GetUserByZidAsync(string zid);
        Task<UserModel> GetUserByUserIdAsync(int userid);
        /// <summary>
        /// Takes the same userid as GetUserByUserIdAsync, but yields the UserEntity instead of a
        /// UserModel.
        /// </summary>
        Task<UserEntity> GetUserByUserIdEntityAsync(int userid);
        Task<AuthentcationResult> IntialLoginVerificationAsync(string authCode, int userId, string selectedOrg);
        Task<AuthentcationResult> FinalLoginVerificationAsync(string validationCode, string authCode, int userId, string orgCode);
        Task<UserRegistrationResponseDto> CheckEmailExistInPortalAsync(string email, string invitationCode);
        Task<bool> UpdateUsersLogoutStatusAsync();
        Task<IEnumerable<UserModel>> GetAllUsersAsync();
        Task<int> GetUsersCountAsync();
        Task<UserRegistrationResponseDto> DeviceDeleteFromDesktopAsync(int userId);
        Task<UserExistResponseModel> GetAllNonExistingUsersFromDBAsync();
        Task<bool> UpdateUserWinHelloPublickeyAsync(UserEntity user);
        /// <summary>
        /// The server's desktop settings, or null when they could not be read.
        /// </summary>
        Task<ConfigValuesModel> GetConfigValuesAsync();
        /// <summary>
        /// Yields List&lt;AuthHistoryModel&gt;, the very type RemoveInactiveUsers takes, so its
        /// result can be handed on unchanged.
        /// </summary>
        Task<List<AuthHistoryModel>> GetInactiveUsersAsync(int days);
        Task<bool> RemoveInactiveUsers(List<AuthHistoryModel> userModel);
    }
}
