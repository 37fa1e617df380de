using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solviren.App.Desktop.Services
{
    /// <summary>
    /// Service for Operations on Auth History Log Entity
    /// </summary>
    public class AuthHistoryLogService : IAuthHistoryLogService
    {
        private readonly IAuthHistoryLogRepository _authHistoryLogRepo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="authHistoryLogRepo">Auth History Log Repo</param>
        public AuthHistoryLogService(IAuthHistoryLogRepository authHistoryLogRepo)
        {
            _authHistoryLogRepo = authHistoryLogRepo;
        }

        /// <summary>
        /// Service to add new auth history log in repo
        /// </summary>
        /// <param name="model">Auth History Log Entity</param>
        public async Task<bool> AddAuthHistoryAsync(AuthHistoryEntity model)
        {
            await _authHistoryLogRepo.AddAuthHistoryAuditLog(model);
            // Returns true whenever the call completes; repository failures surface as exceptions
            // rather than false.
            return true;
        }

        /// <summary>
        /// Removes the inactive users from auth history.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RemoveInactiveUsersFromAuthHistory(List<AuthHistoryModel> userModel)
        {
            // Only each model's Username is passed on, and the lookup result, not the given
            // models, is what gets removed.
            var users = await _authHistoryLogRepo.GetUsersFromAuthHistoryAsync(userModel.Select(b => b.Username).ToList());
            // ConfigureAwait(true) resumes on the captured context, such as the WPF UI thread,
            // after removal.
            await _authHistoryLogRepo.RemoveInactiveUsersFromAuthHistory(users).ConfigureAwait(true);
            return true;
        }
    }
}
