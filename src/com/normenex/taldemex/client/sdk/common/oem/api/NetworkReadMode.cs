using com.normenex.taldemex.client.sdk.common.oem.api;


namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// Describes the mode for socket reading.
	/// </summary>
	public enum NetworkReadMode
	{

	    /// <summary>
	    /// Read data with socketRead as data is available, up to the requested size
	    /// <p>
	    /// Partial reads are OK, return as soon as any data is read.
	    ///
	    /// </summary>
		NETWORK_READ_PARTIAL = 0,

	    /// <summary>
	    /// Read data with socketRead, and block until the requested length of data is read.
	    /// <p>
	    /// Data may be available for partial amounts of data requested, but the socketRead must not
	    /// complete until the full amount is read.
	    /// </summary>
		NETWORK_READ_FULL = 1
    }
}
