/*
 * Carries one user-name suggestion, holding the user's id, names, org email, auth type and org
 * code.
 */
namespace Solviren.App.Desktop.Pages.Login.Dto
{
    public class UserNameSuggestionDto
    {
        public int UserId { get; set; }
        /// <summary>
        /// String properties default to empty, so a new instance holds no null strings until one is
        /// assigned.
        /// </summary>
        public string UserName { get; set; } = string.Empty;
        public string OrgEmail { get; set; } = string.Empty;
        public string UserNameDisplayText { get; set; } = string.Empty;
        public string AuthType { get; set; } = string.Empty;
        public string OrgCode { get; set; } = string.Empty;
    }
}
