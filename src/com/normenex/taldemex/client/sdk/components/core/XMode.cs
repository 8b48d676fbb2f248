/*
 * XMode runs one client session with a server over a socket that a NetworkSystem provides. Public
 * calls such as connect and disconnect mostly change state and post a CMD message to this object
 * through msgSys, and handleMessage carries out that step on a later dispatch. The network
 * callbacks then post the next step. A connect runs CONNECT, OPEN_SOCKET, openSocketCallback,
 * COP_CONNECT and the write callback, then a loop that reads a header and then a payload, passing
 * each message to parseXModeMsg and the listener. The fields state, socketClosedReason, socket,
 * netSys, sessionId, header and the three timer tasks are shared by all of these steps, and
 * closeSocketCallback resets them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.oem;

namespace com.normenex.taldemex.client.sdk.components.core
{
	/// <summary>
	/// The Class XMode.
	/// </summary>
	public class XMode : MessageHandler, OpenSocketCallback, CloseSocketCallback, ReadSocketCallback, WriteSocketCallback
	{
		/// <summary>
		/// The listener interface for receiving xmode events.
		/// </summary>
		public interface XModeListener
		{
			/// <summary>
			/// Xmode msg.
			/// </summary>
			/// <param name="header">the header</param>
			/// <param name="payloadBuf">the payload buf</param>
			void xmodeMsgCallback(XModeMsgHeader header, byte[] payloadBuf);
			/// <summary>
			/// Socket closed.
			/// </summary>
			/// <param name="reason">the reason</param>
			void socketClosed(XMODE_SOCKET_CLOSED reason);
			/// <summary>
			/// Socket opened.
			/// </summary>
			void socketOpened();
		};
		/// <summary>
		/// Internal timer task class.
		/// </summary>
        private class IdleSessionTimerSystemTask : ITimerSystemTask
		{
			/// <summary>
			/// The session this idle timer acts on; Run writes that session's fields directly.
			/// </summary>
			private XMode xmode;
			/// <summary>
			/// Instantiates a new idle session timer system task.
			/// </summary>
			/// <param name="xmode">the xmode</param>
			public IdleSessionTimerSystemTask(XMode xmode)
			{
				this.xmode = xmode;
			}
			/// <summary>
			/// runs the task.
			/// </summary>
			public void Run()
			{
				// The reason and the CLOSING state are set before CLOSE_SOCKET is posted, so
				// closeSocketCallback later reports SESSION_IDLE_FOR_TOO_LONG to the listener. Any
				// exception is caught and ignored, so the timer's Run returns normally.
				try
				{
					xmode.socketClosedReason = XMode.XMODE_SOCKET_CLOSED.SESSION_IDLE_FOR_TOO_LONG;
					xmode.state = (XMode.STATE.CLOSING);
					xmode.sendCmdMsg(XMode.CMD.CLOSE_SOCKET, null);
				}
				catch (Exception)
				{
				}
			}
		};
        /// <summary>
        /// Scheduled after a read returns zero bytes. It posts READ_SOCKET_MSG_HEADER, which
        /// restarts the read loop at a header read.
        /// </summary>
        private class ReadSocketTimerSystemTask : ITimerSystemTask
		{
			private XMode xmode;
			public ReadSocketTimerSystemTask(XMode xmode)
			{
				this.xmode = xmode;
			}
			public void Run()
			{
				try
				{
					xmode.sendCmdMsg(XMode.CMD.READ_SOCKET_MSG_HEADER, null);
				}
				catch (Exception)
				{
				}
			}
		};
		/// <summary>
		/// Delay passed straight to scheduleTask before a zero-byte read is tried again. The
		/// seconds-based timeouts below are multiplied by 1000 for the same call.
		/// </summary>
		private const int READ_SOCKET_INTERVAL = 20;
		/// <summary>
		/// Default time to wait for the server's COP CONNECTED reply; the default of 30 is
		/// scheduled as 30 * 1000 = 30000.
		/// </summary>
		private const short XMODE_TALDEMEX_CONNECTION_TIMEOUT_SECS = 30;
		/// <summary>
		/// Default idle time before the session is closed; the default of 50 is scheduled as 50000.
		/// </summary>
		private const short XMODE_TALDEMEX_IDLE_SESSION_TIMEOUT_SECS = 50;
        /// <summary>
        /// Scheduled by handleSendCopConnect and cancelled by parseXModeMsgCopConnected. If it
        /// fires first, it posts COP_CONNECT_TIMED_OUT.
        /// </summary>
        private class CopConnectTimerSystemTask : ITimerSystemTask
		{
			private XMode xmode;
			public CopConnectTimerSystemTask(XMode xmode)
			{
				this.xmode = xmode;
			}
			public void Run()
			{
				try
				{
					xmode.sendCmdMsg(XMode.CMD.COP_CONNECT_TIMED_OUT, null);
				}
				catch (Exception)
				{
				}
			}
		}
		/// <summary>
		/// Replaced by the ConnectionTimeout SDK parameter when one is given; unlike the idle
		/// timeout, this value gets no check that it is above zero.
		/// </summary>
		private int connectionTimeout = XMODE_TALDEMEX_CONNECTION_TIMEOUT_SECS;
		/// <summary>
		/// Passed to openSocket; filled from the ProductID SDK parameter.
		/// </summary>
		private string productID = "";
		private int idleSessionTimeout = XMODE_TALDEMEX_IDLE_SESSION_TIMEOUT_SECS;
		private XModeListener xmodeListener;

		/// <summary>
		/// These three fields are replaced with new task objects each time a timer is rescheduled,
		/// so the fields hold the most recent instance.
		/// </summary>
		private ReadSocketTimerSystemTask readSocketTask;
		private CopConnectTimerSystemTask copConnectTask;
		private IdleSessionTimerSystemTask idleSessionTask;
		
		protected internal string server;
		protected internal short port;
		/// <summary>
		/// Never null after the constructor, so the foreach loops over it need no null check.
		/// </summary>
		private List<Parameter> parameters;
		internal MessageSystem msgSys;

		/// <summary>
		/// Opaque handle given by openSocketCallback; cleared on close and on a failed open.
		/// </summary>
		private Object socket;
		/// <summary>
		/// The last header read from the socket; the payload read sizes its buffer from header.len.
		/// </summary>
		private XModeMsgHeader header;
		/// <summary>
		/// Key for the HMAC over sessionId in the COP confirm message.
		/// </summary>
		private byte[] applicationKey;
		private NetworkSystem netSys;

		protected internal STATE state;

		/// <summary>
		/// Copied from the COP CONNECTED payload and set to null whenever the session closes or
		/// restarts.
		/// </summary>
		public byte[] sessionId;
		
		/// <summary>
		/// Set when a ping request is parsed and read by handleSendCopPingResponse on the next
		/// dispatch.
		/// </summary>
		protected internal int pingRequestId;
		public virtual bool NetworkHealthy
		{
			get
			{
				// netSys is copied into a local first, so a null written to the field between the
				// check and the call cannot cause a NullReferenceException here.
				NetworkSystem tmpNetSys = netSys;
				if (tmpNetSys == null)
				{
					return false;
				}
				else
				{
					return tmpNetSys.NetworkHealthy;
				}
			}
		}
		/// <summary>
		/// Set by connect; it is sent in the VAP record-begin payload and as both codec values in
		/// the COP connect XML.
		/// </summary>
		protected internal short outputCodec;

		//enum of states of XMode.
		public enum STATE : int
		{
			CONNECTING,
			CONNECTED,
			CLOSING,
			CLOSED
		}

		//enum of possible reasons of XMode socket closing.
		public enum XMODE_SOCKET_CLOSED : int
		{
			REMOTE_DISCONNECT,
			DISCONNECT,
			SESSION_IDLE_FOR_TOO_LONG,
			OPEN_SOCKET_FAILED,
			COP_CONNECT_TIMEOUT,
			COP_DISCONNECT,
			COP_CONNECT_FAILED,
			NETWORK_ERROR,
			XMODE_SOCKET_CLOSED_INVALIDSTATE,
			XMODE_SOCKET_CLOSED_PROTOCOL_ERROR
		}
		/// <summary>
		/// The DISCONNECT value marks a close the caller asked for; the error paths of the read and
		/// write callbacks leave it in place instead of changing it to NETWORK_ERROR.
		/// </summary>
		private XMODE_SOCKET_CLOSED socketClosedReason = XMODE_SOCKET_CLOSED.SESSION_IDLE_FOR_TOO_LONG;

		//enum of XMode write or read network callback context type.
		public enum NET_CONTEXT : byte
		{
			/// <summary>
			/// These values are cast to byte and passed as the context object of socket reads and
			/// writes, and the callbacks compare that byte. By declaration order, READ_XMODE_HEADER
			/// is 4 and READ_XMODE_PAYLOAD is 5.
			/// </summary>
			SEND_COP_CONNECT,
			SEND_COP_CONFIRM,
			SEND_COP_DISCONNECT,
			SEND_COP_PING_RESPONSE,
			READ_XMODE_HEADER,
			READ_XMODE_PAYLOAD,
			SEND_VAP_RECORD_BEGIN,
			SEND_VAP_RECORD,
			SEND_VAP_RECORD_END,
			SEND_BCP_RECOGNIZE,
			SEND_BCP_LOAD_RESOURCE,
			SEND_BCP_FREE_RESOURCE,
			SEND_BCP_FREE_RESOURCE_ID,
			SEND_BCP_CANCEL,
			SEND_BCP_SET_PARAMS,
			SEND_BCP_GET_PARAMS,
			SEND_BCP_BEGIN,
			SEND_BCP_DATA,
			SEND_BCP_LOAD_GRAMMAR,
			SEND_BCP_GENERATE_AUDIO
		}

		//enum of XMode commands.
		private enum CMD : byte
		{
			/// <summary>
			/// Commands that this object posts to itself through sendCmdMsg and runs in
			/// handleMessage.
			/// </summary>
			CONNECT, DISCONNECT, OPEN_SOCKET, CLOSE_SOCKET, READ_SOCKET_MSG_HEADER, READ_SOCKET_MSG_PAYLOAD, COP_CONNECT, COP_PING_RESPONSE, COP_CONNECT_TIMED_OUT, COP_CONFIRM
		}

		private string appId = "Not specified";
	
		/// <summary>
		/// Only parameters of type SDK are read here. Their values are UTF-8 text, and Int32.Parse
		/// throws on text that is not a number, which makes the constructor throw.
		/// </summary>
		public XMode(string server, short port, string appId, byte[] applicationKey, XModeListener listener, List<Parameter> parameters, MessageSystem msgSys)
		{
			this.server = server;
			this.port = port;
			this.appId = appId;
			this.applicationKey = applicationKey;
			xmodeListener = listener;
			if (parameters != null)
			{
				this.parameters = parameters;
			}
			else
			{
				this.parameters = new List<Parameter>();
			}
			this.msgSys = msgSys;
			int val;
			foreach (Parameter param in this.parameters)
			{
				if (param.Type != Parameter.TYPE.SDK)
				{
					continue;
				}
				// A value that is not above zero keeps the default. For example "120" gives 120,
				// which is scheduled as 120000.
				if (param.Name.Equals(TALDEMEXDefines.IdleSessionTimeout))
				{
					val = Int32.Parse(new string(System.Text.Encoding.UTF8.GetChars(param.Value)));
					if (val > 0)
					{
						idleSessionTimeout = val;
					}
				}
				if (param.Name.Equals(TALDEMEXDefines.ConnectionTimeout))
				{
					connectionTimeout = Int32.Parse(new string(System.Text.Encoding.UTF8.GetChars(param.Value)));
				}
				if (param.Name.Equals(TALDEMEXDefines.ProductID))
				{
					productID = new string(System.Text.Encoding.UTF8.GetChars(param.Value));
				}
			}
			// A new session starts CLOSED, so the first connect goes down the CLOSED branch.
			state = STATE.CLOSED;
		}
		
		/// <summary>
		/// connect does nothing while CONNECTED or CONNECTING. From CLOSING or CLOSED it stores the
		/// codec, moves to CONNECTING and posts CONNECT.
		/// </summary>
		public virtual void connect(short outputCodec)
		{
			if (state == STATE.CONNECTED)
			{ //already connected.
				return;
			}
			if (state == STATE.CONNECTING)
			{ //in middle of connecting.
				return;
			}
			if (state == STATE.CLOSING)
			{ //need to re-connect.
				// From CLOSING, the pending timers are cancelled and the socket, netSys and
				// sessionId are dropped without waiting for closeSocketCallback. Because socket is
				// then null, that callback will not notify the listener for the old socket.
				if (readSocketTask != null)
				{
					msgSys.cancelTask(readSocketTask);
				}
				if (idleSessionTask != null)
				{
					msgSys.cancelTask(idleSessionTask);
				}
				socket = null;
				netSys = null;
				sessionId = null;
				this.outputCodec = outputCodec;
				state = STATE.CONNECTING;
				sendCmdMsg(CMD.CONNECT, null);
				return;
			}
			if (state == STATE.CLOSED)
			{
				this.outputCodec = outputCodec;
				state = STATE.CONNECTING;
				sendCmdMsg(CMD.CONNECT, null);
			}
		}
		
		/// <summary>
		/// The action depends on state. CLOSED tells the listener at once, CLOSING does nothing,
		/// CONNECTING cancels the connect and CONNECTED sends a COP disconnect.
		/// </summary>
		public virtual void disconnect()
		{
			if (state == STATE.CLOSED)
			{ //already disconnected.
				socketClosedReason = XMODE_SOCKET_CLOSED.DISCONNECT;
				// The listener is called synchronously inside disconnect in this case, not from a
				// later dispatch.
				xmodeListener.socketClosed(socketClosedReason);
				return;
			}
			if (state == STATE.CLOSING)
			{ //in the middle of disconnecting.
				return;
			}
			// If the socket is not open yet, the CLOSING state makes the OPEN_SOCKET handler
			// report the close, or makes openSocketCallback close the new socket.
			if (state == STATE.CONNECTING)
			{ //need to cancel connecting.
				socketClosedReason = XMODE_SOCKET_CLOSED.DISCONNECT;
				state = STATE.CLOSING;
				if (socket != null)
				{
					netSys.closeSocket(socket);
				}
				return;
			}
			if (state == STATE.CONNECTED)
			{
				socketClosedReason = XMODE_SOCKET_CLOSED.DISCONNECT;
				// The COP disconnect is written first; writeSocketCallback closes the socket once
				// that write completes.
				sendCmdMsg(CMD.DISCONNECT, null);
			}
		}
		
		public virtual void startStreaming(int audioId)
		{
			// Calls made while not CONNECTED are ignored; nothing is queued for later.
			if (state != STATE.CONNECTED)
			{ //not connected.
				return;
			}
			sendVapRecordBegin(audioId);
		}
		
		public virtual void sendVapRecordMsg(byte[] audioBuf, int audioId)
		{
			if (state != STATE.CONNECTED)
			{ //not connected.
				return;
			}
			// The payload is the audio id, then the audio length, then the audio bytes. Its length
			// is ID_SIZE + LEN_SIZE + audioLen, so with sizes of 4 and 4, 320 bytes of audio give
			// a 328-byte payload.
			int audioLen = audioBuf.Length;
			int payloadLen = ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE + ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_LEN_SIZE + audioLen;
			var payloadBuf = new byte[payloadLen];
			int offset = 0;
			ByteConversion.intToBytes(audioId, payloadBuf, offset);
			offset += ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE;
			ByteConversion.intToBytes(audioLen, payloadBuf, offset);
			offset += ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_LEN_SIZE;
			Array.Copy(audioBuf, 0, payloadBuf, offset, audioLen);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_VAP, ProtocolDefines.XMODE_VERSION_VAP, ProtocolDefines.XMODE_VAP_COMMAND_RECORD, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_VAP_RECORD);
		}
		
		public virtual void sendVapRecordEnd(int audioId)
		{
			if (state != STATE.CONNECTED)
			{ //not connected.
				return;
			}
			// The payload holds only the audio id.
			var payloadBuf = new byte[ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE];
			ByteConversion.intToBytes(audioId, payloadBuf, 0);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_VAP, ProtocolDefines.XMODE_VERSION_VAP, ProtocolDefines.XMODE_VAP_COMMAND_RECORD_END, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_VAP_RECORD_END);
		}

		/// <summary>
		/// Sends xmode msg.
		/// </summary>
		/// <param name="buffer">the buffer</param>
		/// <param name="context">the context</param>
		public virtual void sendXModeMsg(byte[] buffer, Object context)
		{
			// The idle timer is restarted only when cancelTask reports that it cancelled the
			// pending task. When there is no task yet, before COP CONNECTED, or when cancelTask
			// returns false, no new timer is scheduled.
			if (idleSessionTask != null && msgSys.cancelTask(idleSessionTask))
			{
				idleSessionTask = new IdleSessionTimerSystemTask(this);
				msgSys.scheduleTask(idleSessionTask, idleSessionTimeout * 1000);
			}
			// With no open socket the buffer is not written, and no write callback follows.
			if (netSys != null && socket != null)
			{
				netSys.socketWrite(socket, buffer, 0, buffer.Length, this, context);
			}
		}

		/// <summary>
		/// Sends vap record begin.
		/// </summary>
		/// <param name="audioId">the audio id</param>
		private void sendVapRecordBegin(int audioId)
		{
			// The payload is the audio id followed by outputCodec written as a short; the
			// XMODE_CLIENT_VAP_AUDIO_CODEC constant is used as the codec field's byte size.
			var payloadBuf = new byte[ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE + ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_CODEC];
			ByteConversion.intToBytes(audioId, payloadBuf, 0);
			ByteConversion.shortToBytes(outputCodec, payloadBuf, ProtocolDefines.XMODE_CLIENT_VAP_AUDIO_ID_SIZE);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_VAP, ProtocolDefines.XMODE_VERSION_VAP, ProtocolDefines.XMODE_VAP_COMMAND_RECORD_BEGIN, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_VAP_RECORD_BEGIN);
		}

		#region CallbackFuncs
		/// <summary>
		/// see comment in the interface class.
		/// </summary>
		/// <param name="status">the status</param>
		/// <param name="socket">the socket</param>
		/// <param name="context">the context</param>
		public virtual void openSocketCallback(NetworkStatus status, Object socket, Object context)
		{
			// On success in CONNECTING the COP handshake starts. In any other state a disconnect
			// came during the open, so the new socket is closed at once.
			if (status == NetworkStatus.NETWORK_OK)
			{
				this.socket = socket;
				if (state == STATE.CONNECTING)
				{
					sendCmdMsg(CMD.COP_CONNECT, null);
				}
				else
				{
					state = STATE.CLOSING;
					netSys.closeSocket(this.socket);
				}
				return;
			}
			// A failed open reports OPEN_SOCKET_FAILED here and clears the fields itself, without
			// going through closeSocketCallback.
			if (status == NetworkStatus.NETWORK_ERROR)
			{
				state = STATE.CLOSED;
				socketClosedReason = XMODE_SOCKET_CLOSED.OPEN_SOCKET_FAILED;
				xmodeListener.socketClosed(socketClosedReason);
				this.socket = null;
				netSys = null;
				sessionId = null;
				return;
			}
			if (status == NetworkStatus.CANCELED)
			{
				// A CANCELED open only records the reason; state and fields are left unchanged.
				socketClosedReason = XMODE_SOCKET_CLOSED.OPEN_SOCKET_FAILED;
			}
		}
		/// <summary>
		/// see comment in the interface class.
		/// </summary>
		/// <param name="status">the status</param>
		/// <param name="socket">the socket</param>
		/// <param name="buffer">the buffer</param>
		/// <param name="offset">the offset</param>
		/// <param name="bufferLen">the buffer len</param>
		/// <param name="bytesRead">the bytes read</param>
		/// <param name="context">the context</param>
		public virtual void readSocketCallback(NetworkStatus status, Object socket, byte[] buffer, int offset, int bufferLen, int bytesRead, Object context)
		{
			if (status == NetworkStatus.NETWORK_OK)
			{
				// The context is the NET_CONTEXT byte that the read handler passed in, unboxed
				// here.
				byte contextByte = (byte)context;
				if (contextByte == ((byte) NET_CONTEXT.READ_XMODE_HEADER))
				{ //when context is 4.
					// A zero-byte read schedules another try after READ_SOCKET_INTERVAL instead of
					// reading again at once.
					if (bytesRead == 0)
					{
						readSocketTask = new ReadSocketTimerSystemTask(this);
						msgSys.scheduleTask(readSocketTask, READ_SOCKET_INTERVAL);
						return;
					}
					if (bytesRead == bufferLen)
					{
						header = new XModeMsgHeader(buffer);
						// A message with no payload is parsed with a null payload, and the next
						// header read is posted at once.
						if (header.len == 0)
						{
							parseXModeMsg(header, null);
							sendCmdMsg(CMD.READ_SOCKET_MSG_HEADER, null);
							return;
						}
						sendCmdMsg(CMD.READ_SOCKET_MSG_PAYLOAD, null);
						return;
					}
				}
				else if (contextByte == ((byte) NET_CONTEXT.READ_XMODE_PAYLOAD))
				{ // when context is 5.
					if (bytesRead == 0)
					{
						readSocketTask = new ReadSocketTimerSystemTask(this);
						msgSys.scheduleTask(readSocketTask, READ_SOCKET_INTERVAL);
						return;
					}
					// The full payload has arrived, so it is parsed with the header saved from the
					// previous read, and the next header read starts.
					if (bytesRead == bufferLen)
					{
						parseXModeMsg(header, buffer);
						sendCmdMsg(CMD.READ_SOCKET_MSG_HEADER, null);
						return;
					}
				}
			}
			else if (status == NetworkStatus.NETWORK_ERROR)
			{
				// After a disconnect the caller asked for, errors keep the DISCONNECT reason and
				// nothing more is done here. Otherwise the close is reported as NETWORK_ERROR.
				if (socketClosedReason != XMODE_SOCKET_CLOSED.DISCONNECT)
				{
					socketClosedReason = XMODE_SOCKET_CLOSED.NETWORK_ERROR;
					state = STATE.CLOSING;
					netSys.closeSocket(socket);
					return;
				}
			}
			else if (status == NetworkStatus.CANCELED && socketClosedReason != XMODE_SOCKET_CLOSED.DISCONNECT)
			{
				socketClosedReason = XMODE_SOCKET_CLOSED.NETWORK_ERROR;
				state = STATE.CLOSING;
				netSys.closeSocket(socket);
			}
		}
		/// <summary>
		/// see comment in the interface class.
		/// </summary>
		/// <param name="status">the status</param>
		/// <param name="socket">the socket</param>
		/// <param name="buffer">the buffer</param>
		/// <param name="offset">the offset</param>
		/// <param name="bufferLen">the buffer len</param>
		/// <param name="bytesWritten">the bytes written</param>
		/// <param name="context">the context</param>
		public virtual void writeSocketCallback(NetworkStatus status, Object socket, byte[] buffer, int offset, int bufferLen, int bytesWritten, Object context)
		{
			// Only a complete write moves the flow forward: a COP connect starts the read loop and
			// a COP disconnect closes the socket. Other contexts need no follow-up.
			if (status == NetworkStatus.NETWORK_OK && bufferLen == bytesWritten)
			{
				byte contextByte = (byte)context;
				if (contextByte == ((byte) NET_CONTEXT.SEND_COP_CONNECT))
				{
					sendCmdMsg(CMD.READ_SOCKET_MSG_HEADER, null);
					return;
				}
				if (contextByte == ((byte) NET_CONTEXT.SEND_COP_DISCONNECT))
				{
					state = STATE.CLOSING;
					netSys.closeSocket(socket);
					return;
				}
			}
			else if (status == NetworkStatus.NETWORK_ERROR)
			{
				if (socketClosedReason != XMODE_SOCKET_CLOSED.DISCONNECT)
				{
					socketClosedReason = XMODE_SOCKET_CLOSED.NETWORK_ERROR;
					state = STATE.CLOSING;
					// netSys is checked here because a failed open or a restart from CLOSING may
					// already have set it to null.
					if (netSys != null)
					{
						netSys.closeSocket(socket);
					}
				}
			}
			else if (status == NetworkStatus.CANCELED)
			{
				if (socketClosedReason != XMODE_SOCKET_CLOSED.DISCONNECT)
				{
					socketClosedReason = XMODE_SOCKET_CLOSED.NETWORK_ERROR;
					state = STATE.CLOSING;
					netSys.closeSocket(socket);
				}
			}
		}
		/// <summary>
		/// see comment in the interface class.
		/// </summary>
		/// <param name="status">the status</param>
		/// <param name="socket">the socket</param>
		/// <param name="context">the context</param>
		public virtual void closeSocketCallback(NetworkStatus status, Object socket, Object context)
		{
			// This is the final cleanup for every close. It sets state to CLOSED, cancels all
			// three timers and clears the session fields.
			state = STATE.CLOSED;
			if (readSocketTask != null)
			{
				msgSys.cancelTask(readSocketTask);
				readSocketTask = null;
			}
			if (idleSessionTask != null)
			{
				msgSys.cancelTask(idleSessionTask);
				idleSessionTask = null;
			}
			if (copConnectTask != null)
			{
				msgSys.cancelTask(copConnectTask);
				copConnectTask = null;
			}
			// The listener is called only while this.socket is still set. Paths that cleared it
			// earlier, such as a failed open or a restart from CLOSING, are not reported a second
			// time here.
			if (this.socket != null)
			{
				xmodeListener.socketClosed(socketClosedReason);
			}
			this.socket = null;
			netSys = null;
			sessionId = null;
		}
		#endregion CallbackFuncs

		#region HandleCmdMsgFuncs
		/// <summary>
		/// Handle connect.
		/// </summary>
		private void handleConnect()
		{
			// If disconnect ran between connect and this dispatch, state is CLOSING and the
			// listener gets the stored reason instead of a socket being opened.
			if (state == STATE.CONNECTING)
			{
				socketClosedReason = XMODE_SOCKET_CLOSED.SESSION_IDLE_FOR_TOO_LONG; //a new session: no disconnect asked for yet.
				sendCmdMsg(CMD.OPEN_SOCKET, null);
				return;
			}
			//state is CLOSING.
			xmodeListener.socketClosed(socketClosedReason);
		}
		/// <summary>
		/// Handle open socket.
		/// </summary>
		private void handleOpenSocket()
		{
            // Each connection gets a new wrapper. openSocket reports back through
            // openSocketCallback, and this object also serves as the close callback.
            netSys = new NetworkComWrapperOEM(msgSys);
			netSys.openSocket(server, port, this, this, productID);
		}
		/// <summary>
		/// Handle send cop connect.
		/// </summary>
		private void handleSendCopConnect()
		{
			// The XML holds the device id, build date, codec and appId, then one entry for each
			// TALDEMEX and APP parameter. Parameter values go through Util.escapeXML, and
			// parameter names are inserted as they are.
			bool pingExists = false;
			var xCopPHeader = "<?xml version=\"1.0\"?><cc><s></s><t>" + ProtocolDefines.DEVICE_ID + "</t><b>" + ProtocolDefines.XMODE_BUILD_DATE + "</b><tsc>"+outputCodec+"</tsc><fsc>"+outputCodec+"</fsc><nmaid>" + appId + "</nmaid>";
			foreach (Parameter param in parameters)
			{
				if (param.Type == Parameter.TYPE.TALDEMEX)
				{
					var val = new string(System.Text.Encoding.UTF8.GetChars(param.Value));
					var entry = "<taldemex p=\"" + param.Name + "\" v=\"" + Util.escapeXML(val) + "\"/>";
					xCopPHeader += entry;
					if (param.Name.Equals(ProtocolDefines.XMODE_TALDEMEX_PARAM_PING_INTERVAL_SECS))
					{
						pingExists = true;
					}
				}
				if (param.Type == Parameter.TYPE.APP)
				{
					var val = new string(System.Text.Encoding.UTF8.GetChars(param.Value));
					var entry = "<app p=\"" + param.Name + "\" v=\"" + Util.escapeXML(val) + "\"/>";
					xCopPHeader += entry;
				}
			}
			// If no TALDEMEX parameter named the ping interval, an entry with value 0 is added.
			if (!pingExists)
			{
				xCopPHeader += "<taldemex p=\"Ping_IntervalSecs\" v=\"0\"/>";
			}
			xCopPHeader += "</cc>";
			var xCopPHeaderBuf = System.Text.Encoding.UTF8.GetBytes(xCopPHeader);
			int xCopPHeaderLen = xCopPHeaderBuf.Length;
			// The payload is a length int, a type byte and then the XML bytes. With an XML of 200
			// bytes, a type size T and a length size L, payloadLen is T + 200 + L, and the written
			// length is T + 200.
			int xCOPDataLen = xCopPHeaderLen + ProtocolDefines.XMODE_CLIENT_COP_CONNECT_DATA_LEN_SIZE;
			int payloadLen = ProtocolDefines.XMODE_CLIENT_COP_CONNECT_DATA_TYPE_SIZE + xCOPDataLen;
			var payloadBuf = new byte[payloadLen];
			int offset = 0;
			ByteConversion.intToBytes((payloadLen - ProtocolDefines.XMODE_CLIENT_COP_CONNECT_DATA_LEN_SIZE), payloadBuf, offset);
			offset += ProtocolDefines.XMODE_CLIENT_COP_CONNECT_DATA_LEN_SIZE;
			payloadBuf[offset] = ProtocolDefines.XMODE_COP_CONNECT_DATA_TYPE_GATEWAY;
			offset += ProtocolDefines.XMODE_CLIENT_COP_CONNECT_DATA_TYPE_SIZE;
			Array.Copy(xCopPHeaderBuf, 0, payloadBuf, offset, xCopPHeaderLen);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_COP, ProtocolDefines.XMODE_VERSION_COP, ProtocolDefines.XMODE_COP_COMMAND_CONNECT, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_COP_CONNECT);
			// The timeout starts after the send is issued; the COP CONNECTED reply cancels it in
			// parseXModeMsgCopConnected.
			copConnectTask = new CopConnectTimerSystemTask(this);
			msgSys.scheduleTask(copConnectTask, 1000 * connectionTimeout); //connection timeout.
		}
		/// <summary>
		/// Handle send cop confirm.
		/// </summary>
		private void handleSendCopConfirm()
		{
			// Needs sessionId from COP CONNECTED, so it runs only after parseXModeMsgCopConnected
			// posts COP_CONFIRM. The payload is the digest length followed by the digest.
			var sessionConf = MiscSystem.HMAC_SHA1(applicationKey, sessionId);
			int payloadLen = ProtocolDefines.XMODE_CLIENT_COP_CONFIRM_DATA_LEN_SIZE + sessionConf.Length;
			var payloadBuf = new byte[payloadLen];
			ByteConversion.intToBytes(sessionConf.Length, payloadBuf, 0);
			Array.Copy(sessionConf, 0, payloadBuf, ProtocolDefines.XMODE_CLIENT_COP_CONFIRM_DATA_LEN_SIZE, sessionConf.Length);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_COP, ProtocolDefines.XMODE_VERSION_COP, ProtocolDefines.XMODE_COP_COMMAND_CONFIRM, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_COP_CONFIRM);
		}
		/// <summary>
		/// Handle send cop disconnect.
		/// </summary>
		private void handleSendCopDisconnect()
		{
			var payloadBuf = new byte[ProtocolDefines.XMODE_CLIENT_COP_DISCONNECT_CODE_SIZE];
			// The payload is the single disconnect-code short; writeSocketCallback closes the
			// socket after it is sent.
			ByteConversion.shortToBytes(ProtocolDefines.XMODE_DISCONNECT_CODE_NORMAL, payloadBuf, 0); //normal disconnect.
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_COP, ProtocolDefines.XMODE_VERSION_COP, ProtocolDefines.XMODE_COP_COMMAND_DISCONNECT, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_COP_DISCONNECT);
		}
		/// <summary>
		/// Handle read socket xmode msg header.
		/// </summary>
		private void handleReadSocketXModeMsgHeader()
		{
			if (netSys != null && socket != null)
			{
				var readSocketBuf = new byte[ProtocolDefines.XMODE_PACKET_HEADER_SIZE];
				// NETWORK_READ_FULL is requested for exactly the header size, and
				// readSocketCallback checks bytesRead against that size.
				netSys.socketRead(socket, NetworkReadMode.NETWORK_READ_FULL, readSocketBuf,0, ProtocolDefines.XMODE_PACKET_HEADER_SIZE, this, (byte) NET_CONTEXT.READ_XMODE_HEADER);
			}
		}
		/// <summary>
		/// Handle read socket xmode msg payload.
		/// </summary>
		private void handleReadSocketXModeMsgPayload()
		{
			// The buffer is sized from the header read just before, so this must follow a header
			// read that had a nonzero len.
			var readSocketBuf = new byte[header.len];
			if (netSys != null && socket != null)
			{
				netSys.socketRead(socket, NetworkReadMode.NETWORK_READ_FULL, readSocketBuf, 0, readSocketBuf.Length, this, (byte) NET_CONTEXT.READ_XMODE_PAYLOAD);
			}
		}
		/// <summary>
		/// Handle close socket.
		/// </summary>
		private void handleCloseSocket()
		{
			// Any close goes through closeSocketCallback, which finishes the state change and
			// notifies the listener.
			if (netSys != null && socket != null)
			{
				netSys.closeSocket(socket);
			}
		}
		/// <summary>
		/// Handle send cop ping response.
		/// </summary>
        private void handleSendCopPingResponse()
		{
			// The reply carries the id from the latest ping request and the zero-latency constant.
			var payloadBuf = new byte[ProtocolDefines.XMODE_SERVER_COP_PING_REQUEST_ID_SIZE + ProtocolDefines.XMODE_CLIENT_COP_PING_RESPONSE_LATENCY_SIZE];
			ByteConversion.intToBytes(pingRequestId, payloadBuf, 0);
			ByteConversion.intToBytes(ProtocolDefines.XMODE_PING_RESPONSE_ZERO_LATENCY, payloadBuf, ProtocolDefines.XMODE_SERVER_COP_PING_REQUEST_ID_SIZE);
			var dataBuf = ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_COP, ProtocolDefines.XMODE_VERSION_COP, ProtocolDefines.XMODE_COP_COMMAND_PING_RESPONSE, payloadBuf);
			sendXModeMsg(dataBuf, (byte) NET_CONTEXT.SEND_COP_PING_RESPONSE);
		}
		/// <summary>
		/// Handle cop connect timeout.
		/// </summary>
		private void handleCopConnectTimeout()
		{
			// COP_CONNECT sets CONNECTED right after sending, so a server that has not replied is
			// found in this state. In CLOSING or CLOSED the timeout is ignored.
			if (state == STATE.CONNECTED)
			{
				state = STATE.CLOSING;
				socketClosedReason = XMODE_SOCKET_CLOSED.COP_CONNECT_TIMEOUT;
				sendCmdMsg(CMD.CLOSE_SOCKET, null);
			}
		}
		#endregion HandleCmdMsgFuncs
		
		/// <summary>
		/// Parses the x mode msg.
		/// </summary>
		/// <param name="header">the header</param>
		/// <param name="payloadBuf">the payload</param>
		private void parseXModeMsg(XModeMsgHeader header, byte[] payloadBuf)
		{
			// COP messages get internal handling and are then also passed to the listener. VAP and
			// BCP messages restart the idle timer and are passed on. Other protocols are dropped.
			switch (header.protocol)
			{
				case ProtocolDefines.XMODE_PROTOCOL_COP:
					switch (header.cmd)
					{
						case ProtocolDefines.XMODE_COP_COMMAND_CONNECTED:
							parseXModeMsgCopConnected(payloadBuf);
							// The idle timer first starts here; before this, the reset in
							// sendXModeMsg has no task to restart.
							idleSessionTask = new IdleSessionTimerSystemTask(this);
							msgSys.scheduleTask(idleSessionTask, idleSessionTimeout * 1000);
							break;
                        case ProtocolDefines.XMODE_COP_COMMAND_PING_REQUEST:
                            parseXModeMsgCopPingRequest(payloadBuf);
                            break;
						case ProtocolDefines.XMODE_COP_COMMAND_DISCONNECT:
							// The idle timer is cancelled so it cannot fire during the close the
							// server asked for.
							if (idleSessionTask != null)
							{
								msgSys.cancelTask(idleSessionTask);
							}
							parseXModeMsgCopDisconnect(payloadBuf);
							break;
						case ProtocolDefines.XMODE_COP_COMMAND_CONNECT_FAILED:
							parseXModeMsgCopConnectFailed(payloadBuf);
							break;
					}
					xmodeListener.xmodeMsgCallback(header, payloadBuf);
					break;
				case ProtocolDefines.XMODE_PROTOCOL_VAP:
					if (idleSessionTask != null && msgSys.cancelTask(idleSessionTask))
					{
						idleSessionTask = new IdleSessionTimerSystemTask(this);
						msgSys.scheduleTask(idleSessionTask, idleSessionTimeout * 1000);
					}
					xmodeListener.xmodeMsgCallback(header, payloadBuf);
					break;
				case ProtocolDefines.XMODE_PROTOCOL_BCP:
					if (idleSessionTask != null && msgSys.cancelTask(idleSessionTask))
					{
						idleSessionTask = new IdleSessionTimerSystemTask(this);
						msgSys.scheduleTask(idleSessionTask, idleSessionTimeout * 1000);
					}
					xmodeListener.xmodeMsgCallback(header, payloadBuf);
					break;
			}
		}
		/// <summary>
		/// Parses the xmode msg cop connected.
		/// </summary>
		/// <param name="payloadBuf">the payload buf</param>
		private void parseXModeMsgCopConnected(byte[] payloadBuf)
		{
			// The payload's first XMODE_SERVER_SESSION_UUID_SIZE bytes are the session id; a
			// shorter payload makes Array.Copy throw. The id is given to msgSys and netSys before
			// the confirm is posted.
			msgSys.cancelTask(copConnectTask);	// Cancel the connection timeout task.
			sessionId = new byte[ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE];
			Array.Copy(payloadBuf, 0, sessionId, 0, ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE);
			msgSys.SessionId = sessionId;
			netSys.setSessionId(socket, sessionId);
			sendCmdMsg(CMD.COP_CONFIRM, null);
		}
		/// <summary>
		/// Parses the xmode msg cop ping request.
		/// </summary>
		/// <param name="payload">the payload</param>
		private void parseXModeMsgCopPingRequest(byte[] payload)
		{
			// The request id is the int at the start of the payload; the response goes out on the
			// next dispatch.
			pingRequestId = ByteConversion.bytesToInt(payload, 0);
			sendCmdMsg(CMD.COP_PING_RESPONSE, null);
		}
		/// <summary>
		/// Parses the xmode msg cop disconnect.
		/// </summary>
		/// <param name="payload">the payload</param>
		private void parseXModeMsgCopDisconnect(byte[] payload)
		{
			// CLOSING and COP_DISCONNECT are set first, so closeSocketCallback reports this
			// reason.
			state = STATE.CLOSING;
			socketClosedReason = XMODE_SOCKET_CLOSED.COP_DISCONNECT;
			sendCmdMsg(CMD.CLOSE_SOCKET, null);
		}
		/// <summary>
		/// Parses the xmode msg cop connect failed.
		/// </summary>
		/// <param name="payload">the payload</param>
		private void parseXModeMsgCopConnectFailed(byte[] payload)
		{
			// The reason is recorded before the close, so the listener receives
			// COP_CONNECT_FAILED.
			socketClosedReason = XMODE_SOCKET_CLOSED.COP_CONNECT_FAILED;
			state = STATE.CLOSING;
			sendCmdMsg(CMD.CLOSE_SOCKET, null);
		}
		
		//This function sends a command message asyncronously.
		/// <summary>
		/// Sends the cmd msg.
		/// </summary>
		/// <param name="cmd">the cmd</param>
		/// <param name="data">the data</param>
		private void sendCmdMsg(CMD cmd, Object data)
		{
			try
			{
				// The command runs later in handleMessage, so state set before this call is
				// visible when it runs. The target is the first element of msgSys.VRAddr, cast to
				// object[]. Any exception is ignored, so a failed post drops the command.
				msgSys.send(new MessageData((byte)cmd, data), this, Thread.CurrentThread, ((object[])msgSys.VRAddr)[0]);
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Handle message.
		/// </summary>
		/// <param name="xmodeMsgData">the xmode msg data</param>
		/// <param name="msgSender">the msg sender</param>
		public virtual void handleMessage(MessageData xmodeMsgData, Object msgSender)
		{
			// Commands run in the order msgSys delivers them; the state checks below cover
			// disconnects that arrive between a post and its dispatch.
			switch ((CMD)xmodeMsgData.command)
			{
				case CMD.CONNECT:
					handleConnect();
					break;
				case CMD.OPEN_SOCKET:
					if (state == STATE.CONNECTING)
					{
						handleOpenSocket();
					}
					else
					{
						xmodeListener.socketClosed(socketClosedReason);
					}
					break;
				case CMD.COP_CONNECT:
					if (state == STATE.CONNECTING)
					{
						handleSendCopConnect();
						// CONNECTED and socketOpened come right after the COP connect is sent,
						// before the server's reply, so sessionId is still null in this window.
						state = STATE.CONNECTED;
						xmodeListener.socketOpened();
					}
					break;
				case CMD.READ_SOCKET_MSG_HEADER:
					handleReadSocketXModeMsgHeader();
					break;
				case CMD.READ_SOCKET_MSG_PAYLOAD:
					handleReadSocketXModeMsgPayload();
					break;
				case CMD.DISCONNECT:
					handleSendCopDisconnect();
					break;
				case CMD.CLOSE_SOCKET:
					handleCloseSocket();
					break;
                case CMD.COP_PING_RESPONSE:
                    handleSendCopPingResponse();
                    break;
                case CMD.COP_CONNECT_TIMED_OUT:
					handleCopConnectTimeout();
					break;
				case CMD.COP_CONFIRM:
					handleSendCopConfirm();
					break;
			}
		}

		public virtual void clearPendingNetworkOps()
		{
			// netSys is used without a null check, so this must only be called while a session
			// holds netSys.
			netSys.clearPendingOps(socket);
		}

	};
}
