using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Callback for CloseSocket.
    /// </summary>
	public interface CloseSocketCallback
    {
	    /// <summary>
        /// Callback interface for the closeSocket() network method.
	    /// <see cref="NetworkSystem.closeSocket"/>
	    /// </summary>
		/// <param name="status"><see cref="NetworkStatus"/></param>
		/// <param name="socketStruct">Corresponding socket struct from the openSocket() callback</param>
		/// <param name="context">isolate the namespace and set UserData equals to the context Context passed to the closeSocket method unchanged.  May be NULL.</param>
	    void closeSocketCallback(NetworkStatus status, Object socketStruct, Object context);
	    
	    
    }
}
