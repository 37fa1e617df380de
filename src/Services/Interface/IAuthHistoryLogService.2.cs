using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Interface {
    public interface IAuthHistoryLogService {
        /// <summary>
        /// Creates a new user authentication history record.
        /// </summary>
        /// <param name="model">The authentication history entity representing the new user.</param>
        /// <returns>A task that represents the asynchronous operation. The task result is a boolean value indicating whether the operation was successful.</returns>
        Task<bool> AddAuthHistoryAsync(AuthHistoryEntity model);
        /// <summary>
        /// Removes inactive users from the authentication history log.
        /// </summary>
        /// <param name="userModel">The list of users to be removed from the authentication history.</param>
        /// <returns>A task representing the asynchronous operation. The task result is a boolean value indicating
        /// whether the removal operation was successful or not.</returns>
        Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryModel> userModel);
    }
}
