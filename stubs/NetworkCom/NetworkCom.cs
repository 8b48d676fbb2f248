// Stand-in for NetworkCom, the phone's native COM socket object behind NetworkComWrapperOEM.INetworkCom.
// Compiled with the library because it implements the wrapper's internal interface.
using System;

namespace com.normenex.taldemex.client.sdk.oem
{
    public partial class NetworkComWrapperOEM
    {
        internal class NetworkCom : INetworkCom
        {
            public void Test(out int stringLength)
            {
                throw new NotImplementedException();
            }

            public void closeSocket()
            {
                throw new NotImplementedException();
            }

            public void socketWrite(int buffer, int bufferlen, out int bytesWritten, out int errorcode)
            {
                throw new NotImplementedException();
            }

            public void socketRead(int buffer, int bufferLen, int offset, out int byteRead, out int errorcode)
            {
                throw new NotImplementedException();
            }

            public void openSocket(String hostname, int port, out int value)
            {
                throw new NotImplementedException();
            }
        }
    }
}
