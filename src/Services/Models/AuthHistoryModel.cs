/*
 * Holds one past sign-in entry: the username, when the entry was created, and a Guid identifier.
 */
namespace Solviren.App.Desktop.Services.Models;

public class AuthHistoryModel
{
    public string Username { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public Guid SUID { get; set; }
}
