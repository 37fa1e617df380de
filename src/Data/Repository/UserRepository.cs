/*
 * Reads and updates user records on top of a generic base repository, whose Get, GetAsync,
 * GetAllAsync, UpdateAsync and remove helpers do the database work. Most lookups either build a
 * query from Get() and finish it with an EF Core async operator, or pass a predicate to GetAsync
 * or GetAllAsync. The login-state methods share one pattern: load the user by id, change one
 * field, then write it back with UpdateAsync, so each call is a separate read and save. The
 * bool-returning update and remove methods return true once the awaited call completes, so
 * failures surface as exceptions rather than as false.
 */
using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data.Entity;
using System.Linq.Expressions;

namespace Solviren.App.Desktop.Data.Repository
{
    public class UserRepository : BaseRepository<UserEntity>, IUserRepository
    {
        public UserRepository(SolvirenDBContext solvirenDBContext)
         : base(solvirenDBContext)
        {
        }

        public async Task<UserEntity> GetUserByUserNameAsync(string userName)
        {
            // FirstOrDefaultAsync gives null when no user has this name; with several matches the
            // query has no ordering, so which one comes back is not fixed.
            return await Get().Where(x => x.UserName == userName).FirstOrDefaultAsync();
        }

        public async Task<UserEntity> GetUserByUserNameOrgNameAsync(string userName, string selectedOrgname)
        {
            return await Get().Where(x => x.UserName == userName && x.OrgName == selectedOrgname).FirstOrDefaultAsync();
        }
        public async Task<UserEntity?> GetUserByEmailOrgNameAsync(string email, string selectedOrgname)
        {
            return await Get().Where(x => x.Email == email && x.OrgCode == selectedOrgname).FirstOrDefaultAsync();
        }

        public async Task<UserEntity> GetUserByIdTrackingAsync(int id)
        {
            return await Get(id);
        }

        public async Task AddUser(UserEntity model)
        {
            await AddAsync(model);
        }

        public async Task UpdateUser(UserEntity model)
        {
            await UpdateAsync(model, x => x.IsLoggedIn);
        }

        public async Task<UserEntity> GetUserByEmailAsync(string email)
        {
            return await Get().Where(x => x.Email.ToLower() == email.ToLower()).FirstOrDefaultAsync();

        }

        /// <summary>
        /// Sometimes there will be multiple users, because the email is changed to its original after deletion
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public async Task<List<UserEntity>> GetAllUsersByEmailAsync(string email)
        {
            // Same case-insensitive match as GetUserByEmailAsync but returns every matching row,
            // or an empty list when none match.
            return await Get().Where(x => x.Email.ToLower() == email.ToLower()).ToListAsync();

        }
        public async Task<IEnumerable<UserEntity>> GetAllEncryptedUsersAsync()
        {
            // Selects users whose IsHashed flag is false. ConfigureAwait(true) resumes on the
            // captured context, so callers on the UI thread continue there.
            return await GetAllAsync(x => x.IsHashed == false).ConfigureAwait(true);
        }

        public async Task<UserEntity> GetUserByZidAsync(string zid)
        {
            // Only the stored ZID is converted to lowercase text; the argument is used as given,
            // so it must already be lowercase to match.
            return await GetAsync(x => x.ZID.ToString().ToLower() == zid);
        }

        public async Task<UserEntity> GetUserByEmailWithTrackingAsync(string email)
        {
            return await GetAsync(x => x.Email.ToLower() == email.ToLower());
        }

        public async Task<UserEntity> GetUserByIdAsync(int userId)
        {
            return await Get().Where(x => x.Id == userId).FirstOrDefaultAsync();
        }
        public async Task<UserEntity> GetUserByUserIdEntityAsync(int userId)
        {
            return await GetAsync(x => x.Id == userId);
        }
        public async Task<bool> UpdateUserLoginFlagAsync(int userId)
        {
            // Update a specific property of an entity
            var result = (await Get(userId).ConfigureAwait(true));

            // DateTime.Now records local time, not UTC.
            result.IsLoggedIn = true;
            result.LastLoggedAt = DateTime.Now;

            await UpdateAsync(result, x => x.IsLoggedIn);
            return true;
        }
        public async Task<bool> UpdateUserWinHelloPublicKeyAsync(UserEntity users)
        {
            await UpdateAsync(users);
            return true;
        }

