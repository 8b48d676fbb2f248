using System;

namespace com.normenex.taldemex.client.util.dictationresult
{
	// <summary>
	// Various type of Token
	// </summary>
	public enum TokenType
	{
		/// <summary>
		/// This member is declared first, so its value is 0. That makes it what default(TokenType)
		/// and an unset field hold.
		/// </summary>
		VOICE_TOKEN,
		/// <summary>
		/// This member's value is 1. Inserting or reordering members shifts these numbers wherever
		/// the type is stored as an int.
		/// </summary>
		TEXT_TOKEN
	};

	// <summary>
	// A single token
	// </summary>
	public interface Token
	{
		// <summary>
		// Returns recognition confidence score for this token.
		// <returns>The confidence score.</returns>
		// </summary>
        double ConfidenceScore
        {
            // Only a getter, so a token's score cannot be changed through this interface.
            get;
        }

		// <summary>
		// Return the type of this token
		// </summary>
		TokenType GetTokenType();

		// <summary>
		// Returns the number of space before this token.
		// <returns>The number of spaces.</returns>
		// </summary>
		int getLeadingSpaces();

		// <summary>
		// Returns the number of spaces after this token.
		// <returns>The number of spaces.</returns>
		// </summary>
		int getTrailingSpaces();

		// <summary>
		// Returns whether there are space(s) before this token or not.
		// <returns>True if there are space(s) before this token, false otherwise.</returns>
		// </summary>
		bool hasSpaceBefore();

		// <summary>
		// Returns whether there are space(s) after this token or not.
		// <returns>True if there are space(s) after this token, false otherwise.</returns>
		// </summary>
		bool hasSpaceAfter();

		// <summary>
		// Returns this token as string.
		// <returns>The token as string.</returns>
		// </summary>
		String ToString();
	}
}
