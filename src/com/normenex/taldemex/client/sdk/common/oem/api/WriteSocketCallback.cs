using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// WriteSocketCallback which defines a callback interface for socket writes 
    /// </summary>
	public interface WriteSocketCallback
    {
	    /// <summary>
        /// Callback For WriteSocketCallback which defines a callback interface for socket writes 
	    /// <see cref="NetworkSystem.socketWrite"/>
	    /// </summary>
		/// <param name="status"><see cref="NetworkStatus"/></param>
		/// <param name="socketStruct">isolate the namespace and set SocketStruct equals to the socketStruct Corresponding socket struct passed into the socketWrite() method</param>
		/// <param name="buffer">isolate the namespace and set buffer equals to the buffer The buffer used to hold the written data</param>
		/// <param name="offset">isolate the namespace and set offset equals to the offset Starting offset </param>
		/// <param name="bufferLen">isolate the namespace and set bufferLen equals to the bufferLen Buffer size</param>
		/// <param name="bytesWritten">isolate the namespace and set count equals to the bytesWritten Number of bytes written. May be 0.</param>
		/// <param name="context">isolate the namespace and set context equals to the context Context passed to the open method unchanged.  May be NULL.</param>
        void writeSocketCallback(NetworkStatus status, Object socketStruct, Byte[] buffer, int offset, int bufferLen, int bytesWritten, Object context);
    }
}
