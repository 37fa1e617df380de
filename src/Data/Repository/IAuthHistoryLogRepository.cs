/*
 * Stores AuthHistoryEntity records, removes a supplied list of them with a bool result, and
 * fetches records for a list of user names.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository
{
    public interface IAuthHistoryLogRepository
    {
        Task AddAuthHistoryAuditLog(AuthHistoryEntity model);
        Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryEntity> model);
        Task<List<AuthHistoryEntity>> GetUsersFromAuthHistoryAsync(List<string> userNames);
    }
}
