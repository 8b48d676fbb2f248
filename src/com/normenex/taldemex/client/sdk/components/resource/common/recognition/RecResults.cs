/*
 * Finds one typed record in a recognition result buffer. Records follow one another as a type
 * field, a length field and then a payload of that length. The first byte of the type field is
 * compared with the requested TYPE value.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common.recognition
{
    using com.normenex.taldemex.client.sdk.common.util;
    using com.normenex.taldemex.client.sdk.common.protocols;
    
    using System.IO;

    public class RecResults
    {
        public enum TYPE : byte { NSS, APP };

        private byte[] recResults;

        public RecResults(byte[] recResults)
        {
            this.recResults = recResults;
        }

        public byte[] getResult(TYPE type)
        {

            int pos = 0;

            if (null == recResults)
            {
                return null;
            }

            while (pos < recResults.Length)
            {
                int headerLen = ProtocolDefines.XMODE_SERVER_BCP_RECOGNITION_RESULT_TYPE 
                    + ProtocolDefines.XMODE_SERVER_BCP_RECOGNITION_RESULT_LENGTH;

                // A header that would run past the end counts as malformed and yields null.
                if (recResults.Length - pos < headerLen)
                {
                    return null;
                }

                int length = ByteConversion.bytesToInt(recResults, pos + ProtocolDefines.XMODE_SERVER_BCP_RECOGNITION_RESULT_TYPE);

                // A negative length or a payload longer than the remaining bytes also yields null.
                if (length < 0 || length > recResults.Length - pos - headerLen)
                {
                    return null;
                }

                // The first matching record wins, and its payload is returned as a new array.
                if ((recResults[pos] == (byte)type))
                {
                    MemoryStream tmpStream = new MemoryStream();
                    tmpStream.Write(recResults, pos + headerLen, length);

                    return tmpStream.ToArray();
                }

                // Skipping a record moves past its header and payload to the next record. Running
                // out of records without a match returns null.
                pos += (headerLen + length);
            }

            return null;
        }
    }
}
