// Stand-in for the speech gateway: one client connection. COP connect/confirm/disconnect, BCP resource
// load/free and parameters; the other parts of this partial class add audio, recognition, synthesis and PDX.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.util;

namespace Gateway
{
    /// <summary>A BCP request as the client's TALDEMEXSession sends it.</summary>
    public class BcpRequest
    {
        public short Command;
        public byte TranId;
        public int RequestId;
        public XElement Xml;
        public List<byte[]> Parts = new List<byte[]>();
        public byte[] Data;

        /// <summary>Binary part n (1-based, as the XML numbers them).</summary>
        public byte[] Part(string index)
        {
            int n;
            return int.TryParse(index, out n) && n >= 1 && n <= Parts.Count ? Parts[n - 1] : null;
        }
    }

    public partial class GatewaySession
    {
        private const short STATUS_OK = 200;
        private const short STATUS_PARTIAL_SUCCESS = 201;
        private const short STATUS_ILLEGAL_VALUE = 404;
        private const short STATUS_NOT_FOUND = 405;
        // parameter types whose value travels inline in v="..." (ResourceImpl.handleSetParams)
        private static readonly string[] INLINE_TYPES = { "PARM_APP_VERSION", "PARM_AA_AWARE", "PARM_MODEL" };

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly byte[] appKey;
        private readonly object writeLock = new object();
        private readonly byte[] sessionId = new byte[ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE];
        private readonly Dictionary<string, byte[]> parameters = new Dictionary<string, byte[]>();
        private readonly Dictionary<byte, string> resources = new Dictionary<byte, string>();
        private bool confirmed;
        private short codec;

        public GatewaySession(TcpClient client, byte[] appKey)
        {
            this.client = client;
            this.appKey = appKey;
            stream = client.GetStream();
            RandomNumberGenerator.Fill(sessionId);
        }

