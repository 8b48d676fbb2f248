using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Callback StopCallback for audio playback and recording.  
	/// Invoked when recorded/played audio has been stopped.
	/// Audio Record/Play can either stop due to an error or the SDK/Application trying to stop it.
	/// stopCallback is invoked only when the recording or playback is done,
	/// note that you MUST callback your stopCallback function on the same thread that the callback
	/// for record or playback is done.
	/// </summary>
	public interface StopCallback
    {
	    /// <summary>
	    /// Invoked when recording is stopped, indication that 
	    /// audio hardware is finished recording, but there might be some buffers
	    /// in the pipeline that need to be sent to the application before stopping.
	    /// </summary>
        /// <param name="status"></param>
        /// <param name="context">isolate the namespace and set UserData equals to the context passed to the stopRecording or stopPlaying function unchanged,.May be NULL.</param>
        void stopCallback(AudioStatus status, Object context);
    }
}
