using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
	/// This defines a call-back listener for a message object received.
	/// </summary>
	public interface MessageHandler
    {
	    /// <summary>
	    /// This method is called when a message is notified to the vocalize thread.
        /// </summary>
        /// <param name="msgData">message to be send to the vocalizer thread.</param>
        /// <param name="msgSender">Address of the sender  object</param>
        void handleMessage(MessageData msgData, Object msgSender);
	}
}
