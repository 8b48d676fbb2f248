using System;
using System.Collections.Generic;

namespace com.normenex.taldemex.client.util.dictationresult
{
	// <summary>
	// An collection of DictationResult
	// </summary>
	public interface DictationResult
	{
		// <summary>
		// Returns the number of sentences in the recognition result.
		// <returns>The number of sentences.</returns>
		// </summary>
		int size();

		// <summary>
		// Returns the sentence at the given index.
		// <param name="index">The index of the sentence.</param>
		// <returns>The sentence at the given index.</returns>
		// </summary>
		Sentence sentenceAt(int index);

		// <summary>
		// Gets the text that this DictationResult represents
		// <returns>Text of this DictationResult</returns>
		// </summary>
		String ToString();

		// <summary>
		// Returns a extra key-value pair containing additional vendor information in this recognition
		// result.
		// To retrieve the desired result from this extra information, use the
		// XXXX_RECOGNITION_RESULT key
		// defined by the vendor
		// <returns> a Dicitionary instance containing key-value of extra information contained in
		// this result
		// </returns>
		// <seealso cref="com.normenex.taldemex.client.util.impl.dictationresult.util.Const"/>
		Dictionary<String, String> getExtraInformation();
	}
}
