namespace Solviren.App.Desktop.Services.Dto
{
    /// <summary>
    /// One audit entry as the callers give it; the time is added when it is logged.
    /// </summary>
    public class AuditLogDto
    {
        public string Action { get; set; } = string.Empty;
        public string Info { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
    }
}
