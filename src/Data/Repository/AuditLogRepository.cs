/*
 * Persists audit entries singly or in a batch through the base repository's AddAsync over the
 * injected context.
 */
using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Data.Repository
{
    public class AuditLogRepository : BaseRepository<AuditEntity>, IAuditLogRepository
    {
        public AuditLogRepository(SolvirenDBContext solvirenDBContext) : base(solvirenDBContext)
        {
        }
        public async Task AddAuditLogAsync(AuditEntity model)
        {
            await AddAsync(model);
        }
        public async Task<bool> AddUsersAuditLogAsync(IEnumerable<AuditEntity> auditLogs)
        {
            // Returns true whenever AddAsync completes; a failure surfaces as an exception rather
            // than as false.
            await AddAsync(auditLogs);
            return true;
        }
    }
}
