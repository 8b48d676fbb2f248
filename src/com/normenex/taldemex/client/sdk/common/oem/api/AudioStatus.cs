using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// AudioStatus Options.
    /// </summary>
	public enum AudioStatus
	{
	    /// <summary>
	    /// All Audio Operations Successful.
        /// </summary>
		AUDIO_OK = 0,

	    /// <summary>
	    /// At Least One Operation Failed.
	    /// </summary>
		AUDIO_ERROR = 1
    }
}
