/*
 * Pairs an organisation code with its display name, both defaulting to empty.
 */
namespace Solviren.App.Desktop.Pages.Authentication.Dto;

public class OrgNameSuggestionsDto
{
    public string OrgCode { get; set; } = string.Empty;
    public string OrgName { get; set; } = string.Empty;
}
