using CommunityToolkit.Mvvm.ComponentModel;

namespace Solviren.App.Desktop.Pages.Login.Dto
{
    /// <summary>
    /// This Dto class used to suggest userName based on enterd email 
    /// </summary>
    public class UserNameSuggestionDto
    {
        /// <summary>
        /// UserId tells apart entries that share the same OrgEmail.
        /// </summary>
        public int UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string OrgEmail { get; set; } = string.Empty;
        //This is to display email with org name
        public string UserNameDisplayText { get; set; } = string.Empty;

        public string AuthType { get; set; } = string.Empty;

        /// <summary>
        /// UserNameSuggestionBuilder never sets this, so it stays empty there.
        /// </summary>
        public string OrgCode { get; set; } = string.Empty;
    }
}
