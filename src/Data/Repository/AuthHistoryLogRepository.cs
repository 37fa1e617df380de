/*
 * Records sign-in history entries, looks them up by the user names in their CreatedBy column, and
 * removes given entries, all through the base repository's Get, AddAsync and RemoveRangeAsync.
 */
using Microsoft.EntityFrameworkCore;
using Solviren.App.Desktop.Data.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Solviren.App.Desktop.Data.Repository
{
    public class AuthHistoryLogRepository : BaseRepository<AuthHistoryEntity>, IAuthHistoryLogRepository
    {
        public AuthHistoryLogRepository(SolvirenDBContext solvirenDBContext) : base(solvirenDBContext)
        {
        }


        public async Task AddAuthHistoryAuditLog(AuthHistoryEntity model)
        {
            await AddAsync(model);
        }

        public async Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryEntity> model)
        {
            await RemoveRangeAsync(model);
            return true;
        }

        public async Task<List<AuthHistoryEntity>> GetUsersFromAuthHistoryAsync(List<string> userNames)
        {
            // The list Contains check is translated to an SQL IN filter, so an empty list matches
            // no rows.
            return await Get().Where(x => userNames.Contains(x.CreatedBy)).ToListAsync();
        }
    }
}
