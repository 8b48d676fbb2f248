using System;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>     Creates a new PDXQueryError
	/// 
	/// 
	/// </summary>
	
	public class PDXQueryError:PDXMessage, QueryError
	{
        virtual public int Error
        {
            get
            {
                // Unlike Description and Parameter, this read has no containsKey guard.
                return getInteger("error");
            }
			
        }
		/// <summary>     Returns the description of this error
		/// 
		/// </summary>
		/// <returns>    The description
        /// </returns>
        virtual public string Description
        {
            get
            {
                // An absent or null description is returned as an empty string, so callers never
                // get null.
                string ret = containsKey("description") ? getUTF8String("description") : null;

                return ret != null ? ret : "";
            }
			
        }
		/// <summary>     Returns the parameter of this error
		/// 
		/// </summary>
		/// <returns>    The parameter
        /// </returns>
        virtual public string Parameter
        {
            get
            {


                // Same fallback as Description: absent or null gives an empty string.
                string ret = containsKey("parameter") ? getUTF8String("parameter") : null;
                return ret != null ? ret : "";
            }
			
        }
		/// <summary>     Creates a new PDXQueryError from a byte array
		/// 
		/// </summary>
		/// <param name="input">    A byte array of input data
		/// 
		/// </param>
		public PDXQueryError(byte[] input):base(PDXMessage.QueryError, input)
		{
		}
	}
}
