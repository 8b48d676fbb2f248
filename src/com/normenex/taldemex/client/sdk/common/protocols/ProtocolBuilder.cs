/*
 * Assembles XMode packets as flat byte arrays. buildXModeBuf puts an 8-byte XModeMsgHeader before
 * the payload and records the payload's length in it. appendBCPSessionUUID puts a 16-byte session
 * id before a payload.
 */
using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.protocols
{
	
	
	
	public class ProtocolBuilder
	{
		public static byte[] buildXModeBuf(byte protocol, byte version, short cmd, byte[] payload)
		{
			// For example, a 10-byte payload gives an 18-byte buffer whose header length field
			// says 10: the header's own 8 bytes are not counted.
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
			
			// Only the first 16 bytes of sessionId are copied; an array shorter than that makes
			// Array.Copy throw.
			System.Array.Copy(sessionId, 0, newbuf, 0, ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE);
			System.Array.Copy(payload, 0, newbuf, ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE, payload.Length);
			
			return newbuf;
		}
	}
}
