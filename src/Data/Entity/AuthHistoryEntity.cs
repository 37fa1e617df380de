/*
 * A stored authentication record. Its text fields default to empty strings rather than null, and
 * CreatedOn defaults to DateTime's default value until it is set.
 */
namespace Solviren.App.Desktop.Data.Entity
{
    public class AuthHistoryEntity : BaseEntity
    {
        public Guid ZID { get; set; }
        public Guid SUID { get; set; }
        public string AuthCode { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
        public string UserPublicKey { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
    }
}
