using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.util
{
	
	
	public class ByteConversion
	{
		public static void  shortToBytes(short s, byte[] to, int pos)
		{
			byte a = (byte) ((s & 0x000000FF));
			byte b = (byte) ((s >> 8 & 0x000000FF) );
			to[pos] = a;
			to[pos + 1] = b;
		}
		public static short bytesToShort(byte[] from, int pos)
		{
			int a = from[pos] & 0x000000FF;
			int b = from[pos + 1] & 0x000000FF;
			
			short val = (short) (b << 8 | a);
			return val;
		}
		public static void  intToBytes(int i, byte[] to, int pos)
		{
			short a = (short) (i & 0x0000FFFF);
			short b = (short) (i >> 16 & 0x0000FFFF);
			ByteConversion.shortToBytes(a, to, pos);
			ByteConversion.shortToBytes(b, to, pos + 2);
		}
		
		public static int bytesToInt(byte[] from, int pos)
		{
			int a = ByteConversion.bytesToShort(from, pos) & 0x0000FFFF;
			int b = ByteConversion.bytesToShort(from, pos + 2) & 0x0000FFFF;
			
			int val = b << 16 | a;
			return val;
		}
	}
}
namespace com.normenex.taldemex.client.sdk.common.protocols
{
	using ByteConversion = com.normenex.taldemex.client.sdk.common.util.ByteConversion;
	
	
	public class XModeMsgHeader
	{
		virtual public byte[] Bytes
		{
			get
			{
				byte[] msg = new byte[ProtocolDefines.XMODE_PACKET_HEADER_SIZE];
				
				msg[0] = protocol;
				msg[1] = version;
				ByteConversion.shortToBytes(cmd, msg, 2);
				ByteConversion.intToBytes(len, msg, 4);
				
				return msg;
			}
			
		}
		
		/// <param name="buffer">ECMAP packet where the header is located.
		/// </param>
		
