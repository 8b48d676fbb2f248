using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// Provides an interface to the network 
    /// </summary>
	public interface NetworkSystem
    {
		/// <summary>
		/// Open the socket.
		/// </summary>
		/// <param name="hostName">String - The host name of the server to open.
		/// Note that this is <b>NOT</b> an IP address.  The OEM is to use DNS Lookup
		/// to determine the IP address for this hostName</param>
		/// <param name="port">Int16 - The port to connect to</param>
		/// <param name="openCallback">OpenSocketCallback - Callback interface to invoke on completion of open network</param>
		/// <param name="closeCallback">CloseSocketCallback -  Callback interface to invoke on completion of close network</param>
		/// <param name="context">isolate the namespace and set UserData equals to the context - Context to use for calling CloseSocketCallback</param>
		/// <see cref="OpenSocketCallback"/>
		/// <see cref="CloseSocketCallback"/>
        void openSocket(String hostName, int port, OpenSocketCallback openCallback, CloseSocketCallback closeCallback, Object context);
        
		/// <summary>
		/// Set the socket's session id.
		/// </summary>
		/// <param name="socketStruct">SocketStruct - Socket structure to hold socket data</param>
		/// <param name="sessionId">Byte[] - Contains the session id</param>
        void setSessionId(Object socketStruct, Byte[] sessionId);
        
        /// <summary>
		/// Close the socket.
		/// </summary>
		/// <param name="socketStruct">SocketStruct - Socket structure to hold socket data</param>
		void closeSocket(Object socketStruct);
        
		/// <summary>
		/// Clear pending operations this will be called when socket read/write timesout
		/// </summary>
		/// <param name="socketStruct">SocketStruct - Socket structure to hold socket data</param>
		void clearPendingOps(Object socketStruct);
        
		/// <summary>
		/// Read from the network with socketStruct as socket object.
		/// If mode is readMode.READ_PARTIAL: Partial Reads OK, return as soon as any data is read.
		/// If mode is readMode.READ_FULL: Blocking Read, block until bufferLen amount of data is read.
		/// The OEM code may wish to also have a timeout for this network read.
		/// </summary>
		/// <param name="socketStruct">SocketStruct - Socket structure to hold socket data</param>
		/// <param name="mode">NetworkReadMode - Mode to use for reading.  Either full or partial read.</param>
		/// <param name="buffer">Byte[] - The buffer to hold the read data</param>
		/// <param name="offset">Int32 - The offset in the buffer to start read</param>
		/// <param name="readLen">Int32 - The length to read, starting at offset, not wrapping the buffer.
        /// <c>
        /// if offset == 0, readLen must be &lt; bufferLen
        /// if offset &gt; 0, readLen + offset must be less than length.
        /// </c></param>
        /// <param name="socketCallback">ReadSocketCallback - Callback interface to invoke when read is completed.</param>
        /// <param name="context">Context - Context to use to invoke callback.</param>
        /// <returns>
        /// NetworkStatus.NETWORK_OK if Read OK, transaction complete
        /// NetworkStatus.NETWORK_ERROR if Read Error
        /// NetworkStatus.NETWORK_MEMORY_ERROR if Memory Error
        /// </returns>
        NetworkStatus socketRead(Object socketStruct, NetworkReadMode mode, Byte[] buffer, int offset, int readLen, ReadSocketCallback socketCallback, Object context);
        
        /// <summary>
		/// Write to the network.
        /// </summary>
		/// <param name="socketStruct">SocketStruct - Socket structure to hold socket data</param>
		/// <param name="buffer">Byte[] - Buffer containing bytes to write to socket</param>
		/// <param name="offset">Int32 - Offset to read buffer to start writing.</param>
		/// <param name="writeLen">Int32 -  Length to write, starting at offset, in read buffer, wrapping the buffer if needed.</param>
		/// <param name="socketCallback">WriteSocketCallback - Callback interface to invoke when write is completed .</param>
		/// <param name="context">isolate the namesapce and set UserData equals to the context - Context to use to invoke callback.</param>
		/// <returns>
        /// NetworkStatus.NETWORK_OK if Write OK, transaction complete
        /// NetworkStatus.NETWORK_ERROR if Write Error
        /// NetworkStatus.NETWORK_MEMORY_ERROR if Memory Error
		/// </returns>
        NetworkStatus socketWrite(Object socketStruct, Byte[] buffer, int offset, int writeLen, WriteSocketCallback socketCallback, Object context);

		/// <summary>
		/// Tell calling component whether or not we think the network is healthy
		/// </summary>
		/// <returns><code>true</code> if healthy, <code>false</code> if status unknown</returns>
		bool NetworkHealthy
		{
			// False means the state is unknown, not that the network is down, so callers should
			// not treat false as a failed connection. This flag is separate from the NetworkStatus
			// returned by socketRead and socketWrite, which reports each operation.
			get;
		}
    }
}
