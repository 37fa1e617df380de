using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Solviren.App.Desktop.Helpers
{
    /// <summary>
    /// Shows the wait cursor until the dispatcher next goes idle. The state is static, so the whole
    /// app shares it.
    /// </summary>
    public static class UIService
    {
        private static bool IsBusy;

        /// <summary>
        /// Sets the cursor to the wait cursor
        /// </summary>
        /// <remarks>
        /// This should be called within the VM. Note that, there are known issues when using the DataBinding to disable the behaviour 
        /// </remarks>
        public static void SetBusyState() => SetBusyState(true);

        /// <summary>
        /// Sets the cursor to the wait cursor or back to default
        /// </summary>
        /// <param name="busy">if TRUE, cursor is set to waiting, otherwise it is default</param>
        /// <remarks>
        /// This should be called within the VM. Note that, there are known issues when using the DataBinding to disable the behaviour 
        /// </remarks>
        private static void SetBusyState(bool busy)
        {
            // Only a change of state does anything, so repeated busy calls while already busy
            // start no extra timers.
            if (busy != IsBusy)
            {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                // The constructor that takes a callback also starts the timer. ApplicationIdle
                // priority delays the tick until pending UI work has run, and the tick then clears
                // the cursor.
                if (IsBusy)
                {
                    // A timer to override the cursor.
                    var timer = new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, new EventHandler(OnTimerTick), Application.Current.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Timeout for setting the cursor back to normal
        /// </summary>
        private static void OnTimerTick(object sender, EventArgs e)
        {
            // getting an object associated with this delegate
            if (sender is DispatcherTimer timer)
            {
                SetBusyState(false);
                // Stopping makes the timer fire once; the next busy call creates a new one.
                timer.Stop();
            }
        }
    }

}
