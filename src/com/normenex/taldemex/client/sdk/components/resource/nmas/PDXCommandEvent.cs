namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    /// <summary>
    /// Values are explicit, so reordering members keeps each one's number.
    /// </summary>
    public enum PDXCommandEvent
    {
        TIMED_OUT_WAITING_FOR_RESULT=0, // timeout waiting for server messages
        REMOTE_DISCONNECTION=1,         // session level disconnection
        COMMAND_ENDED=2,                // command ended automatically after receiving a result
        COMMAND_IDLE_FOR_TOO_LONG=3 	// command ended because it was in idle for too long
    }
}
