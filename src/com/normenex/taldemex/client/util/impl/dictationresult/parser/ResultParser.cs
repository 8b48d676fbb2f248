using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser
{
	// <summary>
	// Interface for the result parser implementations.
	// </summary>
	public interface ResultParser
	{
		// <summary>
		// Parses ASR data which is in a form of byte array or line return separated text.
		// </summary>
		// <returns>DictationResult The parse object</returns>
		DictationResult parse();
	}
}
