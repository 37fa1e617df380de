using Prism.Events;

namespace Solviren.App.Desktop.Core;

/// <summary>
/// Asks the shell (MainViewModel) to show another page.
/// </summary>
public class PageReloadEvent : PubSubEvent<PageReloadEventData>
{
}
