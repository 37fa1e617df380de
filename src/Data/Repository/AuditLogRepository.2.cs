using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository
{
    /// <summary>
    /// Represents audit log repository.
    /// </summary>
    /// <seealso cref="BaseRepository{AuditEntity}" />
    /// <seealso cref="IAuditLogRepository" />
    public class AuditLogRepository(SolvirenDBContext solvirenDBContext) : BaseRepository<AuditEntity>(solvirenDBContext), IAuditLogRepository
    {
        /// <summary>
        /// Adds the audit log asynchronous.
        /// </summary>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <returns>
        /// An asynchronous result.
        /// </returns>
        public async Task AddAuditLogAsync(AuditEntity model)
        {
            // The entry is saved at once; a failure surfaces as an exception from SaveChanges.
            await AddAsync(model);
        }

        /// <inheritdoc/>
        public async Task<bool> AddUsersAuditLogAsync(IEnumerable<AuditEntity> auditLogs)
        {
            // The whole batch is saved with one SaveChanges. The result is always true, and
            // failures reach the caller only as exceptions.
            await AddAsync(auditLogs);
            return true;
        }

    }
}
