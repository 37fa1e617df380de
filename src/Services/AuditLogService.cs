using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Services.Dto;
using Solviren.App.Desktop.Services.Enums;
using Solviren.App.Desktop.Services.Interface;

namespace Solviren.App.Desktop.Services
{
    /// <summary>
    /// Nlog service to add audit for actions performed
    /// </summary>
    public class AuditLogService : IAuditLogService
    {
        private readonly ILogger _auditLogger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logfactory"></param>
        public AuditLogService(ILoggerFactory logfactory)
        {
            // The category name is what NLog rules match on. Renaming it changes which rules, and
            // so which targets, receive the audit entries.
            _auditLogger = logfactory.CreateLogger("auditLogFile");
        }

        /// <summary>
        /// Adds the audit log to file
        /// </summary>
        /// <param name="auditLog"></param>
        public bool AddAuditLog(AuditLogDto auditLog)
        {
            // CreatedOn is stamped here with local time when the entry is logged; no time from the
            // caller is used.
            AuditEntity audit = new AuditEntity()
            {
                Action = auditLog.Action,
                Info = auditLog.Info,
                Status = auditLog.Status,
                CreatedBy = auditLog.CreatedBy,
                CreatedOn = System.DateTime.Now
            };
            // Logs audit to file
            _auditLogger.LogTrace(JsonConvert.SerializeObject(audit));

            // Returns true even when Trace is disabled for this category and nothing is written.
            return true;
        }

        /// <summary>
        /// Adds Audit log to file
        /// </summary>
        /// <param name="action"></param>
        /// <param name="info"></param>
        /// <param name="status"></param>
        public bool AddAuditLog(Enums.Action action, string info, Status status, string createdBy)
        {
            // Enum values are logged by name via ToString, so renaming a member changes the logged
            // text.
            var auditLog = new AuditLogDto
            {
                Action = action.ToString(),
                CreatedBy = createdBy,
                Info = info,
                Status = status.ToString()
            };

            return AddAuditLog(auditLog);
        }
    }
}
