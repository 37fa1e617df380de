using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository
{
    /// <summary>
    /// Represents authentication history log repository.
    /// </summary>
    /// <seealso cref="BaseRepository{AuthHistoryEntity}" />
    /// <seealso cref="IAuthHistoryLogRepository" />
    public class AuthHistoryLogRepository(SolvirenDBContext solvirenDBContext) : BaseRepository<AuthHistoryEntity>(solvirenDBContext), IAuthHistoryLogRepository
    {
        /// <summary>
        /// Adds authentication history audit log asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>An asynchronous result.</returns>
        public async Task AddAuthHistoryAuditLog(AuthHistoryEntity model)
        {
            await AddAsync(model);
        }

        /// <inheritdoc/>
        public async Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryEntity> model)
        {
            // Always returns true; failures reach the caller as exceptions. The rows may come from
            // the untracked query below, and RemoveRange attaches them before deleting.
            await RemoveRangeAsync(model);
            return true;
        }

        /// <inheritdoc/>
        public async Task<List<AuthHistoryEntity>> GetUsersFromAuthHistoryAsync(List<string> userNames)
        {
            // Contains becomes an SQL IN over CreatedBy, so an empty list returns no rows.
            // Matching follows the column's collation. The results are untracked.
            return await Get()
                .Where(x => userNames.Contains(x.CreatedBy))
                .ToListAsync();
        }
    }
}
