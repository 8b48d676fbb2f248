namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Task to be run by the TimerSystem.
    /// </summary>
    public interface ITimerSystemTask
    {
        /// <summary>
        /// Invoked when the task is due.
        /// </summary>
        void Run();
    }
}
