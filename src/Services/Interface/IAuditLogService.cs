/*
 * Audit logging contract accepting either a prepared AuditLogDto or its separate fields, each
 * returning a bool.
 */
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;

namespace Solviren.App.Desktop.Services.Interface
{
    public interface IAuditLogService
    {
        bool AddAuditLog(AuditLogDto auditLog);
        bool AddAuditLog(Enums.Action action, string info, Status status, string createdBy);
    }
}
