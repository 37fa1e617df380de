/*
 * Answers user lookups and changes login state by composing queries over the inherited Get()
 * source, or by calling the base filter and update helpers. The failed-login and lock methods load
 * a user by id through base.Get(int), change one field in memory, then pass the entity to base
 * UpdateAsync. The true they return only means the calls finished without throwing. Email lookups
 * lowercase both sides, while user-name and org lookups compare values as written.
 */
using Solviren.App.Desktop.Data.Entity;
using Microsoft.EntityFrameworkCore;

namespace Solviren.App.Desktop.Data.Repository;

public class UserRepository : BaseRepository<UserEntity>, IUserRepository
{
    public UserRepository(SolvirenDBContext solvirenDBContext) : base(solvirenDBContext)
    {
    }   
    public async Task<UserEntity> GetUserByUserNameAsync(string userName)
    {
        // FirstOrDefaultAsync yields null when no user has exactly this user name.
        return await Get().Where(x => x.UserName == userName).FirstOrDefaultAsync();
    }
    public async Task<UserEntity> GetUserByUserNameOrgNameAsync(string userName, string selectedOrgname)
    {
        return await Get().Where(x => x.UserName == userName && x.OrgName == selectedOrgname).FirstOrDefaultAsync();
    }
    public async Task<UserEntity> GetUserByEmailOrgNameAsync(string email, string selectedOrgname)
    {
        // The second argument is compared with OrgCode, not OrgName, and the email is matched
        // exactly, unlike GetUserByEmailAsync.
        return await Get().Where(x => x.Email == email && x.OrgCode == selectedOrgname).FirstOrDefaultAsync();
    }
    public async Task<UserEntity> GetUserByIdTrackingAsync(int id)
    {
        return await base.Get(id);
    }
    public async Task AddUser(UserEntity model)
    {
        await base.AddAsync(model);
    }
    public async Task UpdateUser(UserEntity model)
    {
        // Passes IsLoggedIn as the only property selector to the base update overload.
        await base.UpdateAsync(model, x => x.IsLoggedIn);
    }

    public async Task<UserEntity> GetUserByEmailAsync(string email)
    {
        return await Get().Where(x => x.Email.ToLower() == email.ToLower()).FirstOrDefaultAsync();
    }

    public async Task<List<UserEntity>> GetAllUsersByEmailAsync(string email)
    {
        // Uses the same comparison as GetUserByEmailAsync but returns every match, or an empty
        // list when none match.
        return await Get().Where(x => x.Email.ToLower() == email.ToLower()).ToListAsync();
    }

    public async Task<IEnumerable<UserEntity>> GetAllEncryptedUsersAsync()
    {
        // Selects users whose IsHashed flag is false.
        var results = await base.GetAllAsync(x => !x.IsHashed).ConfigureAwait(true);
        return results;
    }

    public async Task<UserEntity> GetUserByZidAsync(string zid)
    {
        // Only ZID is lowercased, so zid must already be lowercase: 'ABC' never matches, while
        // 'abc' can.
        return await base.GetAsync(x => x.ZID.ToString().ToLower() == zid);
    }
    public async Task<UserEntity> GetUserByEmailWithTrackingAsync(string email)
    {
        return await base.GetAsync(x => x.Email.ToLower() == email.ToLower());
    }

    /// <summary>
    /// Get the user by userId
    /// </summary>
    /// <param name="userId">userId to get the user </param>
    /// <returns>User</returns>

