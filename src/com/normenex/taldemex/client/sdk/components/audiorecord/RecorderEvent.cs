namespace com.normenex.taldemex.client.sdk.components.audiorecord {

    /// <summary>
    /// Delivered through TALDEMEXAudioRecordListener.recorderUpdate. Besides STOPPED, two values
    /// are stops named for a speech condition, so stop handling should cover all three.
    /// </summary>
    public enum RecorderEvent
	{
		/// <summary>
		/// The record has been started.
		/// </summary>
		STARTED,
		
		/// <summary>
		/// The record has been stopped.
		/// </summary>
		STOPPED,
		
		/// <summary>
		/// The recorder has recorded an audio buffer.
		/// </summary>
		BUFFER_RECORDED,
		
		/// <summary>
		/// The recorder has failed when recording.
		/// </summary>
		RECORD_ERROR,
		
		/// <summary>
		/// No speech is found in the dictation audio
		/// </summary>
		STOPPED_NO_SPEECH,
		
		/// <summary>
		/// The recorder has detected the end of speech when recording
		/// </summary>
		STOPPED_END_OF_SPEECH,
		
		/// <summary>
		/// The recorder has detected the beginning of speech.
		/// </summary>
		START_OF_SPEECH
	}
}
