using System;
using System.Text;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// The PDX ascii string type.
    /// </summary>
    public class PDXAsciiString : PDXClass
    {
        private System.String val;

        /// <summary>
        /// Creates a new PDX ascii string object from a
        /// byte array specified by the paramter.
        /// </summary>
        /// <param name="pdxAsciiString">     pdx string</param>
        public PDXAsciiString(byte[] pdxAsciiString)
            : base(PDXClass.ASCII)
        {
            // Decoded as UTF-8 even though the type code is ASCII. toByteArray encodes back with
            // UTF-8, so non-ASCII text round-trips unchanged.
            val = new string(System.Text.Encoding.UTF8.GetChars(pdxAsciiString));
        }
        /// <summary>
        /// Creates a new PDX ascii string object.
        /// </summary>
        /// <param name="pdxAsciiString">   ascii string</param>
        public PDXAsciiString(System.String pdxAsciiString)
            : base(PDXClass.ASCII)
        {
            val = pdxAsciiString;
        }
        /// <summary>
        /// Creates data in PDX format.
        /// </summary>
        /// <returns>byte array with PDX data</returns>
        public virtual byte[] toByteArray()
        {
            // Output is the one-byte type code 0x16, the length prefix, then the UTF-8 bytes;
            // "abc" gives 16 03 61 62 63.
            return base.toByteArray(Encoding.UTF8.GetBytes(val));
        }

        /// <summary>
        /// Returns the string
        /// </summary>
        /// <returns>string</returns>
        virtual public System.String Value
        {
            get
            {
                return val;
            }

        }
    }
}
