using System;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.common.oem.api
{
    /// <summary>
    /// The system provides mechanisms for inter-device communication between
    /// application device and speech device.  Device implementers provide a
    /// means of passing messages between the application device and speech device
    /// using specified APIs.  The purpose of message passing is to separate the
    /// operation of speech devices from application device operation.
    /// </summary>
	public interface MessageSystem
    {
	    /// <summary>
	    /// The total number of worker threads or devices that receive the message.
        /// </summary>
        int NumOfVRThreads
        {
            // Counts receivers even while VRAddr is still null during initialization, so do not
            // index VRAddr by this count without a null check.
            get;
        }

	    /// <summary>
	    /// The addresses of the receiving devices.  
	    /// 
	    /// Use this to get the worker threads (receivers).
        /// </summary>
		/// 
		/// &nbsp;
		/// 
        /// *NOTE* This can/should actually return null at Initialization!
		/// Messages are 
		/// sent to this method as the threads are started!  <b>Do not ignore the message 
		/// sent if the returned object is <code>null</code></b>
        Object[] VRAddr
        {
            // Null is a valid result during initialization, since threads come up one by one.
            // Callers must handle it and still deliver the message.
            get;
        }

	    /// <summary>
	    /// Returns the address of the MessageHandler/listener object.  This object should 
	    /// be valid at all times, except when the worker thread is stopping.
        /// </summary>
        Object MyAddr
        {
            // The contract allows this to be invalid while the worker thread is stopping, so a
            // cached value may not outlive a stop.
            get;
        }

	    /// <summary>
        /// Sets the SessionId of the device.  This is called in the course of recognition
	    /// to correlate the audio information and log messages back to a server session.
        /// </summary>
        /// <param name="sessionId">The SessionId is a byte array.</param>
        Byte[] SessionId { set; }

	    /// <summary>
	    /// Schedules the specified <code>TimerSystemTask</code> execution                    
	    /// for long delay runnable tasks.  This method is optional and needed
	    /// at the Recognitionworker side where it needs to handle timeouts and                    
	    /// other network requests.
        /// </summary>
        /// <remarks>
        /// Because MessageHandler does not extend TimerSystemTask, an object must be created that excutes the needed handler method.  For example, 
        /// vocalize listener has a Timeout task that is defined INSIDE the VocalizeListener, so that
        /// the trigger method of the Timeout calls the VocalizeListeners method.
        /// 
        /// </remarks>
        /// <param name="task"></param>
        /// <param name="delay"></param>
        void scheduleTask(ITimerSystemTask task, int delay);

	    /// <summary>
	    /// Cancels the specified <code>TimerSystemTask</code> for long delay runnable tasks.                    
	    /// This method is optional and needed at the Recognitionworker side where it                    
	    /// needs to handle timeouts and other network requests.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        bool cancelTask(ITimerSystemTask task);
        
	    /// <summary>
	    /// Sends the specified message using the specified VRI transport mechanism.
	    /// The sender can be subclasses of the ImessageHandler base class.  The recipient (receiver) or
	    /// handler MUST implement MessageHandler.handleMessage.
        /// </summary>
	    /// <param name="msgData">Message data to be sent</param>
	    /// <param name="msgHandler">The MessageHandler class for the recipient.</param>
	    /// <param name="sender">Address of the sender Object</param>
	    /// <param name="receiver">Address of the receiver Object</param>
	    void send(MessageData msgData, MessageHandler msgHandler, Object sender, Object receiver);
        

        /// <summary>
        /// Stops the message system from accepting (and off-loading) the existing
        /// messages and also stops the scheduled tasks(timers).
        /// </summary>
        void stop();


    }
}
