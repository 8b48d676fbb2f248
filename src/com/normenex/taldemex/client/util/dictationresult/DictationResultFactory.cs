/*
 * Picks a parser for a raw dictation-result buffer by looking at its first bytes. A header that
 * looks like XML goes to XmlResultParser and anything else goes to DnsBinV1ResultParser; the
 * chosen parser's parse() result is returned unchanged.
 */
using System;
using com.normenex.taldemex.client.util.impl.dictationresult.parser;
using com.normenex.taldemex.client.util.impl.dictationresult.parser.binary;
using com.normenex.taldemex.client.util.impl.dictationresult.parser.xml;
using com.normenex.taldemex.client.util.impl.dictationresult.util;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.dictationresult {
    public class DictationResultFactory
    {
        private DictationResultFactory()
        {
        }

        public static DictationResult createDictationResult(byte[] buffer)
        {
            String logMsg;
            // Buffers shorter than four bytes are rejected with ArgumentException, and a null
            // buffer fails here on Length.
            if (buffer.Length < 4)
            {
                logMsg = "Cannot parse dictation results: The buffer length is too small to be containing any results.";
                throw new System.ArgumentException(logMsg);
            }

            ResultParser parser = getParserBasedOnHeader(buffer);
            return parser.parse();
        }

        private static ResultParser getParserBasedOnHeader(byte[] buffer)
        {
            // Decodes at most 20 bytes as ISO-8859-1, one character per byte, and trims the
            // result.
            String header = Util.constructByteEncodedString(buffer, 0, Math.Min(20, buffer.Length), "ISO-8859-1");
            ResultParser parser;
            // The looser second test accepts headers where both "<?" and "xml" appear but not at
            // the start; for example, a UTF-8 byte-order mark decodes to three non-blank Latin-1
            // characters ahead of "<?xml".
            if (header.StartsWith("<?xml") | ((header.IndexOf("<?") > -1) && (header.IndexOf("xml") > -1)))
            {

                parser = new XmlResultParser(buffer);
            }
            else
            {
                parser = new DnsBinV1ResultParser(buffer);
            }
            return parser;
        }
    }
}
