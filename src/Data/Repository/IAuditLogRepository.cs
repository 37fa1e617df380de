/*
 * Persists AuditEntity records one at a time, or as a batch that returns a bool.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository
{
    public interface IAuditLogRepository
    {
        Task AddAuditLogAsync(AuditEntity model);
        Task<bool> AddUsersAuditLogAsync(IEnumerable<AuditEntity> auditLogs);
    }
}