        public void Run()
        {
            try
            {
                byte[] headerBuf = new byte[ProtocolDefines.XMODE_PACKET_HEADER_SIZE];
                while (ReadFully(headerBuf))
                {
                    XModeMsgHeader header = new XModeMsgHeader(headerBuf);
                    byte[] payload = new byte[header.len];
                    if (!ReadFully(payload))
                    {
                        break;
                    }
                    if (!Dispatch(header, payload))
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private bool ReadFully(byte[] buf)
        {
            int read = 0;
            while (read < buf.Length)
            {
                int n = stream.Read(buf, read, buf.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>Handles one packet; false ends the connection.</summary>
        private bool Dispatch(XModeMsgHeader header, byte[] payload)
        {
            switch (header.protocol)
            {
                case ProtocolDefines.XMODE_PROTOCOL_COP:
                    return OnCop(header.cmd, payload);
                case ProtocolDefines.XMODE_PROTOCOL_BCP:
                    if (confirmed)
                    {
                        OnBcp(ParseBcp(header.cmd, payload));
                    }
                    return true;
                case ProtocolDefines.XMODE_PROTOCOL_VAP:
                    if (confirmed)
                    {
                        OnVap(header.cmd, payload);
                    }
                    return true;
            }
            return true;
        }

        private bool OnCop(short cmd, byte[] payload)
        {
            switch (cmd)
            {
                case ProtocolDefines.XMODE_COP_COMMAND_CONNECT:
                    string xml = Encoding.UTF8.GetString(payload, 5, payload.Length - 5);
                    codec = short.Parse(XElement.Parse(xml).Element("tsc").Value);
                    SendCop(ProtocolDefines.XMODE_COP_COMMAND_CONNECTED, sessionId);
                    return true;
                case ProtocolDefines.XMODE_COP_COMMAND_CONFIRM:
                    int len = ByteConversion.bytesToInt(payload, 0);
                    byte[] expected = new HMACSHA1(appKey).ComputeHash(sessionId);
                    confirmed = payload.Skip(4).Take(len).SequenceEqual(expected);
                    if (!confirmed)
                    {
                        // refuse the session; the client closes the socket when it reads this
                        SendCop(ProtocolDefines.XMODE_COP_COMMAND_CONNECT_FAILED, new byte[ProtocolDefines.XMODE_CLIENT_COP_DISCONNECT_CODE_SIZE]);
                    }
                    return true;
                case ProtocolDefines.XMODE_COP_COMMAND_DISCONNECT:
                    return false;
            }
            return true;
        }

        private BcpRequest ParseBcp(short cmd, byte[] payload)
        {
            BcpRequest request = new BcpRequest();
            request.Command = cmd;
            int pos = ProtocolDefines.XMODE_SERVER_SESSION_UUID_SIZE;
            request.TranId = payload[pos++];
            if (cmd == ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE)
            {
                return request;
            }
            if (cmd == ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA)
            {
                request.RequestId = ByteConversion.bytesToInt(payload, pos);
                pos += 4;
            }
            int xmlLen = ByteConversion.bytesToInt(payload, pos);
            pos += 4;
            // BCP data and BCP begin (the QueryBegin dictionary, no request id) carry binary data, not XML
            if (cmd == ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA || cmd == ProtocolDefines.XMODE_BCP_COMMAND_BCP_BEGIN)
            {
                request.Data = new byte[xmlLen];
                Array.Copy(payload, pos, request.Data, 0, xmlLen);
                return request;
            }
            request.Xml = XElement.Parse(Encoding.UTF8.GetString(payload, pos, xmlLen));
            pos += xmlLen;
            while (pos + 4 <= payload.Length)
            {
                int partLen = ByteConversion.bytesToInt(payload, pos);
                pos += 4;
                byte[] part = new byte[partLen];
                Array.Copy(payload, pos, part, 0, partLen);
                request.Parts.Add(part);
                pos += partLen;
            }
            XElement rid = request.Xml.Element("rid");
            if (rid != null)
            {
                request.RequestId = (int)long.Parse(rid.Value);
            }
            return request;
        }

        private void OnBcp(BcpRequest request)
        {
            switch (request.Command)
            {
                case ProtocolDefines.XMODE_BCP_COMMAND_LOAD_RESOURCE:
                    XElement kind = request.Xml.Elements().FirstOrDefault(e => e.Name != "rid");
                    resources[request.TranId] = kind == null ? "" : kind.Name.LocalName;
                    SendResponse(request, STATUS_OK, 0);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE:
                case ProtocolDefines.XMODE_BCP_COMMAND_FREE_RESOURCE_ID:
                    resources.Remove(request.TranId);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS:
                    OnSetParams(request);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_GET_PARAMS:
                    OnGetParams(request);
                    break;
                default:
                    OnOtherBcp(request);
                    break;
            }
        }

        private void OnSetParams(BcpRequest request)
        {
            StringBuilder accepted = new StringBuilder();
            int count = 0;
            foreach (XElement p in request.Xml.Elements().Where(e => e.Name != "rid"))
            {
                string type = p.Name.LocalName;
                string v = (string)p.Attribute("v");
                byte[] value = INLINE_TYPES.Contains(type) ? Encoding.UTF8.GetBytes(v ?? "") : request.Part(v);
                if (value == null || value.Length == 0)
                {
                    continue;
                }
                parameters[(string)p.Attribute("p")] = value;
                accepted.Append(';').Append(type).Append('.').Append((string)p.Attribute("p"));
                count++;
            }
            short status = count == 0 ? STATUS_ILLEGAL_VALUE : count < request.Xml.Elements().Count() - 1 ? STATUS_PARTIAL_SUCCESS : STATUS_OK;
            SendParamsComplete(ProtocolDefines.XMODE_BCP_COMMAND_SET_PARAMS_COMPLETE, request, status, accepted.ToString());
        }

        private void OnGetParams(BcpRequest request)
        {
            List<string> values = new List<string>();
            short status = STATUS_OK;
            foreach (XElement p in request.Xml.Elements().Where(e => e.Name != "rid"))
            {
                byte[] value;
                if (parameters.TryGetValue((string)p.Attribute("p"), out value))
                {
                    values.Add(Encoding.UTF8.GetString(value));
                }
                else
                {
                    // not a value: in type notation, which the client skips
                    values.Add(p.Name.LocalName + ":" + (string)p.Attribute("p"));
                    status = STATUS_NOT_FOUND;
                }
            }
            SendParamsComplete(ProtocolDefines.XMODE_BCP_COMMAND_GET_PARAMS_COMPLETE, request, status, string.Join(";", values));
        }

        private void OnOtherBcp(BcpRequest request)
        {
            switch (request.Command)
            {
                case ProtocolDefines.XMODE_BCP_COMMAND_LOAD_GRAMMAR:
                    OnLoadGrammar(request);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_RECOGNIZE:
                    OnRecognize(request);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_GENERATE_AUDIO:
                    OnGenerateAudio(request);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_BCP_BEGIN:
                    OnPdxBegin(request);
                    break;
                case ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA:
                    OnPdxData(request);
                    break;
            }
        }

        // -- replies

        private void SendCop(short cmd, byte[] payload)
        {
            Send(ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_COP, ProtocolDefines.XMODE_VERSION_COP, cmd, payload));
        }

        protected void SendBcp(short cmd, params byte[][] fields)
        {
            byte[] payload = ProtocolBuilder.appendBCPSessionUUID(fields.SelectMany(f => f).ToArray(), sessionId);
            Send(ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_BCP, ProtocolDefines.XMODE_VERSION_BCP, cmd, payload));
        }

        protected void SendVap(short cmd, byte[] payload)
        {
            Send(ProtocolBuilder.buildXModeBuf(ProtocolDefines.XMODE_PROTOCOL_VAP, ProtocolDefines.XMODE_VERSION_VAP, cmd, payload));
        }

        private void Send(byte[] buf)
        {
            lock (writeLock)
            {
                stream.Write(buf, 0, buf.Length);
            }
        }

        protected void SendResponse(BcpRequest request, short status, short cause)
        {
            SendBcp(ProtocolDefines.XMODE_BCP_COMMAND_RESPONSE, new[] { request.TranId }, Int(request.RequestId), Short(status), Short(0), Short(cause));
        }

        private void SendParamsComplete(short cmd, BcpRequest request, short status, string result)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(result);
            SendBcp(cmd, new[] { request.TranId }, Int(request.RequestId), Short(status), Int(bytes.Length), bytes);
        }

        protected static byte[] Int(int value)
        {
            byte[] b = new byte[4];
            ByteConversion.intToBytes(value, b, 0);
            return b;
        }

        protected static byte[] Short(short value)
        {
            byte[] b = new byte[2];
            ByteConversion.shortToBytes(value, b, 0);
            return b;
        }
    }
}
