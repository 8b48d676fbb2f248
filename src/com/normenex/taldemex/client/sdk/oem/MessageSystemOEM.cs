using System;

using com.normenex.taldemex.client.sdk.common.oem.api;
using System.Collections.Generic;
using System.Threading;

namespace com.normenex.taldemex.client.sdk.oem
{
    public class MessageSystemOEM : MessageSystem
    {
        private static readonly Object syncObj = new Object();
        /// <summary>
        /// Static, so every instance shares one queue; each constructor clears it, dropping
        /// messages still pending from other instances.
        /// </summary>
        private static List<Message> msgQ = new List<Message>();

        private byte[] m_sessionid;
        private TimerSystemOEM m_timer;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageSystemOEM()
        {
            msgQ.Clear();
            this.m_timer = new TimerSystemOEM();
        }

        /// <summary>
        /// Create a TALDEMEX Message with the specified MessageData and MessageHandler.
        /// 
        /// Optionally set the message receiver prior to sending the message.
        /// </summary>
        /// <param name="msgData">MessageData containing the data to be received by the message handler.</param>
        /// <param name="msgHandler">The MessageHandler to receive the message.</param>
        /// <returns></returns>
        public Message createMessage(MessageData msgData, MessageHandler msgHandler)
        {
            return new Message(msgData, msgHandler);
        }

        /// <summary>
        /// Message sender uses this to obtain the number of worker threads.
        /// </summary>
        /// <returns>Integer - Total number of worker threads.</returns>
        public int NumOfVRThreads { get { return 1; } }

        /// <summary>
        /// Message sender uses this to obtain the Object array of message receivers.  
        /// </summary>
        /// <returns>Object array of message receivers; The system should store thread id or equivalent information to determine the correct message receiver.</returns>
        public Object[] VRAddr
        {
            get
            {
                Object[] receiver = new Object[1];

                // Returns whichever thread reads this property, as a single entry matching
                // NumOfVRThreads.
                receiver[0] = Thread.CurrentThread;
                return receiver;

            }
        }

        /// <summary>
        /// @return the thread that is initialising the SDK
        /// </summary>
        public Object MyAddr
        {

            get
            {
                return Thread.CurrentThread;
            }
        }

        public Byte[] SessionId
        {
            set
            {
                this.m_sessionid = value;
            }

        }

        /// <summary>
        /// Schedule the specified TimerSystemTask, after the specified delay.
        /// </summary>
        /// <param name="task">The TimerSystemTask to execute.</param>
        /// <param name="delay">The delay (in milliseconds) until the task is to be executed.</param>
        public void scheduleTask(ITimerSystemTask task, int delay)
        {

            this.m_timer.schedule(task, delay);

        }

        /// <summary>
        /// Cancel the specified TimerSystemTask.
        /// </summary>
        /// <param name="task">The TimerSystemTask to cancel.</param>
        /// <returns>Boolean - true if the task in question could be cancelled; false otherwise.</returns>
        public bool cancelTask(ITimerSystemTask task)
        {
            return this.m_timer.cancel(task);
        }

        /// <summary>
        /// Sends a specified Message to the specified message handler.
        /// </summary>
        /// <param name="msgData">MessageData containing the data to be received by the message handler.</param>
        /// <param name="msgHandler">The MessageHandler to receive the message.</param>
        /// <param name="sender">The sender of the message, an Object that was obtained from MyAddr of this MessageSystemOEM.</param>
        /// <param name="receiver">The receiver of the message, an Object that was obtained from VRAddr.</param>
        public void send(MessageData msgData, MessageHandler msgHandler, Object sender, Object receiver)
        {
            Message msg = this.createMessage(msgData, msgHandler);
            // Sender and receiver must be Thread objects; anything else throws
            // InvalidCastException before the message is queued.
            msg.msgReceiver = (Thread)receiver;
            msg.msgSender = (Thread)sender;

            lock (syncObj)
            {
                msgQ.Add(msg);

            }
            // One zero-delay task is scheduled per queued message. Each task removes whichever
            // message is oldest, so delivery is first-in, first-out rather than tied to the task
            // scheduled for it.
            this.scheduleTask(new TimerSystemTask(), 0);
        }

        public void stop()
        {
            m_timer.stop();
        }



        public class Message
        {
            public Thread msgSender;
            public Thread msgReceiver;
            public MessageHandler msgHandler;
            public MessageData msgData;

            public Message(MessageData data, MessageHandler handler)
            {
                this.msgData = data;
                this.msgHandler = handler;
            }
        }

        class TimerSystemTask : ITimerSystemTask
        {

            #region ITimerSystemTask Members

            /// <summary>
            /// The handler runs outside the lock, so it may call send without deadlocking. Any
            /// exception it throws is swallowed and that message is lost.
            /// </summary>
            public void Run()
            {
                try
                {
                    Message msg = null;
                    lock (syncObj)
                    {
                        if (MessageSystemOEM.msgQ.Count > 0)
                        {
                            msg = MessageSystemOEM.msgQ[0];
                            MessageSystemOEM.msgQ.RemoveAt(0);

                        }
                    }



                    if (msg != null && msg.msgHandler != null)
                    {
                        msg.msgHandler.handleMessage(msg.msgData, msg.msgSender);

                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion
        }




    }
}
