using System;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
	/// <summary>
    /// Callback interface for Playback.
	/// </summary>
	public interface DoneCallback
    {
	    /// <summary>
	    /// Invoked when playing is done.
        /// It is now safe for the OEM to discard the context buffer and any
        /// associated state information.
        /// </summary>
        /// <param name="status">AudioStatus.AUDIO_OK if Playback Complete, AudioStatus.AUDIO_ERROR if Playback
        /// Failed.</param>
        /// <param name="context">isolate the namespace and set UserData equals to the context passed in the corresponding
        /// startPlayback() function.  May be NULL.</param>
        void doneCallback(AudioStatus status, Object context);
    }
}
