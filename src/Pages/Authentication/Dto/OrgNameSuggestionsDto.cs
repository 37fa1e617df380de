/*
 * Pairs an organization code with its name, both defaulting to empty strings.
 */
namespace Solviren.App.Desktop.Pages.Authentication.Dto;

public class OrgNameSuggestionsDto
{
    public string OrgCode { get; set; } = string.Empty;
    public string OrgName { get; set; } = string.Empty;
}