        public async Task<bool> UpdateUserFailedLoginFlagAsync(int userId)
        {
            // Update a specific property of an entity
            var result = (await Get(userId).ConfigureAwait(true));
            // Increments the stored count, e.g. 2 failed attempts become 3;
            // UpdateUserFailedLoginResetFlagAsync sets it back to 0.
            result.FailedLogin++;
            await UpdateAsync(result);
            return true;
        }
        public async Task<bool> UpdateUserFailedLoginResetFlagAsync(int userId)
        {
            // Update a specific property of an entity
            var result = (await Get(userId).ConfigureAwait(true));
            result.FailedLogin = 0;
            await UpdateAsync(result);
            return true;
        }

        public async Task<bool> UpdateUserLockOutTimeResetFlagAsync(int userId)
        {
            // Update a specific property of an entity
            var result = (await Get(userId).ConfigureAwait(true));
            // A null SoftLockTime clears the soft lock; UpdateUserLockOutTimeFlagAsync sets it to
            // the current local time.
            result.SoftLockTime = null;
            await UpdateAsync(result);
            return true;
        }

        public async Task<bool> UpdateUserLockOutTimeFlagAsync(int userId)
        {
            // Update a specific property of an entity
            var result = (await Get(userId).ConfigureAwait(true));
            result.SoftLockTime = DateTime.Now;
            await UpdateAsync(result);
            return true;
        }
        public async Task<bool> UpdateUsersLogoutFlagAsync(IEnumerable<UserEntity> users)
        {
            // Update a specific property of an entity
            foreach (var user in users)
            {
                // The flag is changed on the caller's own objects before the whole collection is
                // saved in one UpdateAsync call; an empty collection changes nothing.
                user.IsLoggedIn = false;
            }

            await UpdateAsync(users);

            return true;
        }
        public async Task<bool> UpdateWithHashedPasswordAsync(UserEntity users)
        {
            await UpdateAsync(users);
            return true;
        }

        public async Task<IEnumerable<UserEntity>> GetLoggedInUsersAsync()
        {
            return await GetAllAsync(x => x.IsLoggedIn == true).ConfigureAwait(true);
        }
        public async Task<IEnumerable<UserEntity>> GetRegsiteredUsersAsync(string userName)
        {
            // Substring match, so "ann" finds both "anna" and "joanne".
            return await Get().Where(x => x.UserName.Contains(userName)).ToListAsync().ConfigureAwait(true);
        }
        public async Task<UserEntity> GetUserAsync()
        {
            // SingleOrDefaultAsync returns null for an empty table and throws if there is more
            // than one user, so this succeeds only when at most one user exists.
            return await Get().SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<UserEntity>> GetAllUsersAsync()
        {
            return await Get().ToListAsync();
        }

        public async Task<int> GetUsersCountAsync()
        {
            // Counts every user row, not only logged-in ones.
            return await Get().CountAsync().ConfigureAwait(true);

        }

        public async Task<List<UserEntity>> GetUsersByUserNameAsync(List<string> userNames)
        {
            // The list becomes an IN-style filter; an empty list returns no users, and repeated
            // names do not repeat rows.
            return await Get().Where(x => userNames.Contains(x.UserName)).ToListAsync();
        }

        public async Task<bool> RemoveInactiveUsersAsync(List<UserEntity> users)
        {
            // Deletes every user in the list through the base repository's range removal.
            await RemoveRangeAsync(users);
            return true;
        }
        public async Task<bool> RemoveUserAsync(UserEntity users)
        {
            await RemoveAsync(users);
            return true;
        }
    }
}
