using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Callback For ReadSocket that defines a callback interface for socket reads.
    /// </summary>
	public interface ReadSocketCallback
    {
	    /// <summary>
        /// Callback for ReadSocket that defines a callback interface for socket reads.
	    /// <see cref="NetworkSystem.socketRead"/>
	    /// </summary>
		/// <param name="status"><see cref="NetworkStatus"/></param>
		/// <param name="socketStruct">isolate the namespace and set SocketStruct equals to the socketStruct Corresponding socket struct passed into the socketRead() method</param>
		/// <param name="buffer">isolate the namespace and set buffer equals to the buffer The buffer used to store the read data</param>
		/// <param name="offset">isolate the namespace and set offset equals to the offset Starting offset */</param>
		/// <param name="bufferLen">isolate the namespace and set bufferLen equals to the bufferLen Buffer size</param>
		/// <param name="bytesRead">isolate the namespace and set count equals to the bytesRead Number of bytes read. May be 0.</param>
		/// <param name="context">isolate the namespace set UserData equals to the context Context passed to the open method unchanged.  May be NULL.</param>
        void readSocketCallback(NetworkStatus status, Object socketStruct, Byte[] buffer, int offset, int bufferLen, int bytesRead, Object context);
    }
}
