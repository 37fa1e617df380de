/*
 * Data access for UserEntity rows. It offers lookups by user name, email and org, ZID or Id, bulk
 * reads of all, logged-in or encrypted users, and removal of single or inactive users. Each update
 * method takes an Id or an entity and reports its outcome as a bool.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository
{
    public interface IUserRepository
    {
        Task<UserEntity> GetUserByUserNameAsync(string userName);
        Task<UserEntity> GetUserByUserNameOrgNameAsync(string userName, string selectedOrgname);
        /// <summary>
        /// This is the only single-user lookup whose result type allows null, so its callers must
        /// handle the case where nothing matches.
        /// </summary>
        Task<UserEntity?> GetUserByEmailOrgNameAsync(string email, string selectedOrgname);
        Task<UserEntity> GetUserByIdTrackingAsync(int id);
        Task AddUser(UserEntity model);
        Task<UserEntity> GetUserByEmailAsync(string email);
        Task<List<UserEntity>> GetAllUsersByEmailAsync(string email);
        Task<IEnumerable<UserEntity>> GetAllEncryptedUsersAsync();
        Task<UserEntity> GetUserByZidAsync(string zid);
        Task<UserEntity> GetUserByIdAsync(int userId);
        Task<UserEntity> GetUserByUserIdEntityAsync(int userId);
        Task<bool> UpdateUserLoginFlagAsync(int userId);
        Task<bool> UpdateUserWinHelloPublicKeyAsync(UserEntity users);
        Task<bool> UpdateUserFailedLoginFlagAsync(int userId);
        Task<bool> UpdateUserFailedLoginResetFlagAsync(int userId);
        Task<bool> UpdateUserLockOutTimeResetFlagAsync(int userId);
        Task<bool> UpdateUserLockOutTimeFlagAsync(int userId);
        Task<bool> UpdateWithHashedPasswordAsync(UserEntity users);
        Task<IEnumerable<UserEntity>> GetLoggedInUsersAsync();
        /// <summary>
        /// Takes the users as a collection, so a caller can pass the result of
        /// GetLoggedInUsersAsync to log everyone out in one call.
        /// </summary>
        Task<bool> UpdateUsersLogoutFlagAsync(IEnumerable<UserEntity> users);
        Task<IEnumerable<UserEntity>> GetRegsiteredUsersAsync(string userName);
        Task<UserEntity> GetUserAsync();
        Task<IEnumerable<UserEntity>> GetAllUsersAsync();
        Task<int> GetUsersCountAsync();
        Task<List<UserEntity>> GetUsersByUserNameAsync(List<string> userNames);
        Task<bool> RemoveInactiveUsersAsync(List<UserEntity> users);
        Task<bool> RemoveUserAsync(UserEntity users);
    }
}