		public XModeMsgHeader(byte[] buffer)
		{
			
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
	
	public class ProtocolDefines
	{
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
		public const short XMODE_VAP_COMMAND_RECORD_END = 0x0100;
		public const short XMODE_VAP_COMMAND_RECORD = 0x0201;
		public const short XMODE_VAP_COMMAND_PLAY_BEGIN = 0x0210;
		public const short XMODE_VAP_COMMAND_PLAY_END = 0x0400;
		public const short XMODE_VAP_COMMAND_PLAY = 0x0200;
		
		public const byte XMODE_PACKET_HEADER_SIZE = 8;
		public static readonly byte XMODE_XML_PAYLOAD_SIZE = 4;
		
		// Fixed payload length sizes
		public const byte BYTE_SIZE = 1;
		public const byte SHORT_SIZE = 2;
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
namespace com.normenex.taldemex.client.sdk.common.protocols
{
	
	
	
	public class ProtocolBuilder
	{
		public static byte[] buildXModeBuf(byte protocol, byte version, short cmd, byte[] payload)
		{
			int payLoadLen = payload.Length;
			
			int bufLen = ProtocolDefines.XMODE_PACKET_HEADER_SIZE + payLoadLen;
			
			byte[] buf = new byte[bufLen];
			int offset = 0;
			
			XModeMsgHeader header = new XModeMsgHeader(protocol, version, cmd, payLoadLen);
			
			System.Array.Copy(header.Bytes, 0, buf, offset, ProtocolDefines.XMODE_PACKET_HEADER_SIZE);
			offset += ProtocolDefines.XMODE_PACKET_HEADER_SIZE;
			
			System.Array.Copy(payload, 0, buf, offset, payLoadLen);
			
			return buf;
		}
		
		public static byte[] appendBCPSessionUUID(byte[] payload, byte[] sessionId)
		{
			byte[] newbuf = new byte[ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE + payload.Length];
			
			System.Array.Copy(sessionId, 0, newbuf, 0, ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE);
			System.Array.Copy(payload, 0, newbuf, ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE, payload.Length);
			
			return newbuf;
		}
	}
}
namespace com.normenex.taldemex.client.sdk.common.util
{
	using Debug = System.Diagnostics.Debug;
	using tts_codec_t = com.normenex.taldemex.client.sdk.common.defines.TALDEMEXDefines.Codec;
	/// <summary>
	/// Util is an helper class that has some static utility methods:
	/// getCodecStr converts the codec to a string, also used on debugPrint messages.
	/// isXXXCodec checks if the codec passed is of the type in question.
	/// escapeXML masks out XML reserved characters.
	/// ShortEnumToString looks up the name of a short enum value.
	/// </summary>
	public class Util
	{
		private const System.String E_ENC_AMR_0 = "E_ENC_AMR_0";
		private const System.String E_ENC_PCM_16_11K = "E_ENC_PCM_16_11K";
		private const System.String E_ENC_PCM_16_8K = "E_ENC_PCM_16_8K";
		///converts a codec to a String
		/// <PARAM name="codec">is the codec to convert from
		/// </PARAM>
		/// <returns> the loggable name of the codec as a String
		/// </returns>
		public static System.String getCodecStr(tts_codec_t codec)
		{
			
			if (codec >= tts_codec_t.AMR0 && codec <= tts_codec_t.AMR7)
			{
				return E_ENC_AMR_0 + (short) (codec - tts_codec_t.AMR0);
			}
			else if (codec == tts_codec_t.PCM16Bit8K)
			{
				return E_ENC_PCM_16_8K;
			}
			else if (codec == tts_codec_t.PCM16Bit11K)
			{
				return E_ENC_PCM_16_11K;
			}
			else
			{
				return "UNKOWN_CODEC";
			}
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isAMRCodec(tts_codec_t codec)
		{
			return codec >= tts_codec_t.AMR0 && codec <= tts_codec_t.AMR7;
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isPCMCodec(tts_codec_t codec)
		{
			return codec == tts_codec_t.PCM16Bit8K || codec == tts_codec_t.PCM16Bit11K || codec == tts_codec_t.PCM16_16K;
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isSpeexCodec(tts_codec_t codec)
		{
			return codec >= tts_codec_t.SPEEX_NB_R0 && codec <= tts_codec_t.SPEEX_WB_R10;
		}
		
		/// <summary> escape XML string(mask out XML reserved char)
		/// 
		/// </summary>
		/// <param name="text">
		/// </param>
		/// <returns> escaped XML string
		/// </returns>
		public static System.String escapeXML(System.String text)
		{
			int i = 0;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder(text);
			while (i < sb.Length)
			{
				char c = sb[i];
				if (c == '&')
				{
					i++;
					sb.Insert(i, "amp;");
					i += 4;
				}
				else if (c == '<')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&lt;");
					i += 4;
				}
				else if (c == '>')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&gt;");
					i += 4;
				}
				else if (c == '"')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&quot;");
					i += 6;
				}
				else if (c == '\'')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&apos;");
					i += 6;
				}
				else
				{
					i++;
				}
			}
			
			System.String s = sb.ToString();
			
			return s;
		}
		
		// 
		// *       * Checks if a short value corresponds to some value defined
		// *       * in the enum defined by enumType
		// *
		// *       * @param val
		// *       * @param enumType
		// *       * @return String representation of val if a definition for it
		// *       *         exists, an empty string ("") otherwise.
		// *
		// 
		public static System.String ShortEnumToString(short val, System.Type enumType)
		{
			System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			
			for (int i = 0; i < fields.Length; i++)
			{
				if ((short) fields[i].GetValue(null) == val)
				{
					return fields[i].Name;
				}
			}
			
			return "";
		}
	}
}
namespace com.normenex.taldemex.client.sdk.components.general
{
	using MessageSystemOEM = global::com.normenex.taldemex.client.sdk.oem.MessageSystemOEM;
	using Codec = global::com.normenex.taldemex.client.sdk.common.defines.TALDEMEXDefines.Codec;
	using MessageSystem = global::com.normenex.taldemex.client.sdk.common.oem.api.MessageSystem;
	
    public class TransactionExpiredException : System.Exception
    {
        public TransactionExpiredException(System.String message) : base(message)
        { }
    }
    public class TransactionProcessingException : System.Exception
    {
        public TransactionProcessingException(System.String message) : base(message)
        { }
    }
    public class TransactionNotFinishedException : System.Exception
    {
        public TransactionNotFinishedException(System.String message) : base(message)
        { }
    }
    public class TransactionAlreadyFinishedException : System.Exception
    {
        public TransactionAlreadyFinishedException(System.String message) : base(message)
        { }
    }

	public abstract class TALDEMEXManager
	{
		virtual public MessageSystem MsgSys
		{
			get
			{
				return msgSys;
			}
			
		}
		virtual public System.String GatewayIP
		{
			get
			{
				return gatewayIP;
			}
			
		}
		virtual public short GatewayPort
		{
			get
			{
				return gatewayPort;
			}
			
		}
		virtual public Codec Codec
		{
			get
			{
				return codec;
			}
			
		}
		protected internal MessageSystem msgSys;
		protected internal System.String gatewayIP;
		protected internal short gatewayPort;
		private Codec codec;
		
		protected internal TALDEMEXManager(System.String gatewayIP, short gatewayPort, Codec codec)
		{
			System.String error = null;
			if (gatewayIP == null)
			{
				error = " gatewayIP is null";
			}
			else if (gatewayIP.Length == 0)
			{
				error = " gatewayIP is empty";
			}
			else if (gatewayIP.IndexOf('.') == - 1)
			{
				gatewayIP.IndexOf('.');
			}
			
			if (gatewayPort <= 0)
			{
				error = " gatewayPort should be greater than 0";
			}
			
			if (error != null)
			{
				throw new System.ArgumentException(error);
			}
			
			this.gatewayIP = gatewayIP;
			this.gatewayPort = gatewayPort;
			this.codec = codec;
			
			msgSys = new MessageSystemOEM();
		}
		
		public abstract void  shutdown();
	}
}
