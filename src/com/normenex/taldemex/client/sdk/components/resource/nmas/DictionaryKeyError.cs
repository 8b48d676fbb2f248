/*
 * Shared error texts for a dictionary key that is missing or of the wrong type.
 */
using System;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
	public struct DictionaryKeyError
	{
		
        public static readonly System.String KEY_DOES_NOT_EXIST = "key does not exist. ";
        public static readonly System.String KEY_IS_OF_WRONG_TYPE = "key is of wrong type. ";
	}
}
