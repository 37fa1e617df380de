/*
 * Gathers the outcome of an authentication attempt: whether it succeeded, an error message, and
 * the action, organization code, source, session time and code returned with it. When an
 * organization has to be chosen, it also holds the suggested organizations.
 */
using Solviren.App.Desktop.Pages.Authentication.Dto;

namespace Solviren.App.Desktop.Services.Models;

public class AuthentcationResult
{
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;

    public string Action { get; set; } = string.Empty;
    public string OrgCode { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string SessionTime { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so callers can enumerate it without a null check.
    /// </summary>
    public List<OrgNameSuggestionsDto> OrgCodes { get; set; } = new();
}
