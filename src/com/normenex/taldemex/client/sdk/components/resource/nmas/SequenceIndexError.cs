/*
 * Error text PDXSequence getters throw when an entry has the wrong type.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
	
	public struct SequenceIndexError
	{
		
        public static readonly System.String INDEX_IS_OF_WRONG_TYPE = "index is of wrong type.";
	}
}
