using System;
using com.normenex.taldemex.client.sdk.common.oem.api;


namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Openning socket callback interface for notifying whether the socket is open successfully.
    /// </summary>
	public interface OpenSocketCallback
    {
	    /// <summary>
        /// Callback interface for the openSocket() network method.
	    /// <see cref="NetworkSystem.openSocket"/>
	    /// </summary>
		/// <param name="status"><see cref="NetworkStatus"/></param>
		/// <param name="socketStruct">isolate the namespace and set SocketStruct equals to the socketStruct Socket struct to use to pass to other network methods</param>
		/// <param name="context">isolate the namespace and set UserData equals to the context Context passed to the openSocket method unchanged.  May be NULL.</param>
        void openSocketCallback(NetworkStatus status, Object socketStruct, Object context);
    }
}
