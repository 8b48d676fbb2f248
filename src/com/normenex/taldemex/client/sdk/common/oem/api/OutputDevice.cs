namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Options for Audio Output.
	/// </summary>
	public enum OutputDevice
	{
		
		/// <summary>
		/// playback into speaker
		/// </summary>
		SPEAKER = 0,
		
		/// <summary>
		/// Same number as InputDevice.NETWORK, as are both headset values.
		/// </summary>
		NETWORK = 1,
		
		BLUETOOTH_HEADSET = 2,
		WIRED_HEADSET = 3
	}
}
