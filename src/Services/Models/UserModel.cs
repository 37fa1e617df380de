/*
 * Local record of a registered user, holding keys, identity, organization, authentication type,
 * login state, failed login count and soft-lock time.
 */
using System;

namespace Solviren.App.Desktop.Services.Models;

public class UserModel
    {
    public string KeyPair { get; set; } = string.Empty;
    public string OrgEmail { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string SUID { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string ZID { get; set; } = string.Empty;
    public string PublicKey { get; set; } = string.Empty;
    public string OrgName { get; set; } = string.Empty;
    public string AuthType { get; set; } = string.Empty;
    /// <summary>
    /// A separate public key for the Windows Hello sign-in path.
    /// </summary>
    public string WinHelloPubKey { get; set; } = string.Empty;
    public int UserId { get; set; }
    public DateTime CreatedOn { get; set; }	
    public bool IsLoggedIn { get; set; }
    /// <summary>
    /// Starts at 0.
    /// </summary>
    public int FailedLogin { get; set; }
    /// <summary>
    /// Null means no soft lock is recorded.
    /// </summary>
    public DateTime? SoftLockTime { get; set; }
}
