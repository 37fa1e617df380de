/*
 * A locally stored user: identity and org details, key material, and the login and lockout state.
 * IUserRepository reads this record and changes it through one method per flag.
 */
namespace Solviren.App.Desktop.Data.Entity
{
    /// <summary>
    /// A user registered on this device. WinHelloPubKey stays null for users who sign in with a PIN.
    /// </summary>
    public class UserEntity : BaseEntity
    {
        public string UserName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string OrgName { get; set; } = string.Empty;
        public string OrgCode { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string KeyPair { get; set; } = string.Empty;
        public string PublicKey { get; set; } = string.Empty;
        public Guid ZID { get; set; }
        public Guid SUID { get; set; }
        public bool IsLoggedIn { get; set; }
        /// <summary>
        /// UpdateWithHashedPasswordAsync is the repository method that writes a user's password
        /// together with this flag.
        /// </summary>
        public bool IsHashed { get; set; }
        /// <summary>
        /// The repository raises and resets FailedLogin and SoftLockTime separately, through the
        /// Failed-login and Lock-out-time update methods and their Reset forms. SoftLockTime is
        /// nullable, so an unlocked user can carry no time.
        /// </summary>
        public int FailedLogin { get; set; }
        public DateTime? SoftLockTime { get; set; }
        public DateTime? LastLoggedAt { get; set; }
        public DateTime CreatedOn { get; set; }
        public string AuthType { get; set; } = string.Empty;
        public string? WinHelloPubKey { get; set; }
    }
}
