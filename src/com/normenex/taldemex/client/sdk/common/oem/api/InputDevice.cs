namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Options for what kind of audio to record.
    /// </summary>
	public enum InputDevice
	{
	    /// <summary>
	    /// Microphone Input
        /// </summary>
		MICROPHONE = 0,

	    /// <summary>
	    /// recording from the NETWORK
	    /// </summary>
		NETWORK = 1,

		/// <summary>
		/// Same numbers as the matching OutputDevice headset members, 2 and 3.
		/// </summary>
		BLUETOOTH_HEADSET = 2,
		WIRED_HEADSET = 3
    }
}
