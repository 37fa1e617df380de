/*
 * Action and Status enums, each member tagged with a Description equal to its name; numbering
 * starts at 1, so 0 names no member.
 */
using System.ComponentModel;
using Solviren.App.Desktop.Data.Entity;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop.Services.Enums {
    public enum Action
    {
        [Description("Login")]
        Login = 1,
        [Description("UserRegistration")]
        UserRegistration = 2,
        [Description("Logout")]
        Logout = 3,
    }
    public enum Status
    {
        [Description("Success")]
        Success = 1,
        [Description("Failed")]
        Failed = 2
    }
}
