namespace com.normenex.taldemex.client.sdk.oem
{
    /// <summary>
    /// Work item that can be run on a thread.
    /// </summary>
    public interface IThreadRunnable
    {
        /// <summary>
        /// Runs the work item.
        /// </summary>
        void Run();
    }
}