    public async Task<UserEntity> GetUserByIdAsync(int userId)
    {
        return await Get().Where(x => x.Id == userId).FirstOrDefaultAsync();
    }
    public async Task<UserEntity> GetUserByUserIdEntityAsync(int userId)
    {
        return await base.GetAsync(x => x.Id == userId);
    }
    /// <summary>
    /// Update the user login status in User Entity
    /// </summary>
    public async Task<bool> UpdateUserLoginFlagAsync(int userId)
    {
        // LastLoggedAt is set to local time in memory, but only IsLoggedIn is passed as a property
        // selector to the update.
        var user = await base.Get(userId).ConfigureAwait(true);
        user.IsLoggedIn = true;
        user.LastLoggedAt = DateTime.Now;
        await base.UpdateAsync(user, x => x.IsLoggedIn);
        return true;
    }
    public async Task<bool> UpdateUserWinHelloPublicKeyAsync(UserEntity users)
    {
        await base.UpdateAsync(users);
        return true;
    }
    public async Task<bool> UpdateUserFailedLoginFlagAsync(int userId)
    {
        var user = await base.Get(userId).ConfigureAwait(true);
        // Adds one to the failed count, so 2 becomes 3, and saves it through the plain update
        // overload.
        user.FailedLogin++;
        await base.UpdateAsync(user);
        return true;

    }
    public async Task<bool> UpdateUserFailedLoginResetFlagAsync(int userId)
    {
        var user = await base.Get(userId).ConfigureAwait(true);
        user.FailedLogin = 0;
        await base.UpdateAsync(user);
        return true;
    }
    public async Task<bool> UpdateUserLockOutTimeResetFlagAsync(int userId)
    {
        var user = await base.Get(userId).ConfigureAwait(true);
        user.SoftLockTime = null;
        await base.UpdateAsync(user);
        return true;
    }
    public async Task<bool> UpdateUserLockOutTimeFlagAsync(int userId)
    {
        var user = await base.Get(userId).ConfigureAwait(true);
        // Stamps the lock start with local DateTime.Now; UpdateUserLockOutTimeResetFlagAsync
        // clears it back to null.
        user.SoftLockTime = DateTime.Now;
        await base.UpdateAsync(user);
        return true;
    }
    public async Task<bool> UpdateUsersLogoutFlagAsync(IEnumerable<UserEntity> users)
    {
        // The flags are cleared in memory first so that the single batch update below carries
        // them.
        foreach (var user in users)
        {
            user.IsLoggedIn = false;
        }
        await base.UpdateAsync(users);
        return true;
    }
    public async Task<bool> UpdateWithHashedPasswordAsync(UserEntity users)
    {
        await base.UpdateAsync(users);
        return true;
    }
    public async Task<IEnumerable<UserEntity>> GetLoggedInUsersAsync()
    {
        var results = await base.GetAllAsync(x => x.IsLoggedIn).ConfigureAwait(true);
        return results;
    }
    public async Task<IEnumerable<UserEntity>> GetRegsiteredUsersAsync(string userName)
    {
        // Substring match: 'ann' returns both 'joanne' and 'anna'.
        return await Get().Where(x => x.UserName.Contains(userName)).ToListAsync().ConfigureAwait(true);
    }
    public async Task<UserEntity> GetUserAsync()
    {
        // SingleOrDefaultAsync returns null for an empty table and throws
        // InvalidOperationException when more than one user exists.
        return await base.Get().SingleOrDefaultAsync();
    }
    public async Task<IEnumerable<UserEntity>> GetAllUsersAsync()
    {
        return await base.Get().ToListAsync();
    }
    public async Task<int> GetUsersCountAsync()
    {
        // Counts on the database side rather than loading the users.
        return await base.Get().CountAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Get Users Details by using userNames
    /// </summary>
    /// <param name="userNames"> userNames required to query the database</param>
    /// <returns> return end user informations</returns>
    public async Task<List<UserEntity>> GetUsersByUserNameAsync(List<string> userNames)
    {
        // The list becomes an IN filter, so an empty list returns an empty result.
        return await Get().Where(x => userNames.Contains(x.UserName)).ToListAsync();
    }

    /// <summary>
    /// Remove inactive users in bulk
    /// </summary>
    /// <param name="users"> users required to query the database</param>
    public async Task<bool> RemoveInactiveUsersAsync(List<UserEntity> users)
    {
        // Hands the whole list to the base RemoveRangeAsync in one call.
        await RemoveRangeAsync(users);
        return true;
    }

    public async Task<bool> RemoveUserAsync(UserEntity users)
    {
        await RemoveAsync(users);
        return true;
    }
}
