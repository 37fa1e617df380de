/*
 * A stored audit record with the same four text fields as AuditLogDto, plus CreatedOn and an Id.
 */
namespace Solviren.App.Desktop.Data.Entity
{
    public class AuditEntity : BaseEntity
    {
        public string Action { get; set; } = string.Empty;
        public string Info { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
    }
}
