/*
 * Contract for saving audit entries, one at a time or as a batch that reports success.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository;

public interface IAuditLogRepository
{
    Task AddAuditLogAsync(AuditEntity model);
    Task<bool> AddUsersAuditLogAsync(IEnumerable<AuditEntity> auditLogs);
}
