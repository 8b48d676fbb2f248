// Stand-in for NetworkCom, the phone's native COM socket object behind NetworkComWrapperOEM.INetworkCom:
// a plain TCP client. Buffers arrive as the tokens that the GCHandle stand-in hands out.
// Compiled with the library because it implements the wrapper's internal interface.
using System;
using System.Net.Sockets;
using Microsoft.Phone.InteropServices;

namespace com.normenex.taldemex.client.sdk.oem
{
    public partial class NetworkComWrapperOEM
    {
        internal class NetworkCom : INetworkCom
        {
            private const int ERROR = 1;
            private const int PEER_CLOSED = 3;

            private TcpClient client;
            private NetworkStream stream;

            public void Test(out int stringLength)
            {
                throw new NotImplementedException();
            }

            public void openSocket(String hostname, int port, out int value)
            {
                try
                {
                    client = new TcpClient();
                    client.NoDelay = true;
                    client.Connect(hostname, port);
                    stream = client.GetStream();
                    value = 0;
                }
                catch (Exception)
                {
                    value = ERROR;
                }
            }

            public void closeSocket()
            {
                if (client != null)
                {
                    client.Close();
                }
            }

            public void socketWrite(int buffer, int bufferlen, out int bytesWritten, out int errorcode)
            {
                bytesWritten = 0;
                try
                {
                    stream.Write((byte[])GCHandle.Target(buffer), GCHandle.Offset(buffer), bufferlen);
                    bytesWritten = bufferlen;
                    errorcode = 0;
                }
                catch (Exception)
                {
                    errorcode = PEER_CLOSED;
                }
            }

            public void socketRead(int buffer, int bufferLen, int offset, out int byteRead, out int errorcode)
            {
                byteRead = 0;
                try
                {
                    byteRead = stream.Read((byte[])GCHandle.Target(buffer), GCHandle.Offset(buffer) + offset, bufferLen);
                    errorcode = byteRead > 0 ? 0 : PEER_CLOSED;
                }
                catch (Exception)
                {
                    errorcode = ERROR;
                }
            }
        }
    }
}
