using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// The general network status
	/// </summary>
	public enum NetworkStatus
	{
	    /// <summary>
	    /// Operation Successful
	    /// </summary>
		NETWORK_OK = 0,

        /// <summary>
        /// Operation Failed
        /// </summary>
		NETWORK_ERROR = 1,

        /// <summary>
        /// Memory Error
        /// </summary>
        NETWORK_MEMORY_ERROR = 2,

        /// <summary>
        /// Operation Canceled
        /// </summary>
        CANCELED = 3
    }
}
