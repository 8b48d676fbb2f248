using System.Threading;

namespace com.normenex.taldemex.client.sdk.oem
{
    /// <summary>
    /// Base class of the worker threads: a subclass overrides Run(), Start() runs it on a background thread.
    /// </summary>
    public class ThreadClass : IThreadRunnable
    {
        private Thread thread;

        public ThreadClass()
        {
            // The delegate binds to the virtual Run, so the subclass override is what runs after
            // Start.
            thread = new Thread(new ThreadStart(Run));
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
        }

        /// <summary>
        /// Runs the work item.
        /// </summary>
        public virtual void Run()
        {
        }

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public virtual void Start()
        {
            thread.Start();
        }
    }
}
