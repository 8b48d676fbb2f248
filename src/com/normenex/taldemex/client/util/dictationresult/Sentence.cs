using System;

namespace com.normenex.taldemex.client.util.dictationresult
{
	// <summary>
	// A sentence 
	// </summary>
	public interface Sentence
	{

		// <summary>
		// Returns the number of Tokens contained in this sentence.
		// <returns>The number of tokens.</returns>
		// </summary>
		int size();

		// <summary>
		// Returns the token at the given index.
		// <param name="index">The index of the token.</param>
		// <returns>The token at the given index.</returns>
		// </summary>
		Token tokenAt(int index);

		// <summary>
		// Returns the token to the given cursor position, the 0 position is at the beginning of the
		// first token.
		// position 1 is at the end of the first token.
		// <param name="cursorPos">The cursor position.</param>
		// <returns>The token at the given cursor position</returns>
		// </summary>
		Token tokenAtCursorPosition(int cursorPos);

		// <summary>
		// Returns the confidence score this sentence.
		// <returns>The confidence score.</returns>
		// </summary>
		double getConfidenceScore();

		// <summary>
		// Returns a list of alternative token for this position range.
		// <param name="cursorPositionBegin">begin position range</param>
		// <param name="cursorPositionEnd">end position range</param>
		// <returns>A group containing the alternatives.</returns>
		// </summary>
		Alternatives getAlternatives(int cursorPositionBegin, int cursorPositionEnd);

		// <summary>
		// Updates this sentence by accepting the given Alternative as new sentence.
		// <param name="alter">The Alternative which should be accepted</param>
		// </summary>
		void chooseAlternative(Alternative alter);

		// <summary>
		// Updates this sentence by append the new text at the given cursor position.
		// <param name="newSentence">The text which should be used to update</param>
		// <param name="cursorPos">The cursor position where this sentence should be updated.</param>
		// </summary>
		void updateSentence(String newSentence, int cursorPos);

		// <summary>
		// Updates the sentence in the given cursor position
		// <param name="newSentence">The sentence which should be used to update</param>
		// <param name="cursorPos">The cursor position where this token should be updated.</param>
		// </summary>
		void updateSentence(Sentence newSentence, int cursorPos);

		// <summary>
		// Updates the sentence in the given cursor range
		// <param name="newSentence">The sentence which should be used to update</param>
		// <param name="beginCursorPos">The cursor position where this token should be updated.</param>
		// <param name="endCursorPos">The cursor position where this token should be updated.</param>
		// </summary>
		void updateSentence(Sentence newSentence, int beginCursorPos, int endCursorPos);

		// <summary>
		// Returns the sentence as string.
		// <returns>The sentence as string.</returns>
		// </summary>
		String ToString();
	}
}
