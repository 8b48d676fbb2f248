using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// TimerSystem.
    /// </summary>
	public interface TimerSystem
    {
        /// <summary>
	    /// Schedule a task after a delay. The task should run once and be discarded.
        /// </summary>
        /// <param name="task">ITimerSystemTask - ITimerSystemTask handle that will be returned in the task callback</param>
        /// <param name="delay">Int32 - delay in milliseconds</param>
        void schedule(ITimerSystemTask task, int delay);
        
		/// <summary>
		/// Cancel a scheduled task.
		/// </summary>
		/// <param name="task">ITimerSystemTask - ITimerSystemTask handle that was returned in the task callback</param>
		/// <returns><code>True</code> if canceled; <code>False</code> otherwise</returns>
		bool cancel(ITimerSystemTask task);
        
	    /// <summary>
	    /// Stops the message system from accepting (and off-loading) the existing
	    /// messages and also stops the scheduled tasks(timers)
	    /// </summary>
		void stop();
	}
}
