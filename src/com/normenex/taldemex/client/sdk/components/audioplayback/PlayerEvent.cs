/*
 * Events a player reports to its listener during playback.
 */
namespace com.normenex.taldemex.client.sdk.components.audioplayback {
    public enum PlayerEvent
    {
        STARTED, STOPPED, BUFFERING, BUFFER_PLAYED, PLAYBACK_ERROR
    }
}
