namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// Outcome of comparing the running version against the latest and minimum versions.
    /// </summary>
    public enum AppVersionState
    {
        UpToDate,         // Current == Latest
        UpdateAvailable,  // Current < Latest
        BelowMinimum      // Current < Minimum
    }
}
