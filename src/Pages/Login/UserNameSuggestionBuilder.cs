/*
 * Turns user records into login suggestions grouped by OrgEmail. An email that appears more than
 * once gets one entry per user, labelled with the org name. A unique email is shown as it is. A
 * null input gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Solviren.App.Desktop.Pages.Login.Dto;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Pages.Login
{
    /// <summary>
    /// Builds the user name suggestions shown while an email is entered.
    /// </summary>
    internal static class UserNameSuggestionBuilder
    {
        public static List<UserNameSuggestionDto> BuildSuggestions(IEnumerable<UserModel>? users)
        {
            var suggestions = new List<UserNameSuggestionDto>();
            // The null-conditional yields null when users is null, which the check below turns
            // into an empty result.
            var groupsByOrgEmail = users?.GroupBy(user => user.OrgEmail).ToList();
            if (groupsByOrgEmail == null)
            {
                return suggestions;
            }

            foreach (var group in groupsByOrgEmail)
            {
                if (group.Count() > 1)
                {
                    // The same email exists in several organisations, so show the org name too.
                    foreach (var user in group)
                    {
                        suggestions.Add(new UserNameSuggestionDto
                        {
                            UserId = user.UserId,
                            OrgEmail = user.OrgEmail,
                            UserName = user.UserName,
                            UserNameDisplayText = user.OrgEmail + "(" + user.OrgName + ")",
                            AuthType = user.AuthType
                        });
                    }
                    continue;
                }

                // Every group holds at least one user, so First always finds one here.
                var singleUser = group.First();
                suggestions.Add(new UserNameSuggestionDto
                {
                    UserId = singleUser.UserId,
                    OrgEmail = singleUser.OrgEmail,
                    UserName = singleUser.UserName,
                    UserNameDisplayText = singleUser.OrgEmail,
                    AuthType = singleUser.AuthType
                });
            }

            return suggestions;
        }
    }
}
