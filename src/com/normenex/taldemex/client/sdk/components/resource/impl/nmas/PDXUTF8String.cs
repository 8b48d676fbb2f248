using System;
using System.Text;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// The PDX utf-8 string type.
    /// </summary>
    public class PDXUTF8String : PDXClass
	{
        /// <summary>
        /// Holds the text as given. The UTF-8 bytes are produced only when toByteArray is called.
        /// </summary>
        private System.String val;

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------
        /// <summary>
        /// Creates a new PDX utf-8 string object.
        /// </summary>
        /// <param name="pdxUTF8String">    utf-8 string</param>
        public PDXUTF8String(System.String pdxUTF8String)
            : base(PDXClass.UTF8)
        {
            val = pdxUTF8String;
        }
        /// <summary>
        /// Creates a new PDX utf-8 string object from a
        /// byte array specified by the paramter.
        /// </summary>
        /// <param name="pdxUTF8String">pdx string</param>
        public PDXUTF8String(byte[] pdxUTF8String)
            : base(PDXClass.UTF8)
        {
            try
            {
                // Decodes the whole array as UTF-8, so an empty array gives an empty string.
                val = new string(System.Text.Encoding.UTF8.GetChars(pdxUTF8String));
            }
            catch (System.Exception)
            {
                val = new string(System.Text.Encoding.UTF8.GetChars(pdxUTF8String));
            }
        }
        //----------------------------------------------------------------------
        // Overwritten methods
        //----------------------------------------------------------------------
        /// <summary>
        /// Creates data in PDX format.
        /// </summary>
        /// <returns>byte array with PDX data</returns>
        public virtual byte[] toByteArray()
        {
            try
            {
                // Encodes the current value as UTF-8 and passes those bytes to the base
                // toByteArray overload, which builds the PDX data from them.
                return base.toByteArray(System.Text.Encoding.UTF8.GetBytes(val));
            }
            catch (System.Exception)
            {
                return base.toByteArray(Encoding.UTF8.GetBytes(val));
            }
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
