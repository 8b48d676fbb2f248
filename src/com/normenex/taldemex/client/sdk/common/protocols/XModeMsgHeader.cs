/*
 * Defines the 8-byte header that ProtocolBuilder puts before each packet payload, together with
 * the protocol constants used around it. The header holds a protocol byte, a version byte, a short
 * command code and an int payload length. Bytes writes these into a fresh array, and the byte[]
 * constructor reads them back at the same offsets through ByteConversion. The two stay a matched
 * pair only while both keep those offsets. ProtocolDefines groups protocol ids, their version
 * bytes, command codes per protocol, field sizes, status and cause codes, and parameter names.
 */
using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.protocols
{
	using ByteConversion = com.normenex.taldemex.client.sdk.common.util.ByteConversion;
	
	
	/// <summary>
	/// The fields are public and mutable. Bytes builds a new array on each read, so changing a
	/// field afterwards does not alter an array already taken.
	/// </summary>
	public class XModeMsgHeader
	{
		virtual public byte[] Bytes
		{
			get
			{
				// Layout: offset 0 holds the protocol, offset 1 the version, the command is
				// written from offset 2 and the length from offset 4. The byte order is whatever
				// ByteConversion uses.
				byte[] msg = new byte[ProtocolDefines.XMODE_PACKET_HEADER_SIZE];
				
				msg[0] = protocol;
				msg[1] = version;
				ByteConversion.shortToBytes(cmd, msg, 2);
				// len counts the payload only, not these header bytes; buildXModeBuf passes
				// payload.Length.
				ByteConversion.intToBytes(len, msg, 4);
				
				return msg;
			}
			
		}
		
		/// <param name="buffer">ECMAP packet where the header is located.
		/// </param>
		
		public XModeMsgHeader(byte[] buffer)
		{
			
			// These reads use the offsets Bytes writes, so the buffer must begin with the header
			// itself, not with a session id or any other prefix.
			protocol = buffer[0];
			version = buffer[1];
			cmd = ByteConversion.bytesToShort(buffer, 2);
			len = ByteConversion.bytesToInt(buffer, 4);
		}
		
		public XModeMsgHeader(byte protocol, byte version, short cmd, int len)
		{
			this.protocol = protocol;
			this.version = version;
			this.cmd = cmd;
			this.len = len;
		}
		
		public byte protocol;
		public byte version;
		public short cmd;
		public int len;
	}
	
	/// <summary>
	/// Constants declared const can serve as switch case labels. Those declared static readonly
	/// cannot, though both read the same anywhere else.
	/// </summary>
	public class ProtocolDefines
	{
		/// <summary>
		/// Each protocol id has a version byte below: VAP 0x12, BCP 0x22, COP 0x17. BB_HANDSHAKE
		/// has no version here.
		/// </summary>
		public const byte XMODE_PROTOCOL_VAP = 1;
		public const byte XMODE_PROTOCOL_BCP = 2;
		public const byte XMODE_PROTOCOL_COP = 3;
		public const byte XMODE_PROTOCOL_BB_HANDSHAKE = 0x0F;
		
		public const byte XMODE_VERSION_VAP = 0x12;
		public const byte XMODE_VERSION_BCP = 0x22;
		public const byte XMODE_VERSION_COP = 0x17;
		// Control Protocol Commands
		public const short XMODE_COP_COMMAND_CONNECT = 0x0100;
		public const short XMODE_COP_COMMAND_CONNECTED = 0x0101;
		public const short XMODE_COP_COMMAND_PING_REQUEST = 0x0102;
		public const short XMODE_COP_COMMAND_PING_RESPONSE = 0x0103;
		public const short XMODE_COP_COMMAND_CONFIRM = 0x0106;
		public const short XMODE_COP_COMMAND_DISCONNECT = 0x0200;
		public const short XMODE_COP_COMMAND_CONNECT_FAILED = 0x0300;
		
		// Data Protocol Commands
		public const short XMODE_BCP_COMMAND_GENERATE_AUDIO = 0x0A00;
		public const short XMODE_BCP_COMMAND_LOAD_GRAMMAR = 0x0A01;
		public const short XMODE_BCP_COMMAND_RECOGNIZE = 0x0A02;
		public const short XMODE_BCP_COMMAND_CANCEL = 0x0A03;
		public const short XMODE_BCP_COMMAND_RESPONSE = 0x0A10;
		public const short XMODE_BCP_COMMAND_GENERATE_AUDIO_COMPLETE = 0x0A11;
		public const short XMODE_BCP_COMMAND_START_OF_SPEECH = 0x0A12;
		public const short XMODE_BCP_COMMAND_RECOGNITION_COMPLETE = 0x0A13;
		public const short XMODE_BCP_COMMAND_RECOGNITION_INTERMRESULTS = 0x0A14;
		public const short XMODE_BCP_COMMAND_SET_PARAMS = 0x0A15;
		public const short XMODE_BCP_COMMAND_SET_PARAMS_COMPLETE = 0x0A16;
		public const short XMODE_BCP_COMMAND_GET_PARAMS = 0x0A17;
		public const short XMODE_BCP_COMMAND_GET_PARAMS_COMPLETE = 0x0A18;
		public const short XMODE_BCP_COMMAND_BCP_DATA = 0x0A19;
		public const short XMODE_BCP_COMMAND_CANCEL_RESPONSE = 0x0A20;
		public const short XMODE_BCP_COMMAND_BCP_BEGIN = 0x0A25;
		public const short XMODE_BCP_COMMAND_BCP_END = 0x0A26;
		public const short XMODE_BCP_COMMAND_LOAD_RESOURCE = 0x0A27;
		public const short XMODE_BCP_COMMAND_EVENT = 0x0A28;
		public const short XMODE_BCP_COMMAND_FREE_RESOURCE = 0x0A29;
		public const short XMODE_BCP_COMMAND_FREE_RESOURCE_ID = 0x0A30;
		
		// Audio Protocol Commands
		public const short XMODE_VAP_COMMAND_RECORD_BEGIN = 0x0101;
		/// <summary>
		/// VAP codes reuse COP values (0x0100 and 0x0101 appear in both), so a command is told
		/// apart only together with the header's protocol byte.
		/// </summary>
		public const short XMODE_VAP_COMMAND_RECORD_END = 0x0100;
		public const short XMODE_VAP_COMMAND_RECORD = 0x0201;
		public const short XMODE_VAP_COMMAND_PLAY_BEGIN = 0x0210;
		public const short XMODE_VAP_COMMAND_PLAY_END = 0x0400;
		public const short XMODE_VAP_COMMAND_PLAY = 0x0200;
		
		/// <summary>
		/// One protocol byte, one version byte, a 2-byte command and a 4-byte length add up to
		/// these 8 bytes, matching the offsets Bytes writes.
		/// </summary>
		public const byte XMODE_PACKET_HEADER_SIZE = 8;
		public static readonly byte XMODE_XML_PAYLOAD_SIZE = 4;
		
		// Fixed payload length sizes
		public const byte BYTE_SIZE = 1;
		public const byte SHORT_SIZE = 2;
		/// <summary>
		/// LONG_SIZE is 4 bytes, the size of a C# int, not of a C# long.
		/// </summary>
		public const byte LONG_SIZE = 4;
		
		// Connect Protocol
		public static readonly byte XMODE_CLIENT_COP_CONNECT_DATA_LEN_SIZE = 4;
		public static readonly byte XMODE_CLIENT_COP_CONNECT_DATA_TYPE_SIZE = 1;
		public static readonly byte XMODE_SERVER_COP_CONNECTED_PAYLOAD_SIZE = 4;
		public static readonly byte XMODE_CLIENT_COP_CONFIRM_DATA_LEN_SIZE = 4;
		public static readonly byte XMODE_SERVER_COP_PING_REQUEST_ID_SIZE = 4;
		public static readonly byte XMODE_CLIENT_COP_PING_RESPONSE_LATENCY_SIZE = 4;
		public static readonly byte XMODE_CLIENT_COP_DISCONNECT_CODE_SIZE = 2;
		
		// Record/play protocol
		public static readonly byte XMODE_CLIENT_VAP_AUDIO_ID_SIZE = 4;
		public static readonly byte XMODE_CLIENT_VAP_AUDIO_LEN_SIZE = 4;
		public static readonly byte XMODE_CLIENT_VAP_AUDIO_CODEC = 2;
		/// <summary>
		/// 16 bytes, the size of a UUID; appendBCPSessionUUID copies exactly this many from the
		/// session id.
		/// </summary>
		public const byte XMODE_SERVER_SESSION_UUID_SIZE = 16;
		
		public static readonly byte XMODE_BCP_REQUEST_ID_SIZE = 4;
		public static readonly byte XMODE_BCP_TRANSACTION_ID_SIZE = 1;
		public static readonly byte XMODE_SERVER_BCP_RESPONSE_STATUS_CODE_SIZE = 2;
		public static readonly byte XMODE_SERVER_BCP_RESPONSE_REQUEST_STATE_SIZE = 2;
		public const short XMODE_BCP_RESPONSE_STATUS_OK = 200;
		public const short XMODE_BCP_RESPONSE_STATUS_METHOD_OPS_FAIL = 407;
		public static readonly byte XMODE_SERVER_BCP_COMPLETION_CAUSE_SIZE = 2;
		public static readonly byte XMODE_SERVER_BCP_RECOGNITION_COMPLETE_RES_LEN = 4;
		public static readonly byte XMODE_SERVER_BCP_RECOGNITION_RESULT_TYPE = 1;
		public static readonly byte XMODE_SERVER_BCP_RECOGNITION_RESULT_LENGTH = 4;
		/// <summary>
		/// A success cause is 0 both for recognition and for cancel completion, while 11 marks a
		/// cancelled recognition.
		/// </summary>
		public const short XMODE_BCP_RECOGNITION_COMPL_CAUSE_SUCCESS = 0;
		public const short XMODE_BCP_RECOGNITION_COMPL_CAUSE_CANCELLED = 11;
		public const short XMODE_BCP_CANCEL_COMPL_CAUSE_SUCCESS = 0;
		public const byte XMODE_BCP_RECOGNITION_RESULT_TYPE_NSS = 0;
		public const byte XMODE_BCP_RECOGNITION_RESULT_TYPE_APPSERVER = 1;
		
		public static readonly byte XMODE_BCP_GENERATE_AUDIO_AUDIO_ID_SIZE = 4;
		public static readonly byte XMODE_BCP_SETPARAM_LENGTH_SIZE = 4;
		public static readonly byte XMODE_BCP_GETPARAM_LENGTH_SIZE = 4;
		public const string XMODE_TALDEMEX_PARAM_PING_INTERVAL_SECS = "Ping_IntervalSecs";
		public const string XMODE_TALDEMEX_PARAM_PING_MIS_RESP_B4_DISCONNECT = "Ping_MissedResponsesBeforeDisconnect";
		public const string XMODE_TALDEMEX_PARAM_DSR_CODEC = "warp-factor";
		public static readonly byte XMODE_SERVER_BCP_DATA_LENGTH = 4;
		public static readonly byte XMODE_SERVER_BCP_EVENT_CODE_SIZE = 2;
		public static readonly byte XMODE_SERVER_BCP_EVENT_PAYLOAD_LENGTH = 4;
		public static readonly byte XMODE_SERVER_BCP_FREE_RESOURCE_TIMEOUT_LENGTH = 4;
		/// <summary>
		/// The disconnect codes run without gaps from 0 to 5, with UNKNOWN last.
		/// </summary>
		public const short XMODE_DISCONNECT_CODE_NORMAL = 0;
		public const short XMODE_DISCONNECT_CODE_TIMEOUT = 1;
		public const short XMODE_DISCONNECT_CODE_SERVER_SHUTDOWN = 2;
		public const short XMODE_DISCONNECT_CODE_CRITICAL_ERROR = 3;
		public const short XMODE_DISCONNECT_CODE_PING_TIME_OUT = 4;
		public const short XMODE_DISCONNECT_CODE_UNKNOWN = 5;
		
		public const byte XMODE_PING_RESPONSE_ZERO_LATENCY = 0;
		
		public const int XMODE_BUILD_DATE = 20100312;
		public const byte XMODE_COP_CONNECT_DATA_TYPE_GATEWAY = 0;
		public const short DEVICE_ID = 3;
	}
}
