using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.oem;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Audio Recording/Playback System.  The OEM MUST support writing a codec by default, and
	/// if a Codec is not a CHANNEL_8K codec, it MUST also support a 8kHz audio stream to pass
	/// into a vocoder in addition to the codec specified in getParams().
    /// 
    /// </summary>
	public interface AudioSystem
    {
        /// <summary>
        /// Start recording audio.
		/// <p>
		/// If input device is <code>InputDevice.AUDIO_INPUT_DEVICE_MICROPHONE</code>, then
		/// OEM should record audio and provide recorded audio in the buffer supplied by audioCallback.
		/// <p>
		/// If the input device is <code>InputDevice.AUDIO_INPUT_DEVICE_NETWORK</code>, then
		/// It is the responsibility of the OEM to provide speech data from the network.  The OEM can call
		/// any network function they choose to fetch audio from the network, as long as it calls the
		/// <code>audioCallback</code> with the Codec indicated by <code>getParams()</code>.
        /// </summary>
        /// <param name="inputDevice">Input Device to use to start recording.  There are no guarantees that
        /// &quot;connection type&quot; instances for the network connections, if used, would be the same. Valid
        /// values are listed in the <code>InputDevice</code> object.
        /// The correct value for Bluetooth or wired earphone input device (<code>BLUETOOH_HEADSET</code>
        /// or <code>WIRED_HEADSET</code>) is dependent upon the implementation of a particular platform OEM. </param>
        /// <param name="audioCallback">Audio Callback to use for requesting data to be recorded.
		/// The OEM should call<code>audioCallback</code> periodically to request audio from whence ever it is
		/// from.  SAMPLES_PER_SECOND should be enough to allow timely audio pre-fetching.
        /// </param>
		/// <param name="stopCallback">Callback to invoke when stopping. See <see cref="AudioSystem.stopRecording"/>.	
        /// </param>
        /// <param name="startOfSpeechCallback">Callback to invoke when starting of speech is detected </param>
        /// <param name="noSpeechCallback">Callback to invoke when end of speech is detected </param>
        /// <param name="endOfSpeechCallback">Callback to invoke when end of speech is detected </param>
		/// <param name="context">Context to use for calling later callback functions. </param>
        /// <returns>0 if Audio Recording was successfully started, error code otherwise</returns>
        int startRecording(InputDevice inputDevice, AudioCallback audioCallback, StopCallback stopCallback, StartOfSpeechCallback startOfSpeechCallback, NoSpeechCallback noSpeechCallback, EndOfSpeechCallback endOfSpeechCallback, Object context);
        

	    /// <summary>
	    /// Pause recording.
	    /// This function may need to be interrupt-driven in order for audio recording to be
	    /// started/stopped quickly enough to not lose any audio.  However, if the audio
	    /// recording is handled by a seperate recording thread, it should be able to pause
	    /// recording simply by not calling audioCallback(), and resuming recording simply by
	    /// continuing to call audioCallback().
	    /// </summary>
        /// <param name="pause">0 if Pause Recording Off, 1 if Pause Recording On. Invalid Values should be treated as a request to stop recording entirely. In this way, should one have performed a pause, but then have an application crash, the OEM Code can still terminate the connection cleanly.</param>
	    void pauseRecording(int pause);

        /// <summary>
        /// Stop/Abort audio recording.  Terminate recording thread or audioCallback timer.
	    /// This function may also be used to abort recording.
        /// It is possible that there may be more audio in the audio pipe at the time that this method
        /// is called.  I do NOT recommend immediately stopping the audio recording, but rather continuing
        /// to call the <code>audioCallback</code> until the <code>audioCallback</code> provides no more
        /// data.  The recommended algorithm is below:
        /// <code>
        /// while(true)
        /// {
        ///    audioCallback(0, buffer, buflen, userData, null);
        ///    if (buflen == 0 || buflen == -1)
        ///       break;
        /// }
        /// </code>
        /// Specifically note that if the network is being used, and if the network link does not
        /// allow non-blocking reads of an arbitrary length of bytes, there may be some additional
        /// audio there to read when stopping.  Therefore, it is strongly recommended to have your
        /// recording implementations use a blocking <code>socketRead()</code> to read
        /// </summary>
        /// <param name="stopCallback">Callback to invoke when recording has stopped and audio callback is no longer being called.  
		/// This should be when the audio record/play is actually complete, that is, there is no more record/play audio leftover</param>
        /// <param name="context">Context passed to the callback functions from the SDK, unchanged.  May be NULL.</param>
        void stopRecording(StopCallback stopCallback, Object context);
     

        /// <summary>
        /// Start audio playback.
		/// Prepare audio object for playback.  
		/// If the OutputDevice is AUDIO_OUTPUT_DEVICE_SPEAKER, then 
		/// playback audio as requested by the 
		/// callback, and send audio to the speaker.
		/// If the OutputDevice is AUDIO_OUTPUT_DEVICE_NETWORK, then
		/// the OEM is responsible to send audio to the server over
		/// the network.
		/// A mode is specifid to say whether to use a blocking write or
		/// not.  It is expected that the OEM to write speex frames using
		/// the specified Codec.  Note that speex codec has a frame
		/// size of 38 bytes.
        /// </summary>
        /// <param name="outputDevice">Output Device to use to start playback.  Valid Values are in <code>OutputDevice</code>.</param>
        /// <param name="audioCallback">Callback to be used to retrieve audio to play.</param>
        /// <param name="doneCallback">Callback to be invoked when playing should stop.  NOTE: this call
        /// might not be immediate.  After issuing the callback, OEM must discard context
        /// and any state information, as they will NOT be re-used after receipt of this
        /// callback - there is no guarantee that the callee will have finished playing all
        /// audio by the time the <code>stopCallback</code> is called.  In the case of a
        /// network connection, the callee MUST stop writing when the writeCallback is
        /// invoked with an error condition.
        /// </param>
        /// <param name="context">Context to use for calling callback functions. </param>
        /// <returns></returns>
        bool startPlayback(OutputDevice outputDevice, AudioCallback audioCallback, DoneCallback doneCallback, Object context);
        

        /// <summary>
        /// Pause playback.
        /// </summary>
        /// <param name="pause">0 if Pause Off, 1 if Pause On. Invalid values should be treated as a request to stop playback entirely. In this way, should one have performed a pause, but then have an application crash, the OEM Code can still terminate the connection cleanly.</param>
        void pausePlayback(int pause);

        /// <summary>
        /// Stop/Abort audio playback.  Terminate recording thread or audioCallback timer.
		/// This function may also be used to abort playback.
		/// It is possible that there may be more audio in the audio pipe at the time that this method
		/// is called.  I do NOT recommend immediately stopping the audio playback, but rather continuing
		/// to call the <code>audioCallback</code> until the <code>audioCallback</code> provides no more
		/// data.
        /// </summary>
        /// <param name="stopCallback">Callback to invoke when recording has stopped and audio callback is no longer being called. 
        /// This should be when the audio record/play is actually complete, that is, there is no more record/play audio leftover. 
		/// </param>
        /// <param name="context">Context passed to the callback functions from the SDK, unchanged.  May be NULL.</param>
        void stopPlayback(StopCallback stopCallback, Object context);
        

        /// <summary>
        /// Update the parameters with the request and current value for the
		/// specified audio request parameters and format times.  Note that the OEM may change
		/// any of the current values returned by this function.
        /// </summary>
        /// <param name="parameters">IN: Parameters to update OUT: Updated Parameters</param>
        void getParams(ref List<Parameter> parameters);
        
        /// <summary>
        /// Gets the preferred audio output device.
		/// always assumed to be connected, otherwise preference should be forced by OEM.
        /// 
        /// </summary>
        /// <returns></returns>
        OutputDevice getOutputDevice();
        

        /// <summary>
        /// Gets the preferred audio input device.
        /// </summary>
        /// <returns></returns>
        InputDevice getInputDevice();
    }
}
