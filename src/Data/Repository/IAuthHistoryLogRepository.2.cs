/*
 * Contract for writing sign-in history entries, removing a given list of them, and fetching the
 * entries that match a list of user names.
 */
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Repository;

public interface IAuthHistoryLogRepository
{
    Task AddAuthHistoryAuditLog(AuthHistoryEntity model);
    Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryEntity> model);
    Task<List<AuthHistoryEntity>> GetUsersFromAuthHistoryAsync(List<string> userNames);
}
