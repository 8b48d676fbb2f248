/*
 * Queues and carries out client commands for one connection over an XMode link, and routes the
 * server's replies back to waiting listeners and audio sinks. Public calls such as postBcpMessage
 * or vapRecord wrap their arguments in a MessageData. Each one is posted to the MessageSystem at
 * once when a session id is known and nothing is waiting, and otherwise is appended to
 * messageQueue. The MessageSystem later calls handleMessage, which unpacks the data and drives
 * XMode. When XMode reports CONNECTED through xmodeMsgCallback, sessionId is set and the queue is
 * re-posted in order. Inbound BCP replies are matched to listeners through requestIds and VAP
 * audio through audioSinks, while socketClosed resets the session state.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.core;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.util;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.common
{
    public class TALDEMEXSession : XMode.XModeListener, MessageHandler
    {
        // -- Constant

        private static byte[] emptySessionId = new byte[ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE];
        /// <summary>
        /// Shared by every session, so audio ids from NewAudioId are unique across all instances;
        /// it is only read and advanced under the type lock.
        /// </summary>
        private static int audioIdCount = 1;
        /// <summary>
        /// Maps a nibble from 0 to 15 to its hex character; used by getHex.
        /// </summary>
        private static string[] hexDigits = new string[]{"0","1","2","3","4","5","6","7",
			"8","9","A","B","C","D","E","F"};

        /// <summary>
        /// Command codes carried as the byte in MessageData.command; handleMessage and
        /// emptyMessageQueue cast them back, so each value must fit in a byte.
        /// </summary>
        private enum CMD : byte
        {
            CONNECT = 1,
            DISCONNECT = 2,
            BCP_FREE_RESOURCE = 3,
            VAP_RECORD_BEGIN = 4,
            VAP_RECORD = 5,
            VAP_RECORD_END = 6,
            BCP_SEND_MSG = 7,
        }

        // -- Member variable
        private Dictionary<long, TALDEMEXSessionListener> requestIds; // key: requestId, value: TALDEMEXSessionListener
        /// <summary>
        /// Maps an audio id to the sink that receives that id's VAP PLAY buffers; the entry is
        /// removed when PLAY_END for the id arrives.
        /// </summary>
        private Dictionary<int, TALDEMEXAudioSink> audioSinks;
        /// <summary>
        /// The underlying link; it calls back into this object through xmodeMsgCallback,
        /// socketClosed and socketOpened.
        /// </summary>
        private XMode xmode;
        private string server;
        private short port;
        /// <summary>
        /// Receives connect, disconnect and BCP event broadcasts; the list is emptied after every
        /// disconnect and after every BCP event.
        /// </summary>
        private List<TALDEMEXSessionListener> sessionListeners;
        private MessageSystem messageSystem;

        private ManagerListener managerListener;
        /// <summary>
        /// Holds commands posted while no session id is known, or while earlier commands are still
        /// waiting, so they keep their order; emptyMessageQueue drains it on CONNECTED and
        /// socketClosed clears it.
        /// </summary>
        private Queue<MessageData> messageQueue;
        /// <summary>
        /// Non-null only from the CONNECTED message until socketClosed; it gates direct sending in
        /// the public methods and every non-connection command in handleMessage.
        /// </summary>
        private byte[] sessionId;
        /// <summary>
        /// Set by connect, passed to XMode when connecting, and checked in parseXModeMsgVapPlay for
        /// Speex framing.
        /// </summary>
        private TALDEMEXDefines.Codec codec;
        /// <summary>
        /// Request id whose listener receives every BCP_DATA message, whatever request id the
        /// message itself carries.
        /// </summary>
        private long defaultReqId;

        // -- Constructor
        public TALDEMEXSession(string server, short port, string applicationId, byte[] appKey, List<Parameter> parameters, 
			MessageSystem messageSystem, ManagerListener managerListener) 
        {
            // XMode is created last and given this object as its listener, so every collection its
            // callbacks touch is already set up.
            this.server = server;
            this.port = port;
            this.messageSystem = messageSystem;
            this.managerListener = managerListener;

            this.messageQueue = new Queue<MessageData>();
            this.requestIds = new Dictionary<long, TALDEMEXSessionListener>();
            this.audioSinks = new Dictionary<int, TALDEMEXAudioSink>();
            this.sessionListeners = new List<TALDEMEXSessionListener>();

            this.xmode = new XMode(this.server, this.port, applicationId, appKey, this, parameters, messageSystem);
        }

        public virtual int NewAudioId
        {
            get
            {
                int id;
                // The lock is on the type, not the instance, because the counter is static and
                // shared by all sessions.
                lock (typeof(TALDEMEXSession))
                {
                    id = audioIdCount++;
                    // The counter only reaches int.MinValue when the increment wraps past
                    // int.MaxValue in an unchecked context; resetting to 1 keeps ids positive, so
                    // a call that returns int.MaxValue leaves the next call returning 1.
                    if (audioIdCount == int.MinValue)
                        audioIdCount = 1;
                }
                return id;
            }
        }

        public virtual TALDEMEXSessionListener SessionListener
        {
            set
            {			
				// A listener already in the list is not added twice, so it gets each broadcast
				// only once.
				if (!sessionListeners.Contains(value))
                {
                    sessionListeners.Add(value);
                }
            }
        }

        public virtual void removeListener(TALDEMEXSessionListener sessionListener)
        {
            // Only takes the listener off the broadcast list; any requestIds entries that point to
            // it stay until their final replies arrive.
            sessionListeners.Remove(sessionListener);            
 		} // removeListener()

		public virtual long DefaultReqId
        {
            set
            {
                // Read only by parseXModeMsgBcpData when it chooses the listener for BCP_DATA.
                defaultReqId = value;
            }
        } // defaultReqId()

        public virtual byte[] SessionId
        {
            get
            {
                // Null before CONNECTED and after socketClosed.
                return sessionId;
            }
        }

        public virtual TALDEMEXDefines.Codec Codec
        {
            get
            {
                return codec;
            }
        }

        public virtual MessageSystem MsgSystem
        {
            get
            {
                return messageSystem;
            }
        }

        public virtual Queue<MessageData> MsgQueue
        {
            get
            {
                // Returns the live queue, not a copy, so entries added through it follow the same
                // drain and clear rules as internal ones.
                return messageQueue;
            }
        }

        public virtual bool NetworkHealthy
        {
            get
            {
                // Reported by XMode directly; this class keeps no health state of its own.
                return xmode.NetworkHealthy;
            }
        }

        // -- Method

        public virtual void connect(TALDEMEXDefines.Codec codec)
        {
            // Stored here and read later by handleConnect, when the MessageSystem delivers
            // CONNECT.
            this.codec = codec;
            // Connect is posted at once and never queued, because the queue is only drained after
            // the connection exists.
            sendCmdMessage(CMD.CONNECT, null);
        }

        private void handleConnect()
        {
            // The codec's enum value is passed to XMode cast to a short.
            xmode.connect((short)codec);
        }

        public virtual void disconnect()
        {
            // Like connect, disconnect skips messageQueue, so it can run ahead of commands still
            // waiting for a session.
            sendCmdMessage(CMD.DISCONNECT, null);
        }

        private void handleDisconnect()
        {
            xmode.disconnect();
        }

        public virtual void socketClosed(XMode.XMODE_SOCKET_CLOSED reason)
        {
            // Only a protocol error stops the MessageSystem; other close reasons leave it running.
            if (reason == XMode.XMODE_SOCKET_CLOSED.XMODE_SOCKET_CLOSED_PROTOCOL_ERROR)
            {
                messageSystem.stop();
            }            

            // Every listener hears the reason and the list is then emptied, so listeners must be
            // added again through SessionListener to hear from a later session.
            for (int i = 0; i < sessionListeners.Count; i++) 
            {
                TALDEMEXSessionListener sessionListener = sessionListeners[i];
                sessionListener.onSessionDisconnected(reason);
            }
            sessionListeners.RemoveRange(0, sessionListeners.Count);
            // Commands queued while waiting for a connection are dropped, not carried over to a
            // later session.
            messageQueue.Clear();

            // A known session id means CONNECTED had arrived, so the manager is told disconnected;
            // without one, the attempt never connected and is reported as connectionFailed.
            if (sessionId != null)
            {
                managerListener.disconnected();
            }
            else
            {
                managerListener.connectionFailed();
            }
            // Cleared last so the check above still sees the old value.
            sessionId = null;
        } // socketClosed()

        public virtual void freeResource(byte tranId, int disconnectTimeout, TALDEMEXSessionListener sessionListener)
        {
            // The listener is removed from the broadcast list before the command goes out, so it
            // gets no further connect, disconnect or event callbacks from this session.
            sessionListeners.Remove(sessionListener);
            // Boxed as byte and int; handleMessage unboxes with exactly these types, so they must
            // not change.
            var array = new object[2];
            array[0] = tranId;
            array[1] = disconnectTimeout;
            // Sending directly only when the queue is empty keeps this command behind any already
            // waiting; every queued public method uses the same test.
            if (sessionId != null && messageQueue.Count == 0)
            {
                sendCmdMessage(CMD.BCP_FREE_RESOURCE, array);
            }
            else
            {
                messageQueue.Enqueue(new MessageData((byte)CMD.BCP_FREE_RESOURCE, array));
            }
        } // freeResource()

		private void handleFreeResource(byte tranId, int disconnectTimeout)
        {			
            int idx = 0;
            // The payload is the transaction id followed by the disconnect timeout, and the
            // session UUID is appended after both.
            byte[] msgBuf = new byte[ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE
						+ ProtocolDefines.XMODE_SERVER_BCP_FREE_RESOURCE_TIMEOUT_LENGTH ];

            msgBuf[idx] = tranId;
            idx += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;			

			ByteConversion.intToBytes(disconnectTimeout, msgBuf , idx);
            idx += ProtocolDefines.XMODE_SERVER_BCP_FREE_RESOURCE_TIMEOUT_LENGTH;			

			// The result of appendBCPSessionUUID replaces msgBuf, so the framed buffer built below
			// includes the UUID.
			msgBuf = ProtocolBuilder.appendBCPSessionUUID(msgBuf, sessionId);

			byte[] buf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_BCP, ProtocolDefines.XMODE_VERSION_BCP, ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE, msgBuf);
			// The net context is passed as a byte tag next to the framed message.
			xmode.sendXModeMsg(buf, (byte)XMode.NET_CONTEXT.SEND_BCP_FREE_RESOURCE);
        } // handleFreeResource()

        public virtual void vapRecordBegin(int audioId)
        {
            if (sessionId != null && messageQueue.Count == 0)
            {				
				// The audio id is boxed as an int, which handleMessage unboxes as int.
				sendCmdMessage(CMD.VAP_RECORD_BEGIN, audioId);
            }
            else
            {				
				messageQueue.Enqueue(new MessageData((byte)CMD.VAP_RECORD_BEGIN, audioId));
            }
        } // vapRecordBegin()

		private void handleVapRecordBegin(int audioId)
        {
			// Opens the stream for this audio id in XMode; the VAP_RECORD and VAP_RECORD_END
			// handlers below send on the same id.
			xmode.startStreaming(audioId);
        } // handleVapRecordBegin()

        public virtual void vapRecord(byte[] audio, int audioId)
        {
			// The audio and its id travel as one object array, which handleMessage unboxes as
			// byte[] and int.
			object[] array = new object[]{audio, audioId};
            if (sessionId != null && messageQueue.Count == 0)
            {
                sendCmdMessage(CMD.VAP_RECORD, array);
            } else {
				messageQueue.Enqueue(new MessageData((byte)CMD.VAP_RECORD, array));
            }
        }

        private void handleVapRecord(byte[] buffer, int audioId)
        {    	
			xmode.sendVapRecordMsg(buffer, audioId);
        } // handleVapRecord()

        public virtual void vapRecordEnd(int audioId)
        {
            if (sessionId != null && messageQueue.Count == 0)
            {
                sendCmdMessage(CMD.VAP_RECORD_END, audioId);
            }
            else
            {
                messageQueue.Enqueue(new MessageData((byte)CMD.VAP_RECORD_END, audioId));
            }
        } // vapRecordEnd()

		private void handleVapRecordEnd(int audioId)
        {
			xmode.sendVapRecordEnd(audioId);
        } // handleVapRecordEnd()

		public virtual void postBcpMessage(short bcpCommand, XMode.NET_CONTEXT netContext, byte[] primaryPayload, 
			byte[] binaryPayload, byte tranId, long requestId, TALDEMEXSessionListener sessionListener, bool ackImmediately)
        {
            // The eight arguments travel as one object array. handleMessage unboxes them by index
            // as short, NET_CONTEXT, byte[], byte[], byte, long, listener and bool, so order and
            // types here must match it.
            object[] array = new object[8];
            array[0] = bcpCommand;
            array[1] = netContext;
            array[2] = primaryPayload;
            array[3] = binaryPayload;
            array[4] = tranId;
            array[5] = requestId;
            array[6] = sessionListener;
            array[7] = ackImmediately;

            if (sessionId != null && messageQueue.Count == 0)
            {
                sendCmdMessage(CMD.BCP_SEND_MSG, array);
            }
            else
            {
                messageQueue.Enqueue(new MessageData((byte)CMD.BCP_SEND_MSG, array));
            }
        } // postBcpMessage()

		private void sendBcpMessage(short bcpCommand, XMode.NET_CONTEXT netContext, byte[] primaryPayload, 
			byte[] binaryPayload, byte tranId, long requestId, TALDEMEXSessionListener sessionListener, bool ackImmediately)
        {
            // Dictionary.Add throws on a duplicate key, so an earlier registration under the same
            // request id is removed first and the newer listener replaces it.
            if (requestIds.ContainsKey(requestId))
            {
                requestIds.Remove(requestId);
            }
            requestIds.Add(requestId, sessionListener);

            int idx = 0;
            // The size is transaction id, the length field and the primary payload. A 10-byte
            // primary payload needs TRANSACTION_ID_SIZE + XML_PAYLOAD_SIZE + 10 bytes, plus
            // REQUEST_ID_SIZE for a BCP_DATA command.
            int totalPayloadSize = ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE + ProtocolDefines.XMODE_XML_PAYLOAD_SIZE + primaryPayload.Length;
            if (bcpCommand == ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA)
            {
                totalPayloadSize += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;
            }
            byte[] allPayload = new byte[totalPayloadSize];
            allPayload[idx] = tranId;

            idx += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;
            // Only BCP_DATA carries the request id in the body, right after the transaction id.
            if (bcpCommand == ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA)
            {
                // The id is written as an int, and the reply parsers also read it back as an int,
                // so a registration only matches replies when its id fits in an int.
                ByteConversion.intToBytes((int)requestId, allPayload, idx);
                idx += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;
            }

            // A length field comes before the primary payload bytes.
            ByteConversion.intToBytes(primaryPayload.Length, allPayload, idx);
            idx += ProtocolDefines.XMODE_XML_PAYLOAD_SIZE;
            System.Array.Copy(primaryPayload, 0, allPayload, idx, primaryPayload.Length);

            // The session UUID follows the primary payload. Without a session id, emptySessionId
            // of the same size is used, so the layout does not change.
            allPayload = ProtocolBuilder.appendBCPSessionUUID(allPayload, sessionId != null ? sessionId : emptySessionId);

            var ms = new MemoryStream();
            ms.Write(allPayload, 0, allPayload.Length);
            // The binary payload, when given, follows the UUID without a length field of its own.
            if (binaryPayload != null)
            {                
                ms.Write(binaryPayload, 0, binaryPayload.Length);
            }
            byte[] buf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_BCP, ProtocolDefines.XMODE_VERSION_BCP, bcpCommand, ms.ToArray());
            
            xmode.sendXModeMsg(buf, (byte)netContext);
            // With ackImmediately the listener is answered right after sending, without waiting
            // for a server reply; the requestIds entry added above stays in place.
            if (ackImmediately)
            {
                if (bcpCommand == ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS)
                {
                    if (sessionListener != null)
                        sessionListener.onBcpSetParamsComplete(tranId, requestId, ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK, null);
                }
                else if (bcpCommand == ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE_ID)
                {
                    if (sessionListener != null) 
                    {
                        // A FREE_RESOURCE_ID acknowledgement also removes the listener from
                        // broadcasts before notifying it.
                        sessionListeners.Remove(sessionListener);
                        sessionListener.onBcpFreeResourceId();
                    }
                }
            }
        } // sendBcpMessage()

		/// <summary>
		/// Reads the session UUID, transaction id, request id, completion cause and result length,
		/// then the result bytes; each field width comes from ProtocolDefines.
		/// </summary>
		private void parseXModeMsgBcpRecognitionComplete(byte[] payload)
        {
			byte tranId;
			long requestId;
			short completionCause;
			int resultSize;
            byte[] result = null;

            int pos = 0;
            // skip protocol header
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

            // read transaction ID (1 byte)
            tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read request ID
            requestId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

			// read completion cause code (2 bytes)
            completionCause = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_COMPLETION_CAUSE_SIZE;

            // read recognition result length
            resultSize = ByteConversion.bytesToInt(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RECOGNITION_RESULT_LENGTH;

            // If the length is larger than the bytes left, the whole message is dropped and the
            // listener is never called for it.
            if (resultSize > payload.Length - pos)
            {
                return;
            }

            // A zero or negative length leaves result null, so listeners see null rather than an
            // empty array.
            if (resultSize > 0)
            {
                result = new byte[resultSize];
                System.Array.Copy(payload, pos, result, 0, resultSize);
            }            

			TALDEMEXSessionListener sessionListener;
			requestIds.TryGetValue(requestId, out sessionListener);
            // Completion is final: the registration is removed, and the listener is called only if
            // the id was registered with a non-null listener.
            if(requestIds.Remove(requestId) && sessionListener != null)
            {    	
				sessionListener.onBcpRecognitionComplete(tranId, requestId, completionCause, result); 
            }
        } // parseXModeMsgBcpRecognitionComplete()

		/// <summary>
		/// Uses the same layout as the recognition complete message.
		/// </summary>
		private void parseXModeMsgBcpRecognitionIntermediateResults(byte[] payload)
        {			
			byte tranId;
			long requestId;
			short completionCause;
			int resultSize;
            byte[] result = null;

            int pos = 0;
            // skip protocol header
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

            // read transaction ID (1 byte)
            tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read request ID
            requestId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

			// read completion cause code (2 bytes)
            completionCause = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_COMPLETION_CAUSE_SIZE;

            // read recognition result length
            resultSize = ByteConversion.bytesToInt(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RECOGNITION_RESULT_LENGTH; // position of Recognition results

            if (resultSize > payload.Length - pos)
            {
                return;
            }

            if (resultSize > 0)
            {
                result = new byte[resultSize];
                System.Array.Copy(payload, pos, result, 0, resultSize);
            }

			TALDEMEXSessionListener sessionListener;
			// Keeping the entry lets later intermediate results and the final completion find the
			// same listener.
			requestIds.TryGetValue(requestId, out sessionListener);
            // We don't remove request ids associated with intermediate results
            if (sessionListener != null)
            {
				sessionListener.onBcpRecognitionIntermediateResults(tranId, requestId, completionCause, result);
            }
        } // parseXModeMsgBcpRecognitionIntermediateResults()

		/// <summary>
		/// Reads the session UUID, transaction id, request id, audio id and completion cause; there
		/// is no length field, so nothing is checked against the payload size.
		/// </summary>
		private void parseXModeMsgBcpGenerateAudioComplete(byte[] payload)
        {
			byte tranId;
            long reqId;
            long audioId;
            short completionCause;

            // skip protocol header
            int pos = ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

            // read transaction ID (1 byte)
            tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read request ID
            reqId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

			// read audio ID
			audioId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_GENERATE_AUDIO_AUDIO_ID_SIZE;

			// read completion cause code (2 bytes)
            completionCause = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_COMPLETION_CAUSE_SIZE;

			TALDEMEXSessionListener sessionListener;
			requestIds.TryGetValue(reqId, out sessionListener);
			// This is a final reply, so the registration is removed whether or not a listener is
			// attached.
			if(requestIds.Remove(reqId) && sessionListener != null)
				sessionListener.onBcpGenerateAudioComplete(tranId, reqId, audioId, completionCause);
        } // parseXModeMsgBcpGenerateAudioComplete()

		/// <summary>
		/// Reads the session UUID, transaction id, request id, response status code and result
		/// length, then the result bytes.
		/// </summary>
		private void parseXModeMsgBcpGetParamsComplete(byte[] payload)
        {			
			byte tranId;
			int requestId;
            short responseStatusCode;
            int pos = 0;			
			int getParamResultLength;
			byte[] getParamResult = null;
					
            // skip protocol header
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;
        	
			// read tranId
			tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read requestId
            requestId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

			// read responseStatusCode
            responseStatusCode = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RESPONSE_STATUS_CODE_SIZE;

			// read getParamResult length
			getParamResultLength = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_GETPARAM_LENGTH_SIZE;
							
			// An oversized length drops the message and leaves the registration in place.
			if (getParamResultLength > payload.Length - pos)
			{
				return;
			}

			// read getParamResult
			if (getParamResultLength > 0)
			{
				getParamResult = new byte[getParamResultLength];
				System.Array.Copy(payload, pos, getParamResult, 0, getParamResultLength);
			}

			TALDEMEXSessionListener sessionListener;
			requestIds.TryGetValue(requestId, out sessionListener);
			if(requestIds.Remove(requestId) && sessionListener != null)
				sessionListener.onBcpGetParamsComplete(tranId, requestId 
						, responseStatusCode, getParamResult);
        } // parseXModeMsgBcpGetParamsComplete()

		/// <summary>
		/// Mirrors the get-params parser using the SETPARAM length field; the same listener
		/// callback is also called by sendBcpMessage for an acknowledged SET_PARAMS.
		/// </summary>
		private void parseXModeMsgBcpSetParamsComplete(byte[] payload)
        {			
			byte tranId;
			int requestId;
            short responseStatusCode;
            int pos = 0;			
			int setParamResultLength;
			byte[] setParamResult = null;
					
            // skip protocol header
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;
        	
			// read tranId
			tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read requestId
            requestId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

			// read responseStatusCode
            responseStatusCode = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RESPONSE_STATUS_CODE_SIZE;

			// read setParamResult length
			setParamResultLength = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_SETPARAM_LENGTH_SIZE;
							
			if (setParamResultLength > payload.Length - pos)
			{
				return;
			}

			// read setParamResult
			if (setParamResultLength > 0)
			{
				setParamResult = new byte[setParamResultLength];
				System.Array.Copy(payload, pos, setParamResult, 0, setParamResultLength);
			}

			TALDEMEXSessionListener sessionListener;
			requestIds.TryGetValue(requestId, out sessionListener);
			if(requestIds.Remove(requestId) && sessionListener != null)
				sessionListener.onBcpSetParamsComplete(tranId, requestId 
						, responseStatusCode, setParamResult);
        } // parseXModeMsgBcpSetParamsComplete()

		/// <summary>
		/// Reads the session UUID, transaction id, request id, response code, request state and
		/// completion cause; no variable-length part follows.
		/// </summary>
		private void parseXModeMsgBcpResponse(byte[] payload)
        {
			byte tranId;
			int requestId;
            short responseCode;
			short requestState;
			short completionCause;																				

            int pos = 0;
			// skip protocol header
			pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

            // read transaction ID (1 byte)
            tranId = payload[pos];
			pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

			// read request ID
			requestId = ByteConversion.bytesToInt(payload, pos);
			pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;
			
			// read response code
            responseCode = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RESPONSE_STATUS_CODE_SIZE;
						
			// read request state
			requestState = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_RESPONSE_REQUEST_STATE_SIZE;

            // read completion cause code (2 bytes)
            completionCause = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_COMPLETION_CAUSE_SIZE;						

			TALDEMEXSessionListener sessionListener;
			requestIds.TryGetValue(requestId, out sessionListener);
            if (sessionListener != null)
			{ 
				sessionListener.onBcpResponse(tranId, requestId, responseCode, requestState, completionCause);
				// Every response reaches the listener. An OK code keeps the registration for later
				// replies, while any other code ends the request and removes it.
				if (responseCode != ProtocolDefines.XMODE_BCP_RESPONSE_STATUS_OK)
					requestIds.Remove(requestId);
			}
        } // parseXModeMsgBcpResponse()

		/// <summary>
		/// Reads the session UUID, the transaction id and the event code.
		/// </summary>
		private void parseXModeMsgBcpEvent(byte[] payload)
        {
			byte tranId;
			short eventCode;
							
            // skip protocol header
            int pos = 0;
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

			// read transaction id
			tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // read event code
            eventCode = ByteConversion.bytesToShort(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_EVENT_CODE_SIZE;           

            // Events are not tied to a request: every listener on the broadcast list gets the
            // event and the list is then emptied, so each listener hears at most one event until
            // added again.
            for (int i = 0; i < sessionListeners.Count; i++)
            {
                TALDEMEXSessionListener sessionListener = sessionListeners[i];
                sessionListener.onBcpEvent(tranId, eventCode);
            }
			sessionListeners.RemoveRange(0, sessionListeners.Count);
        } // parseXModeMsgBcpEvent()

		/// <summary>
		/// VAP play messages carry no session UUID: the audio id sits at offset 0, followed by the
		/// audio length and the audio bytes.
		/// </summary>
		private void parseXModeMsgVapPlay(byte[] payload)
        {
			int audioId;
			int audioLen;

            int pos = 0;
            
			// read audio ID
			audioId = ByteConversion.bytesToInt(payload, pos);
            pos += ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE;

            TALDEMEXAudioSink audioSink;
            audioSinks.TryGetValue(audioId, out audioSink);
            // Audio for an id with no registered sink is dropped before its length is read.
            if (audioSink == null)
            {
                return;
            }

            // read audio length
            audioLen = ByteConversion.bytesToInt(payload, pos);
            pos += ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_LEN_SIZE;

            if (Util.isSpeexCodec(codec))
            // If codec is Speex, skip the leading bytes with the high bit set and the byte after them.
            {
                // With bytes 0x81 0x05 ahead of the audio, the loop skips 0x81 and stops at 0x05,
                // and the step after it skips 0x05 too, so pos moves by 2 and audioLen shrinks by
                // 2.
                while (pos < payload.Length && (payload[pos] & 128) > 0)
                {
                    pos++;
                    audioLen--;
                }
                pos++;
                audioLen--;
            }

            // Rejects a negative length, which the Speex skip can produce, a position past the
            // end, or a length longer than what remains.
            if (audioLen < 0 || pos > payload.Length || audioLen > payload.Length - pos)
            {
                return;
            }

            // copy audio buffer
            byte[] audioBuf = new byte[audioLen];
            System.Array.Copy(payload, pos, audioBuf, 0, audioLen);

            // add audio buffer to sink
            try
            {
                // Regular buffers pass false, while parseXModeMsgVapPlayEnd passes a null buffer
                // with true; a TransactionProcessingException from the sink is swallowed, so
                // dispatch carries on.
                audioSink.addAudioBuf(audioBuf, false);
            }
            catch (TransactionProcessingException)
            {
            }
        } // parseXModeMsgVapPlay()

		private void parseXModeMsgVapPlayEnd(byte[] payload)
        {
			int audioId;

			// read audio ID
			audioId = ByteConversion.bytesToInt(payload, 0);

			TALDEMEXAudioSink audioSink;
			// The sink is fetched before removal so it can still be signalled once its entry is
			// gone; later PLAY messages for this id are then dropped.
			audioSinks.TryGetValue(audioId, out audioSink);
			if (!audioSinks.Remove(audioId))
			{
				return;
			}

			try
			{
				// A null buffer with true is the end signal for the sink.
				audioSink.addAudioBuf(null, true);
			}
            catch (TransactionProcessingException)
            {
            }
		} // parseXModeMsgVapPlayEnd()

        /// <summary>
        /// Reads the session UUID and the transaction id, skips the request id, then reads the data
        /// length and the data.
        /// </summary>
        private void parseXModeMsgBcpData(byte[] payload)
        {    		
			byte tranId;
			int dataSize;

            int pos = 0;
            // skip protocol header
            pos += ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;

			// read  tranId
			tranId = payload[pos];
            pos += ProtocolDefines.XMODE_BCP_TRANSACTION_ID_SIZE;

            // skip request ID
            pos += ProtocolDefines.XMODE_BCP_REQUEST_ID_SIZE;

            // read data length
            dataSize = ByteConversion.bytesToInt(payload, pos);
            pos += ProtocolDefines.XMODE_SERVER_BCP_DATA_LENGTH;

            if (dataSize < 0 || dataSize > payload.Length - pos)
            {
                return;
            }

			// read actual data 
			byte[] data = new byte[dataSize];

            System.Array.Copy(payload, pos, data, 0, dataSize);
            // The listener comes from defaultReqId, not from the request id in the message, and
            // its entry is kept for further data.
            if (requestIds.ContainsKey(defaultReqId))
            {
                TALDEMEXSessionListener sessionListener = requestIds[defaultReqId];
                if (sessionListener != null)
                    sessionListener.onBcpData(tranId, defaultReqId, data);
            }
        } // parseXModeMsgBcpData()

        /// <summary>
        /// Dispatches by protocol, then by command. Unlisted commands are ignored, as are the
        /// explicit empty cases: COP DISCONNECT and CONNECT_FAILED, and BCP START_OF_SPEECH,
        /// SET_PARAMS and GET_PARAMS.
        /// </summary>
        public virtual void xmodeMsgCallback(XModeMsgHeader header, byte[] payloadBuf)
        {
			switch (header.protocol)
			{
				case ProtocolDefines.XMODE_PROTOCOL_COP:

					switch (header.cmd)
					{
						case ProtocolDefines.XMODE_COP_COMMAND_DISCONNECT:
						case ProtocolDefines.XMODE_COP_COMMAND_CONNECT_FAILED:
							break;
						case ProtocolDefines.XMODE_COP_COMMAND_CONNECTED:
							// sessionId is set before the queue is drained so that handleMessage's
							// null check lets the queued commands through. Commands posted by
							// listeners during onSessionConnected, while earlier ones still wait,
							// line up behind them.
							sessionId = xmode.sessionId;
							// The manager is told first, with the id formatted as a lowercase hex
							// UUID string.
							managerListener.connected(FormatUuid(sessionId));                           
                        
                            for (int i = 0; i < sessionListeners.Count; i++)
                            {
                                TALDEMEXSessionListener sessionListener = sessionListeners[i];
                                sessionListener.onSessionConnected(sessionId);
                            }

                            emptyMessageQueue();
							break;
					} break;

				case ProtocolDefines.XMODE_PROTOCOL_BCP:

					switch (header.cmd)
					{
						case ProtocolDefines.XMODE_BCP_COMMAND_START_OF_SPEECH:
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_RECOGNITION_COMPLETE:
							parseXModeMsgBcpRecognitionComplete(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_RECOGNITION_INTERMRESULTS:
							parseXModeMsgBcpRecognitionIntermediateResults(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS:
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS_COMPLETE:
							parseXModeMsgBcpSetParamsComplete(payloadBuf);							
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_GET_PARAMS:
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_GET_PARAMS_COMPLETE:
							parseXModeMsgBcpGetParamsComplete(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA:
							parseXModeMsgBcpData(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_GENERATE_AUDIO_COMPLETE:
							parseXModeMsgBcpGenerateAudioComplete(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_EVENT:
							parseXModeMsgBcpEvent(payloadBuf);
							break;
						case ProtocolDefines.XMODE_BCP_COMMAND_RESPONSE:
							parseXModeMsgBcpResponse(payloadBuf);
							break;
					} break;

				case ProtocolDefines.XMODE_PROTOCOL_VAP:

					switch (header.cmd)
					{
						case ProtocolDefines.XMODE_VAP_COMMAND_PLAY:
							parseXModeMsgVapPlay(payloadBuf);
							break;
						case ProtocolDefines.XMODE_VAP_COMMAND_PLAY_END:
							parseXModeMsgVapPlayEnd(payloadBuf);
							break;
					} break;
			} // switch
        } // xmodeMsgCallback()

        /// <summary>
        /// Runs when the MessageSystem delivers a command posted by sendCmdMessage. CONNECT and
        /// DISCONNECT always run, but every other command is dropped when no session id is known,
        /// such as one posted before socketClosed and delivered after it.
        /// </summary>
        public virtual void handleMessage(MessageData sessionMsgData, object msgSender)
        {
            object[] array;

            switch ((CMD)sessionMsgData.command)
            {
                default:
                    return;
                case CMD.CONNECT:
                    handleConnect();
                    return;
                case CMD.DISCONNECT:
                    handleDisconnect();
                    return;
                case CMD.BCP_FREE_RESOURCE:
                    if (sessionId == null)
                    {
                        return;
                    }
                    array = (object[])sessionMsgData.data;
                    handleFreeResource((byte)array[0], (int)array[1]);
                    return;
                case CMD.VAP_RECORD_BEGIN:
                    if (sessionId == null)
                    {
                        return;
                    }
                    handleVapRecordBegin((int)sessionMsgData.data);
					return;
                case CMD.VAP_RECORD:
                    if (sessionId == null)
                    {
                        return;
                    }
                    array = (object[])sessionMsgData.data;
                    handleVapRecord((byte[])array[0], (int)array[1]);
                    return;
                case CMD.VAP_RECORD_END:
                    if (sessionId == null)
                    {
                        return;
                    }
					handleVapRecordEnd((int)sessionMsgData.data);
					return;
                case CMD.BCP_SEND_MSG:
                    if (sessionId == null)
                    {
                        return;
                    }
                    array = (object[])sessionMsgData.data;
                    // The casts must match the boxed types stored by postBcpMessage; an int stored
                    // where a short is expected would throw InvalidCastException on unboxing.
                    sendBcpMessage((short)array[0], (XMode.NET_CONTEXT)array[1], (byte[])array[2], (byte[])array[3], (byte)array[4], (long)array[5], (TALDEMEXSessionListener)array[6], (bool)array[7]);
                    return;
            }
        } // handleMessage()

		private void sendCmdMessage(CMD cmd, object data)
        {
			// Each command is posted with this object as handler and the current thread as sender,
			// addressed to the first element of messageSystem.VRAddr, which must be an object
			// array.
			messageSystem.send(new MessageData((byte)cmd, data), this, Thread.CurrentThread, ((object[])messageSystem.VRAddr)[0]);
        } // sendCmdMessage()

        private void emptyMessageQueue()
        {            
            // Commands are re-posted in FIFO order through sendCmdMessage rather than run inline,
            // so they pass through handleMessage just like direct sends.
            while(messageQueue.Count != 0)
            {
                MessageData msgData = messageQueue.Dequeue();
                switch ((CMD)msgData.command)
                {
                    // connect and disconnect above never queue, but queued CONNECT and DISCONNECT
                    // entries are still passed on.
                    case CMD.CONNECT:
                        sendCmdMessage(CMD.CONNECT, msgData.data);
                        break;
                    case CMD.DISCONNECT:
                        sendCmdMessage(CMD.DISCONNECT, msgData.data);                        
                        break;
					case CMD.BCP_FREE_RESOURCE:
                        sendCmdMessage(CMD.BCP_FREE_RESOURCE, msgData.data);                        
                        break;
					case CMD.VAP_RECORD_BEGIN:
						sendCmdMessage(CMD.VAP_RECORD_BEGIN, msgData.data);
						break;
                    case CMD.VAP_RECORD:
                        sendCmdMessage(CMD.VAP_RECORD, msgData.data);
                        break;
                    case CMD.VAP_RECORD_END:
                        sendCmdMessage(CMD.VAP_RECORD_END, msgData.data);                        
                        break;                    
                    case CMD.BCP_SEND_MSG:
                        sendCmdMessage(CMD.BCP_SEND_MSG, msgData.data);
                        break;                    
                }
            }
        } // emptyMessageQueue()

        /// <summary>
        /// Nothing happens on open; session state is only set when the CONNECTED message arrives.
        /// </summary>
        public virtual void socketOpened()
        {
        }

        public virtual void addAudioSink(int audioId, TALDEMEXAudioSink audioSink)
        {
			// Dictionary.Add throws for an audio id that already has a sink, so an id can only be
			// reused after its PLAY_END has removed it.
			audioSinks.Add(audioId, audioSink);
        } // addAudioSink()

        /// <summary>
        /// Null gives an empty string. Otherwise each byte becomes two hex digits, with hyphens
        /// after bytes 3, 5, 7 and 9, which for a 16-byte id gives the 8-4-4-4-12 grouping.
        /// </summary>
        private static string FormatUuid(byte[] uuid)
        {
            if (uuid == null)
            {
                return "";
            }
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE; i++)
            {
                stringBuilder.Append(getHex(uuid[i]));
                switch (i)
                {
					case 3:	case 5: case 7:	case 9:
						stringBuilder.Append("-");
						break;
                }
            }
            // hexDigits holds uppercase letters, so the result is lowercased at the end.
            return stringBuilder.ToString().ToLower();
        } // FormatUuid()

        /// <summary>
        /// Splits the byte into two nibbles: 0xAB gives high 0xA0 &gt;&gt; 4 = 10 and low 11, which
        /// returns "AB".
        /// </summary>
        private static string getHex(byte b)
        {
            var highNibble = (byte)(b & 240);
            highNibble = (byte)(highNibble >= 0 ? highNibble >> 4 : (highNibble >> 4) + 268435456);
            // Masking with 15 keeps the index inside hexDigits.
            highNibble &= 15;
            var lowNibble = (byte) (b & 15);
            return hexDigits[highNibble] + hexDigits[lowNibble];
        }
    } // TALDEMEXSession
} // namespace
