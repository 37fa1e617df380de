/*
 * Contract for recording an AuditLogDto and reporting the outcome as a synchronous bool.
 */
using Solviren.App.Desktop.Services.Dto;

namespace Solviren.App.Desktop.Services.Interface {
    public interface IAuditLogService {
        bool AddAuditLog(AuditLogDto auditLog);
    }
}
