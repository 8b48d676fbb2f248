using System;

namespace com.normenex.taldemex.client.util.dictationresult
{
	// <summary>
	// An alternative to a token given a range of cursor position. This interface supports multiple edit
	// engines where the same cursor position range might result in a different token.
	// </summary>
	public interface Alternative
	{

		// <summary>
		// Provides access to text form of this alternative.
		// </summary>
		// <returns> the text of an alternative
		// </returns>
		String ToString();
	}
}
