namespace com.normenex.taldemex.client.sdk.components.resource.common
{
    // Reason codes passed to the listener when a resource is unloaded
	public enum EVENT_CODE : short
	{
        /// <summary>the session terminated normally
        /// </summary>
        CLIENT_DISCONNECTED_NORMALLY = 0,

        /// <summary>IO error caused the session disconnect
        /// THIS MEANS THAT THE APP LOST CONNECTION
        /// </summary>
		CLIENT_SOCKET_SHUTDOWN_UNEXPECTEDLY = 1,
		/// <summary>client didn't receive ping in time<br></br>
		/// THIS MEANS THAT THE APP LOST CONNECTION
		/// </summary>
		CLIENT_PING_TIMEOUT = 2,
		/// <summary>the socket was idle for too long
		/// <br></br>THIS MEANS THAT THE APP LOST CONNECTION
		/// </summary>
		CLIENT_IDLE_TIMEOUT = 3,
		/// <summary>session timeout</summary>
		NSS_TERMINATED_SESSION_TIMEOUT = 4,
		/// <summary>server terminated the session with an error</summary>
		NSS_TERMINATED_SESSION_ERROR = 5,
		/// <summary>gateway terminated the session with an error</summary>
		GW_TERMINATED_SESSION_ERROR = 6,
		/// <summary>session terminated normally by application server</summary>
		APP_SERVER_SESSION_TERMINATED_NORMALLY = 7,
		/// <summary>session terminated with an error by application server</summary>
		APP_SERVER_SESSION_TERMINATED_ERROR = 8
	}
}
