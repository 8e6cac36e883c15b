using System;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using System.Threading;

namespace WPFTicker
{
    /// <summary>
    /// This class contains threading extension methods for the WPF UI thread.
    /// </summary>
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        /// This method will invoke the delegate (anonymous method) you pass in on the UI thread if the calling thread 
        /// is not on the UI thread, otherwise it just invokes the method.
        /// This allows us to just call this method without caring if the calling thread is the UI thread or not.
        /// The priority passed in is the DispatcherPriority in which you want your delegate to run.
        /// </summary>
        /// <param name="disp">
        /// The UI thread.
        /// </param>
        /// <param name="dotIt">
        /// The anonymous method you wish to execute.
        /// </param>
        /// <param name="priority">
        /// The priority in which you want the delegate to run.
        /// </param>
        public static void InvokeIfRequired(this Dispatcher disp, System.Action dotIt, DispatcherPriority priority)
        {
            // If the calling thread is different from the thread associated with this Dispatcher
            if (disp.Thread != Thread.CurrentThread)
            {
                // Invoke is synchronous: the caller blocks until the delegate has run on the
                // dispatcher thread. The dispatcher thread must not be waiting on the caller
                // meanwhile.
                disp.Invoke(priority, dotIt);
            }
            else
            {
                // When already on the dispatcher thread, the delegate runs at once and the
                // priority is not used.
                dotIt();
            }
        }

    }
}
