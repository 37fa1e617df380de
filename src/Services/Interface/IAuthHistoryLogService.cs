/*
 * Auth history contract that adds an entity directly but takes AuthHistoryModel items, not
 * entities, when removing inactive users.
 */
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Interface
{
    public interface IAuthHistoryLogService
    {
        Task<bool> AddAuthHistoryAsync(AuthHistoryEntity model);
        Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryModel> userModel);
    }
}
