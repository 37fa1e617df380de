using Prism.Events;

namespace Solviren.App.Desktop.Core;

/// <summary>
/// The payload is the logged-in flag: true when a session starts, false when it ends.
/// </summary>
public class UserLogoutEvent : PubSubEvent<bool>
{
}
