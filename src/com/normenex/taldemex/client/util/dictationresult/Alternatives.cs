namespace com.normenex.taldemex.client.util.dictationresult
{
	// <summary>
	// A group of alternatives. Usually there would be multiple token in a candidate group. 
	// Take the following, making the token selection from cursor position 1 to 2 (before the word "sweet", after the word "hi")
	// ======================================================================
	// |   0   |   1   |   2   |   3   |    4    |   5   |   6   |   7   |   8    |
	// | ^     | "dr." | ^     | "sweet" |    ^    | "out" | "of"  |  ^    |  <--- Cursor position
	// | (NULL)|    <--hi          |             |       boss           |  <--- Token value
	// ======================================================================
	// The "dr." is an alterantive to "hi", and "hi","sweet" is a alternative

	// Since the candidate group only guarantees corresponding to a cursor position, a GetToken method is provided
	// both to exam tokens by index and for a certain cursor position. Taken the above group, the list returned
	// by GetTokens method would be
	// hi sweet boss
	// dr. sweet boss

	// while a call to GetToken(cursorPos1, cursorPos2) would return
	// hi
	// dr.
	// </summary>
	public interface Alternatives
	{

		// <summary>
		// The token selection beginning index
		// <returns>the token selection beginning index</returns>
		// </summary>
		int BeginIndexSelection
		{
			// Read-only, so a group stays tied to the cursor range it was built for. In the
			// example above, the selection runs from cursor position 1 to 2, so this returns 1.
			get;

		}

		// <summary>
		// The token selection end index
		// <returns>the token selection end index</returns>
		// </summary>
		int EndIndexSelection
		{
			// Pairs with BeginIndexSelection. For the example above, this returns 2. Every
			// alternative in the group covers the span between these two positions.
			get;

		}

		// <summary>
		// Asks for the number of alternatives in this group.
		// <returns> The number of alternatives in this group.
		// </returns>
		int size();

		// <summary>
		// Asks for the alternative at the given <code>index</code>. The return object count from 0 to
		// size() -1
		// <param name="index"> The index of the alternative requested.
		// </param>
		// <returns> The Alternative at the given index.
		// </returns>
		// </summary>
		Alternative getAlternativeAt(int index);
	}
}
