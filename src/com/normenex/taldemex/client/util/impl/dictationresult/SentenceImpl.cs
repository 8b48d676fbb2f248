using System;
using System.Text;
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult {
    /// <summary>
    /// An implementation of the Sentence interface.
    /// </summary>
    public class SentenceImpl : Sentence {
        /// <summary>
        /// List of tokens making up the sentence.
        /// </summary>
        private List<Token> tokens = new List<Token>();

        /// <summary>
        /// Reference to the parent that contains this instance.
        /// </summary>
        private DictationResultImpl dictationResultImpl;
        /// <summary>
        /// Representing the confidence value outputted by the parser.
        /// </summary>
        private double confidence;
        /// <summary>
        /// Set only through setDirtyBit and never cleared here. It makes sentenceIsBeingModified
        /// act only on the first edit.
        /// </summary>
        private bool hasBeenModifiedFlag;

        /// <summary>
        /// Setter for the parent DictationResultImpl that contains this sentence instance.
        ///
        /// This function is called by the parent dictationResult when it is to ensure that this sentence is one of
        /// its children. This function should only be called once at construction time.
        /// </summary>
        internal virtual DictationResultImpl ParentDictationResult {
            set {
                this.dictationResultImpl = value;
            }
        }

        /// <summary>
        /// Positions are character offsets into ToString(), and only tokens with OriginalData take
        /// part. The returned positions widen to whole tokens: selecting "ell" in "hello world"
        /// gives 0 to 5.
        /// </summary>
        public virtual Alternatives getAlternatives(int cursorPositionBegin, int cursorPositionEnd) {

            int sentenceLength = ToString().Length;
            // A position equal to the text length is accepted, which puts the cursor at the end.
            if (cursorPositionBegin < 0 || cursorPositionEnd > sentenceLength) {
                throw new IndexOutOfRangeException();
            }
            if (cursorPositionEnd < cursorPositionBegin) {
                throw new ArgumentException("Cursor position end is less than begin");
            }

            List<Token> alternativeToWordForward;

            if (cursorPositionBegin == cursorPositionEnd) {
                alternativeToWordForward = getAlternativesOnSingleIndexSelection(cursorPositionBegin);
            }
            else {
                alternativeToWordForward = getAlternativesOnRegionSelection(cursorPositionBegin, cursorPositionEnd);
            }

            if (alternativeToWordForward.Count == 0) {
                return new AlternativesImpl(cursorPositionBegin, cursorPositionEnd, new List<Alternative>());
            }

            List<Alternative> otherAlternatives = dictationResultImpl.getOtherAlternatives(this, alternativeToWordForward);

            int pos = 0;
            int beginPosition = 0;
            int endPosition = 0;
            // Offsets count every token, whitespace included.
            for (int i = 0; i < tokens.Count; i++) {
                Token token = getToken(i);
                if (token == alternativeToWordForward[0]) {
                    beginPosition = pos;
                }
                pos += token.ToString().Length;
                if (token == alternativeToWordForward[alternativeToWordForward.Count - 1]) {
                    endPosition = pos;
                }
            }

            return new AlternativesImpl(beginPosition, endPosition, otherAlternatives);
        }

        /// <summary>
        /// Uses one character on each side of the cursor, clamped at the text ends, so a cursor at
        /// the edge of a word still reaches it. For example, cursor 2 in "hi there" covers "i" and
        /// the space.
        /// </summary>
        private List<Token> getAlternativesOnSingleIndexSelection(int curPos) {

            List<Token> alternativeToBestSentenceForward = new List<Token>();

            int sentenceLength = ToString().Length;

            int cursorPositionOneLetterBackward = (curPos > 0) ? curPos - 1 : curPos;
            int cursorPositionOneLetterForward = (curPos < sentenceLength) ? curPos + 1 : curPos;

            List<Token> tokenForRegion = getTokenForRegion(cursorPositionOneLetterBackward, cursorPositionOneLetterForward);
            for (int i = 0; i < tokenForRegion.Count; i++) {
                TokenImpl tokenImpl = (TokenImpl)tokenForRegion[i];

                if (tokenImpl.OriginalData) {
                    alternativeToBestSentenceForward.Add(tokenImpl);
                }
            }
            return alternativeToBestSentenceForward;
        }

        private List<Token> getAlternativesOnRegionSelection(int cursorPositionBegin, int cursorPositionEnd) {

            List<Token> alternativeToWordForward = new List<Token>();

            List<Token> tokenForRegion = getTokenForRegion(cursorPositionBegin, cursorPositionEnd);
            for (int i = 0; i < tokenForRegion.Count; i++) {

                TokenImpl tokenImpl = (TokenImpl)tokenForRegion[i];

                if (tokenImpl.OriginalData) {
                    alternativeToWordForward.Add(tokenImpl);
                }
            }
            return alternativeToWordForward;
        }

        //	Method to change the current sentence with the input alternative sentence
        public virtual void chooseAlternative(Alternative alter) {

            /*
	        * A Sentence is merely a collection of words.
	        * An Alternative is also a list of words that could
	        * possibly replace the words in the Sentence.
	        * To do this we find the index of the first word from
	        * the alternative in the sentence and its last index.
	        * We then remove all words in the Sentence from those two
	        * indexes and then we add the words from the alternative.
	        */


            // Implementation to promote the current sentence to the top and
            // to remove all other alternative sentence.
            dictationResultImpl.sentenceIsBeingModified(this);
            AlternativeImpl alternativeImpl = (AlternativeImpl)alter;

            List<Token> alterTokens = alternativeImpl.ParentTokens;
            if (alterTokens.Count == 0) {
                throw new ArgumentException("Received an alternative with no words. This cannot happen. Please file a bug along with this error message and the binary you provided to the DictationResultFactory.");
            }

            int firstIndex = this.tokens.IndexOf(alterTokens[0]);
            int lastIndex = this.tokens.IndexOf(alterTokens[alterTokens.Count - 1]);

            if (firstIndex == -1 || lastIndex == -1) {
                throw new ArgumentException("The provided alternative was not generated from this sentence.");
            }

            // Removing from the end keeps the lower indices valid. The whole span, including the
            // whitespace between its words, is replaced.
            for (int i = lastIndex; i >= firstIndex; i--) {
                this.tokens.RemoveAt(i);
            }

            insertAlternativeTokensInSentenceAtIndex(alternativeImpl.Tokens, firstIndex);
        }

        /// <summary>
        /// Method that returns the token in the sentence at the provided cursor position.
        /// </summary>
        /// <param name="cursorPos">a character index, it can be negative, but should be less than the length of the sentence</param>
        /// <returns>The token at a cursor position. The returned token carries a snapshot of spaces values at that cursor
        /// position. meaning that a call to token.getLeadingSpaces() and token.getTrailingSpace, may not return the same value
        /// after a call to any of the function of Sentence or DictationResult as those function may change the number of
        /// leading and trailing spaces of a token</returns>

        public Token tokenAtCursorPosition(int cursorPos) {

            if (tokens.Count <= 0)
                return null;

            if (cursorPos <= 0)
                return tokenAt(0);


            String curSentence = ToString();
            // cursorPos must be below the text length, because the prefix includes the character
            // at cursorPos.
            curSentence = curSentence.Substring(0, cursorPos + 1);

            String[] splittedStrs = (curSentence).Split(new char[] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);


            int tokenCount = splittedStrs.Length;

            var regex = new System.Text.RegularExpressions.Regex("\\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            int matches = regex.Matches(curSentence).Count;

            // Word count plus whitespace-run count in the prefix through cursorPos gives the raw
            // token index plus one. For example, "hi there" at cursor 4 has prefix "hi th": 2
            // words plus 1 run gives 3, so token 2, "there".
            int tokFoundAtIndex = tokenCount + matches;
            return getToken(tokFoundAtIndex - 1);

        }

        /// <summary>
        /// Both trims edit alterTokens in place before insertion. The left pass runs first, so the
        /// right pass sees the already trimmed list.
        /// </summary>
        private void insertAlternativeTokensInSentenceAtIndex(List<Token> alterTokens, int index) {

            //look for duplicates on the left. i.e. the token that was just inserted to the left of alternative that matches 
            //any token within the alternative that is being inserted.
            //this is to avoid repetitions of imagine in pull the plant 3 imagine.
            //where chimg3 magine would be replaced by alternative "the plant imagine" 		
            removeRepetitionOfWordsFromTheLeft(alterTokens, index);

            //look for duplicates on the right. i.e. the token that is just after the alternative last token which
            //exists somewhere within the alternative.
            //this is to avoid repetitions of such imagine in pull the plant 3 imagine.
            //where chimg3 magine would be replaced by alternative "the plant imagine" 		
            removeRepetitionOfWordsFromTheRight(alterTokens, index);

            //do the actual insertion.
            for (int i = alterTokens.Count - 1; i >= 0; i--) {
                // Inserting backwards at a fixed index keeps the original order.
                tokens.Insert(index, alterTokens[i]);
            }
        }

        /// <summary>
        /// At index 0, or with only whitespace to the left, nothing is trimmed.
        /// </summary>
        private void removeRepetitionOfWordsFromTheLeft(List<Token> alterTokens, int index) {

            int existingLeftTokenIndex = findNextNonWhiteSpaceTokensFromIndexToLeft(tokens, index);
            if (existingLeftTokenIndex == -1) {
                return;
            }
            matchTailRefFromIndexAndHeadAlternativeAndRemoveCommonFromTokensToMatch(tokens, existingLeftTokenIndex,
                    alterTokens);
        }

        private static int findNextNonWhiteSpaceTokensFromIndexToLeft(List<Token> tokens, int index) {
            int result = -1;
            for (int i = index - 1; i >= 0; i--) {
                if (!((TokenImpl)tokens[i]).WhiteSpace) {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the largest common sequence of tokens from toMatchTokenTokens that match
        /// refTokensTokens. refTokenTokens is non destructive. The largest sequence will be removed starting from
        /// the end of refTokenTokens. For example with refIndexFrom = 2 in the following sequence of tokens:
        /// sentenceA B (C D E):toMatchTokens (E F Ga) B(C D E);
        /// The following sequence of tokens is then left:
        /// sentenceA B F Ga B(C D E);
        /// </summary>
        /// <param name="refTokens">a list of tokens</param>
        /// <param name="refIndexFrom">an index in refTokens to start from</param>
        /// <param name="toMatchTokens">an list of words where the largest repetitions of words in refWords
        /// will be removed starting from the tail</param>
        private static void matchTailRefFromIndexAndHeadAlternativeAndRemoveCommonFromTokensToMatch(List<Token> refTokens,
              int refIndexFrom, List<Token> toMatchTokens) {

            // Scans from the tail so the longest overlap is tried first. For example, with left
            // neighbour "plant" and alternative "the plant imagine", the words "the plant" match
            // the sentence, so they and the space after are removed, leaving "imagine".
            for (int j = toMatchTokens.Count - 1; j >= 0; j--) {
                TokenImpl tokenToCompareToImpl = (TokenImpl)toMatchTokens[j];
                if (!tokenToCompareToImpl.WhiteSpace && tokenToCompareToImpl.ToString().Equals(refTokens[refIndexFrom].ToString())) {

                    int matchingAlternativeTokensToTheLeftIndex = j;
                    if (!isMatchingAllTokensToTheLeft(refTokens, toMatchTokens, refIndexFrom, matchingAlternativeTokensToTheLeftIndex))
                        continue;

                    while (matchingAlternativeTokensToTheLeftIndex + 1 < toMatchTokens.Count
                          && ((TokenImpl)toMatchTokens[matchingAlternativeTokensToTheLeftIndex + 1]).WhiteSpace) {
                        toMatchTokens.RemoveAt(matchingAlternativeTokensToTheLeftIndex + 1);
                    }

                    for (int i = 0; i <= matchingAlternativeTokensToTheLeftIndex; i++) {
                        toMatchTokens.RemoveAt(0);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Walks both lists leftward, skipping whitespace. It returns true only when a word at
        /// index 0 of tokensToMatch matched, so a leading whitespace token or running out of ref
        /// tokens gives false.
        /// </summary>
        private static bool isMatchingAllTokensToTheLeft(List<Token> refTokens,
                List<Token> tokensToMatch, int indexInRefToStartFrom, int indexInTokensToMatch) {

            int ref_index = indexInRefToStartFrom;
            int alt_index = indexInTokensToMatch;

            while (ref_index >= 0 && alt_index >= 0) {
                TokenImpl refToken = (TokenImpl)refTokens[ref_index];
                TokenImpl altToken = (TokenImpl)tokensToMatch[alt_index];

                if (refToken.WhiteSpace) {
                    ref_index--;
                }
                else if (altToken.WhiteSpace) {
                    alt_index--;
                }
                else {
                    if (!refToken.ToString().Equals(altToken.ToString())) {
                        return false;
                    }
                    if (alt_index == 0) {
                        return true;
                    }
                    ref_index--;
                    alt_index--;
                }
            }

            return false;
        }

        private void removeRepetitionOfWordsFromTheRight(List<Token> alterTokens, int index) {

            // After the span was removed, the token at index is the one that followed it.
            int existingRightTokenIndex = findNextNonWhiteSpaceTokensFromIndexToRight(tokens, index);
            if (existingRightTokenIndex == -1) {
                return;
            }
            matchHeadRefFromIndexAndTailAlternativeAndRemoveCommonFromTokensToMatch(tokens, existingRightTokenIndex, alterTokens);
        }

        private static int findNextNonWhiteSpaceTokensFromIndexToRight(List<Token> tokens, int index) {
            int rightWordIndex = -1;
            for (int i = index; i < tokens.Count; i++) {
                if (!((TokenImpl)tokens[i]).WhiteSpace) {
                    rightWordIndex = i;
                    break;
                }
            }
            return rightWordIndex;
        }

        /// <summary>
        /// Removes the largest common sequence of tokens from toMatchTokenTokens that match
        /// refTokensTokens. refTokenTokens is non destructive. The largest sequence will be removed starting from
        /// the head of refTokenTokens. For example with refIndexFrom = 0 in the following sequence of tokens:
        /// (G H I):sentenceA B C D E F G H I B C alternativeToAdd (H A F B)
        /// The following sequence of tokens is then left:
        /// B C alternativeToAdd A F B
        /// </summary>
        /// <param name="refTokens">a list of tokens</param>
        /// <param name="refIndexFrom">an index in refTokens to start from</param>
        /// <param name="toMatchTokens">an list of words where the largest repetitions of words in refWords
        /// will be removed starting from the head</param>
        private static void matchHeadRefFromIndexAndTailAlternativeAndRemoveCommonFromTokensToMatch(List<Token> refTokens,
              int refIndexFrom, List<Token> toMatchTokens) {

            // Scans from the head for the first word equal to the right neighbour whose remaining
            // words all match the sentence. For example, with right neighbour "imagine" and
            // alternative "the plant imagine", "imagine" and the space before it are removed,
            // leaving "the plant".
            for (int i = 0; i < toMatchTokens.Count; i++) {
                TokenImpl tokenToCompareToImpl = (TokenImpl)toMatchTokens[i];
                if (!tokenToCompareToImpl.WhiteSpace && tokenToCompareToImpl.ToString().Equals(refTokens[refIndexFrom].ToString())) {
                    int altTokenToRightIndex = i;

                    if (!isMatchingAllTokensToTheRight(refTokens, toMatchTokens, refIndexFrom, altTokenToRightIndex))
                        continue;

                    int numToremoveRight = toMatchTokens.Count - altTokenToRightIndex;

                    for (int j = 0; j < numToremoveRight; j++) {
                        toMatchTokens.RemoveAt(altTokenToRightIndex);
                    }

                    for (int j = altTokenToRightIndex - 1; j >= 0; j--) {

                        if (!((TokenImpl)toMatchTokens[j]).WhiteSpace) {
                            break;
                        }
                        toMatchTokens.RemoveAt(j);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Returns true only when the last token of tokensToMatch is a word that matched, so a
        /// trailing whitespace token gives false.
        /// </summary>
        private static bool isMatchingAllTokensToTheRight(List<Token> refTokens,
                List<Token> tokensToMatch, int indexInRefToStartFrom, int indexInTokensToMatch) {

            int ref_index = indexInRefToStartFrom;
            int alt_index = indexInTokensToMatch;

            while (ref_index < refTokens.Count && alt_index < tokensToMatch.Count) {
                TokenImpl refToken = (TokenImpl)refTokens[ref_index];
                TokenImpl altToken = (TokenImpl)tokensToMatch[alt_index];

                if (refToken.WhiteSpace) {
                    ref_index++;
                }
                else if (altToken.WhiteSpace) {
                    alt_index++;
                }
                else {
                    if (!refToken.ToString().Equals(altToken.ToString())) {
                        return false;
                    }
                    if (alt_index == tokensToMatch.Count - 1) {
                        return true;
                    }
                    ref_index++;
                    alt_index++;
                }
            }

            return false;
        }

        /// <summary>
        /// Diffs newSentence against the current text. Tokens touching the changed span are
        /// dropped, the new text is added as dirty TEXT tokens, and then adjacent words are joined
        /// and whitespace runs merged.
        /// </summary>
        public virtual  void updateSentence(String newSentence, int cursorPos) {

            if (newSentence == null) {
                throw new ArgumentException("The new sentence in updateSentence is null");
            }
            if (cursorPos < 0 || cursorPos > newSentence.Length) {
                throw new IndexOutOfRangeException("The provided cursor position is not within the new sentence boundaries.");
            }

            dictationResultImpl.sentenceIsBeingModified(this);

            /*
	         * The following are the steps taken to update the token associated with a sentence.
	         * Scenario: New sentence has been added or modified from the old sentence.
	         * Step 1 - Find the Strings that have been added to or removed from the Sentence.
	         * Step 2 - Remove Tokens based on the Strings that have been removed or modified.
	         * Step 3 - Add Tokens based on the Strings that have been added in or modified
	         */

            //removing extra and added parts
            updateSentenceRemoveExtraParts(newSentence);
            // Diffs again against the text left after removal. The inserted text therefore also
            // restores any parts of removed tokens that lay outside the change. For example,
            // "hello world" to "hello wxrld" removes "world" and then inserts "wxrld" after the
            // space.
            updateSentenceAddExtraParts(newSentence);

            mergeTokensIfNoWhiteSpaceSeparation();
            mergeWhiteSpacesTokens();


            /* if no tokens left then remove this sentence from the list */
            if (this.tokens.Count == 0) {
                dictationResultImpl.removeAllOtherSentenceExcept(this); //doesn't remove this sentence, needs to be explicitely added
            }
            // If modifying sentence set the confidence score to max.
            this.confidence = System.Double.MaxValue;
        }

        /// <summary>
        /// If multiple successive white space tokens are present remove all but the first one and appends its string representation
        /// to the first one. e.g.: ["white space "]["" ]["" ]["" ]["white space "] becomes ["white space "         ]
        /// </summary>
        private void mergeWhiteSpacesTokens() {

            // Whitespace tokens that follow another whitespace token are appended to it and
            // removed. For example, [" "]["\t"]["a"] becomes [" \t"]["a"].
            for (int i = 0; i < tokens.Count; i++) {
                TokenImpl token = (TokenImpl)tokens[i];
                if (token.WhiteSpace) {
                    i++;
                    while (i < tokens.Count && ((TokenImpl)tokens[i]).WhiteSpace) {
                        token.append(((TokenImpl)tokens[i]).ToString());
                        tokens.RemoveAt(i);
                    }
                }
            }
        }
        private void updateSentenceRemoveExtraParts(String newSentence) {

            String refToCompare = ToString();

            // finds the index in both sentences where newSentence and curSentence differs
            int indexChangeBeginRef = findIndexRefBeginStringChanges(newSentence, refToCompare);

            // gets the index at which newSentence and curSentence are still the same
            // once the index of the index has been passed in the strings.
            int indexCompleteRef = findIndexRefEndStringChange(newSentence, refToCompare, indexChangeBeginRef);

            int indexTokenEnd = 0;

            for (int i = 0; i < tokens.Count; i++) {

                TokenImpl token = getToken(i);
                int indexTokenBegin = indexTokenEnd;
                indexTokenEnd += token.ToString().Length;

                bool changesWithinToken = isChangesWithinToken(indexChangeBeginRef, indexCompleteRef, indexTokenBegin, indexTokenEnd);
                bool changesOverlapToken = isChangesOverlapingToken(indexChangeBeginRef, indexCompleteRef, indexTokenBegin, indexTokenEnd);
                bool tokenBeginOverlapsChangeEnd = isBeginTokenRegionOverlapingEndOfChangeRegion(indexChangeBeginRef, indexCompleteRef, indexTokenBegin,
                        indexTokenEnd);
                bool tokenEndOverlapsChangeBegin = isEndTokenRegionOverlapingBeginningOfChangeRegion(indexChangeBeginRef, indexCompleteRef,
                        indexTokenBegin, indexTokenEnd);

                // Between them the four tests cover every token that strictly overlaps the change
                // span, since each pairs one ordering of the begins with one ordering of the ends.
                // A pure insertion, where begin equals end, removes only a token that strictly
                // contains that point.
                if (changesWithinToken || changesOverlapToken || tokenBeginOverlapsChangeEnd || tokenEndOverlapsChangeBegin) {
                    this.tokens.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Determines if the text identified by indexChange region is whitin the token.
        /// </summary>
        /// <param name="indexChangeBegin">The first index of the text change.</param>
        /// <param name="indexChangeEnd">The last index of the text change.</param>
        /// <param name="indexTokenBegin">The index of the begin of the token.</param>
        /// <param name="indexTokenEnd">The last index of the token.</param>
        /// <returns>true if the text identified by indexChange is whitin the token.</returns>
        private bool isChangesWithinToken(int indexChangeBegin, int indexChangeEnd, int indexTokenBegin, int indexTokenEnd) {

            if ((indexTokenBegin <= indexChangeBegin) && (indexTokenBegin < indexChangeEnd) && (indexTokenEnd > indexChangeBegin)
                    && !(indexTokenEnd < indexChangeEnd)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the text identified by indexChange region overlapes the token.
        /// i.e. the text identified is longer than the token.
        /// </summary>
        /// <param name="indexChangeBegin">The first index of the text change.</param>
        /// <param name="indexChangeEnd">The last index of the text change.</param>
        /// <param name="indexTokenBegin">The index of the begin of the token.</param>
        /// <param name="indexTokenEnd">The last index of the token.</param>
        /// <returns>true if the text identified by indexChange is overlapes the token.</returns>
        private bool isChangesOverlapingToken(int indexChangeBegin, int indexChangeEnd, int indexTokenBegin, int indexTokenEnd) {

            if ((indexTokenBegin >= indexChangeBegin) && (indexTokenBegin < indexChangeEnd) && (indexTokenEnd > indexChangeBegin)
                    && !(indexTokenEnd > indexChangeEnd)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the text identified by indexChange region overlapes the token.
        /// i.e. the text identified is longer than the token.
        /// </summary>
        /// <param name="indexChangeBegin">The first index of the text change.</param>
        /// <param name="indexChangeEnd">The last index of the text change.</param>
        /// <param name="indexTokenBegin">The index of the begin of the token.</param>
        /// <param name="indexTokenEnd">The last index of the token.</param>
        /// <returns>true if the text identified by indexChange is overlapes the token.</returns>
        private bool isBeginTokenRegionOverlapingEndOfChangeRegion(int indexChangeBegin, int indexChangeEnd, int indexTokenBegin,
                int indexTokenEnd) {

            if ((indexTokenBegin <= indexChangeBegin) && (indexTokenEnd > indexChangeBegin) && (indexTokenBegin < indexChangeEnd)
                    && !(indexTokenEnd > indexChangeEnd)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the text identified by indexChange region is overlaped by the token.
        /// i.e. the text identified is shorter than the token.
        /// </summary>
        /// <param name="indexChangeBegin">The first index of the text change.</param>
        /// <param name="indexChangeEnd">The last index of the text change.</param>
        /// <param name="indexTokenBegin">The index of the begin of the token.</param>
        /// <param name="indexTokenEnd">The last index of the token.</param>
        /// <returns>true if the text identified by indexChange is overlaped by the token.</returns>
        private bool isEndTokenRegionOverlapingBeginningOfChangeRegion(int indexChangeBegin, int indexChangeEnd, int indexTokenBegin,
                int indexTokenEnd) {

            if ((indexTokenBegin >= indexChangeBegin) && (indexTokenEnd > indexChangeBegin) && (indexTokenBegin < indexChangeEnd)
                    && !(indexTokenEnd < indexChangeEnd)) {
                return true;
            }

            return false;
        }

        private void updateSentenceAddExtraParts(String newSentence) {

            String reference = ToString();

            int length = reference.Length;
            int refIndexStart = findIndexRefBeginStringChanges(newSentence, reference);
            int refIndexEnd = findIndexRefEndStringChange(newSentence, reference, refIndexStart);
            // Where the common suffix begins in newSentence. The text between the common prefix
            // and this index is what gets inserted; when characters were only deleted, it is empty
            // and nothing is added.
            int newSentenceIndex = newSentence.Length - (length - refIndexEnd);

            // insert tokens where string is changed
            // refIndexStart is less than the length of the current sentence and newSentence indexed is less than
            // the length of newSentence and newSentenceIndex is greater than refIndexStart.
            if (refIndexStart < newSentence.Length && newSentenceIndex <= newSentence.Length && newSentenceIndex > refIndexStart) {

                String changedText = newSentence.Substring(refIndexStart, newSentenceIndex - refIndexStart);

                int index = 0;

                // Runs to Count + 1 so text can also go after the last token. It inserts at the
                // first token boundary at or after refIndexStart, and the new tokens take the end
                // time of the token before as a zero-length timing.
                for (int tokenIndex = 0; tokenIndex < tokens.Count + 1; tokenIndex++) {

                    if (index >= refIndexStart) {
                        // fix timings
                        long timings = 0;
                        if (tokenIndex != 0) {
                            timings = getToken(tokenIndex - 1).EndTime;
                        }

                        List<String> tokenized = getTokenizedChanges(changedText);
                        for (int i = 0; i < tokenized.Count; i++) {
                            TokenImpl tokenImpl = new TokenImpl(tokenized[i], timings, timings, System.Double.MaxValue, TokenType.TEXT_TOKEN);
                            tokenImpl.setDirtyBit();
                            tokens.Insert(tokenIndex + i, tokenImpl);
                        }
                        return;
                    }
                    else {

                        index = index + getToken(tokenIndex).ToString().Length;
                    }
                }
            }
        }

        private List<String> getTokenizedChanges(String changesStr) {

            List<String> tokenized = new List<String>();

            /*
             * loop that goes through a newly changed string and separates by a
             * space to make tokens such that "hello world" will result in a 2
             * tokens "hello" and "world"
             */
            int beginIndex = 0;
            bool previousWasWS = true;
            for (int i = 0; i < changesStr.Length; i++) {

                char c = changesStr[i];
                bool isWS = isWhiteSpace(c);

                // this takes the content preceeding leading spaces and coverts
                // it into a token
                if (isWS) {
                    if (previousWasWS) {
                        continue;
                    }
                }
                else {
                    if (!previousWasWS) {
                        continue;
                    }
                }

                previousWasWS = isWS;
                // Each boundary between a whitespace run and a word closes a piece. A leading word
                // therefore first yields an empty piece: "hello world" gives ["", "hello", " ",
                // "world"], and "" gives [""]. The empty pieces are dropped later when tokens are
                // merged.
                String substr = changesStr.Substring(beginIndex, i - beginIndex);
                beginIndex = i;

                tokenized.Add(substr);
            }

            // last string add it
            tokenized.Add(changesStr.Substring(beginIndex, changesStr.Length - beginIndex));

            return tokenized;
        }

        private bool isWhiteSpace(char c) {

            // Space, Tabs, Carriage return and line feed are the only chr considered
            // white space.
            if (c == ' ' || c == '\t' || c == '\n' || c == '\r') {
                return true;
            }
            return false;
        }
        private int findIndexRefBeginStringChanges(String newSentence, String ref_) {

            int minLength = Math.Min(newSentence.Length, ref_.Length);
            int indexRefStrStart = minLength;

            for (int i = 0; i < minLength; i++) {
                char change = newSentence[i];
                char reference = ref_[i];

                if (change != reference) {
                    // Without a difference the result is the shorter length. For example, "abc"
                    // against "abcd" gives 3.
                    indexRefStrStart = i;
                    break;
                }
            }
            return indexRefStrStart;
        }

        private int findIndexRefEndStringChange(String newSentence, String ref_, int indexBeginChange) {

            int refLength = ref_.Length;
            int minLength = Math.Min(refLength - indexBeginChange, newSentence.Length - indexBeginChange);
            for (int i = 0; i < minLength; i++) {
                char change = newSentence[newSentence.Length - 1 - i];
                char reference = ref_[refLength - 1 - i];

                if (change != reference) {
                    // The result is the exclusive end of the change in ref_. It never falls below
                    // indexBeginChange, so the common prefix and suffix cannot overlap. For
                    // example, ref "abcd" and new "abxcd" with begin 2 give 2, an empty span,
                    // which means a pure insertion.
                    return refLength - i;
                }
            }
            return refLength - minLength;
        }

        /// <summary>
        /// In case 2 tokens are side by side without any whitespace separator, and they are both the same type, replace those 2 tokens
        /// by one token.
        /// Does nothing if sentence has less than 2 tokens
        /// e.g.: ["white space"] [" "] ["and"] ["no space"] will generate the following transformation
        /// ["white space"] [" "] ["and no space"]
        /// </summary>
        private void mergeTokensIfNoWhiteSpaceSeparation() {

            // Joins adjacent non-whitespace tokens into one. For example, ["a"]["b"][" "]["c"]
            // becomes ["ab"][" "]["c"].
            if (this.tokens.Count < 2) {
                return;
            }

            TokenImpl prevToken = null;
            for (int i = 0; i < tokens.Count; i++) {

                TokenImpl token = getToken(i);
                // Removes the empty tokens left by the tokenizer. With fewer than two tokens this
                // is never reached, so a lone empty token stays.
                if (token.Word.Length == 0) {
                    tokens.RemoveAt(i);
                    i--;
                    continue;
                }
                if (token.WhiteSpace) {
                    prevToken = null;
                    continue;
                }
                if (prevToken == null) {
                    prevToken = token;
                    continue;
                }

                TokenImpl mergedToken = mergeTokens(prevToken, token);
                prevToken = mergedToken;

                // Both tokens are replaced by the merged one at i - 1, and i-- makes the next pass
                // look at the token after it, so a run of three or more words collapses into one.
                tokens.RemoveAt(i - 1);
                tokens.RemoveAt(i - 1);
                tokens.Insert(i - 1, mergedToken);
                i--;
                continue;
            }
        }

        private TokenImpl mergeTokens(TokenImpl prevToken, TokenImpl token) {
            // TEXT wins over VOICE. The merged token spans from the first start to the last end
            // and gets maximum confidence.
            TokenType type = (prevToken.GetTokenType() == TokenType.TEXT_TOKEN
                    || token.GetTokenType() == TokenType.TEXT_TOKEN) ? TokenType.TEXT_TOKEN : TokenType.VOICE_TOKEN;
            TokenImpl mergedToken = new TokenImpl(prevToken.Word + token.Word, prevToken.StartTime, token.EndTime,
                    System.Double.MaxValue, type);
            mergedToken.setDirtyBit();
            return mergedToken;
        }

        public virtual void updateSentence(Sentence newSentence, int cursorPos) {

            updateSentence(newSentence, cursorPos, cursorPos);
        }

        /// <summary>
        /// Replaces the selection with newSentence. Both sentences are promoted to the top of their
        /// own results, the selection is turned into a time span, and the two whole results are
        /// then merged index by index.
        /// </summary>
        public virtual  void updateSentence(Sentence newSentence, int beginCursorPos, int endCursorPos) {

            if (newSentence == null) {
                throw new ArgumentException("The new sentence in updateSentence is null");
            }

            int length = ToString().Length;
            if (beginCursorPos < 0 || beginCursorPos > length || endCursorPos < 0 || endCursorPos > length) {
                throw new IndexOutOfRangeException("The provided cursor position is not within the sentence boundaries.");
            }
            if (beginCursorPos > endCursorPos) {
                throw new ArgumentException("The provided begin cursor selection is greater than the end cursor selection.");
            }

            SentenceImpl sentenceImpl = (SentenceImpl)newSentence;

            /*
	         * dictationResultImpl.mergeDictationResult() merges therefore newSentence is the input
	         * The curSentence is (This) is the editCorrectSentence
	         */

            promoteToBestSentenceInDictationResult();
            sentenceImpl.promoteToBestSentenceInDictationResult();

            // An empty replacement still leaves both sentences promoted.
            if (newSentence.ToString().Length == 0) {
                return;
            }

            // Get the Tokens for the cursor position
            List<Token> regionTokens = getTokenForRegion(beginCursorPos, endCursorPos);
            long timingsBegin;
            long timingsEnd;
            // Empty selection on a token boundary. The selection becomes a zero-length time point:
            // the first token's start at position 0, the last token's end at the end of the text,
            // otherwise the span of the token covering both neighbouring characters or the start
            // of the token after.
            if (regionTokens.Count == 0) {
                if (beginCursorPos == 0) {
                    if (this.tokens.Count == 0) {
                        timingsBegin = 0; timingsEnd = timingsBegin;
                    }
                    else {
                        regionTokens = getTokenForRegion(0, 1);
                        TokenImpl firstToken = (TokenImpl)regionTokens[0];
                        timingsBegin = firstToken.StartTime; timingsEnd = timingsBegin;
                    }
                }
                else if (beginCursorPos == length) {
                    regionTokens = getTokenForRegion(length - 1, length);
                    TokenImpl lastToken = (TokenImpl)regionTokens[0];
                    timingsBegin = lastToken.EndTime; timingsEnd = timingsBegin;
                }
                else {
                    regionTokens = getTokenForRegion(beginCursorPos - 1, beginCursorPos + 1);
                    TokenImpl preToken = (TokenImpl)regionTokens[0];
                    TokenImpl postToken = (TokenImpl)regionTokens[regionTokens.Count - 1];
                    if (preToken == postToken) {
                        timingsBegin = preToken.StartTime; timingsEnd = preToken.EndTime;
                    }
                    else {
                        timingsBegin = postToken.StartTime; timingsEnd = timingsBegin;
                    }
                }
            }
            else {
                TokenImpl tokenImplStart = (TokenImpl)regionTokens[0];
                TokenImpl tokenImplEnd = (TokenImpl)regionTokens[regionTokens.Count - 1];
                timingsBegin = tokenImplStart.StartTime;
                timingsEnd = tokenImplEnd.EndTime;
            }

            // The shift equals the new sentence's duration minus the selection's. For example, a
            // selection spanning 100 to 300 replaced by a sentence spanning 0 to 500 moves later
            // tokens by 300.
            long timings = timingsEnd - timingsBegin;

            long newSentenceTimings = ((TokenImpl)sentenceImpl.tokens[sentenceImpl.tokens.Count - 1]).EndTime - ((TokenImpl)sentenceImpl.tokens[0]).StartTime;
            long timeShift = newSentenceTimings - timings;

            // merge the updated sentence
            dictationResultImpl.mergeDictationResult(sentenceImpl.dictationResultImpl, timingsBegin, timingsEnd,
                    timeShift);
        }

        /// <summary>
        /// This function is used by the DictationResult.updateSentence function.
        /// 
        ///     Inserts this sentence inside the provided selection e.g. if (timingBegin = 100) and (timingEnd = 300), this
        ///     function will assume that you want to completely replace all tokens or mid-tokens
        ///     within 100 and 300.
        /// </summary>
        /// <param name="sentenceToInsert">The sentence to insert</param>
        /// <param name="timingBegin">The timings inside which the old tokens will be removed</param>
        /// <param name="timingEnd">The timings inside which the old tokens will be removed</param>
        /// <param name="timeShiftThisSentence">The amount of time in which the timings of this sentence needs to be offset
        /// so it doesn't overlap with the newly inserted sentence</param>
        internal virtual void insertSentenceWithinTimings(SentenceImpl sentenceToInsert, long timingBegin, long timingEnd, long timeShiftThisSentence) {

            if (timingBegin < 0 || timingEnd < 0) {
                throw new ArgumentException("Timings cannot be negative");
            }
            if (timingBegin > timingEnd) {
                throw new ArgumentException("The timings are corrupted, the timingEnd is greater than the timingBegin");
            }

            if (tokens.Count == 0) {
                if (sentenceToInsert != null) {
                    // The list itself is taken over, not copied, and it is not retimed.
                    this.tokens = sentenceToInsert.tokens;
                }
                return;
            }

            // Merged first so that each gap is a single whitespace token when the span is cut out.
            mergeWhiteSpacesTokens();

            List<Token> tokensInTimeSpace = getTokensOverlappingTimespace(timingBegin, timingEnd);
            if (tokensInTimeSpace.Count != 0) {
                for (int i = 0; i < tokensInTimeSpace.Count; i++) {
                    tokens.Remove(tokensInTimeSpace[i]);
                }
            }

            removeConsecutiveWhiteSpace();
            // Shifted before insertion, so only the surviving tokens at or after timingBegin move
            // and the inserted tokens do not.
            shiftTimingsStartingAtTiming(timingBegin, timeShiftThisSentence);

            int insertionIndex = findTokenStartTimeThatFollowThisTiming(timingBegin);

            if (insertionIndex == -1) {
                insertionIndex = tokens.Count;
            }

            if (sentenceToInsert != null && sentenceToInsert.tokens.Count != 0) {
                // Moves the inserted tokens by timingBegin from index 0, so a sentence timed from
                // 0 lands at the start of the span.
                sentenceToInsert.shiftTimingsStartingAtToken(timingBegin, 0);
                insertSentenceAtIndex(insertionIndex, sentenceToInsert);
            }

            mergeWhiteSpacesTokens();
        }

        /// <summary>
        /// The shift amount comes first, then the index to start from.
        /// </summary>
        internal virtual void shiftTimingsStartingAtToken(long timeShift, int tokenIndex) {

            for (int i = tokenIndex; i < tokens.Count; i++) {
                TokenImpl tokenImpl = getToken(i);
                tokenImpl.StartTime = tokenImpl.StartTime + timeShift;
                tokenImpl.EndTime = tokenImpl.EndTime + timeShift;
            }
        }

        private void shiftTimingsStartingAtTiming(long timeWhereToStart, long timeShift) {

            int tokenIndexWhereToStart = findTokenStartTimeThatFollowThisTiming(timeWhereToStart);
            if (tokenIndexWhereToStart == -1) {
                return;
            }

            shiftTimingsStartingAtToken(timeShift, tokenIndexWhereToStart);
        }

        private void removeConsecutiveWhiteSpace() {

            bool previousWasWhiteSpace = false;
            for (int i = 0; i < tokens.Count; i++) {
                TokenImpl token = getToken(i);
                if (token.WhiteSpace) {
                    if (previousWasWhiteSpace) {
                        tokens.RemoveAt(i);
                        i--;
                        continue;
                    }
                    previousWasWhiteSpace = true;
                    continue;
                }
                previousWasWhiteSpace = false;
            }
        }

        /// <summary>
        /// Whitespace tokens are ignored. Returns -1 when no word starts at or after timingBegin.
        /// </summary>
        private int findTokenStartTimeThatFollowThisTiming(long timingBegin) {

            int foundAtTokenIndex = -1;
            for (int i = 0; i < tokens.Count; i++) {
                TokenImpl tokenImpl = getToken(i);
                if (tokenImpl.StartTime >= timingBegin && !tokenImpl.WhiteSpace) {
                    foundAtTokenIndex = i;
                    break;
                }
            }
            return foundAtTokenIndex;
        }

        private void insertSentenceAtIndex(int index, SentenceImpl sentenceToInsert) {

            // Adds a space on each side only where an inserted word would touch an existing word.
            if ((index != tokens.Count) && !getToken(index).WhiteSpace) {
                insertWhiteSpaceAtIndex(index);
            }

            for (int i = sentenceToInsert.tokens.Count - 1; i >= 0; i--) {
                tokens.Insert(index, sentenceToInsert.tokens[i]);
            }

            if ((index != 0) && !getToken(index).WhiteSpace && !getToken(index - 1).WhiteSpace) {
                insertWhiteSpaceAtIndex(index);
            }
        }

        private void promoteToBestSentenceInDictationResult() {
            dictationResultImpl.promoteSentenceToTop(this);
        }

        /// <summary>
        /// Puts a " " before every token but the first, which keeps words and whitespace
        /// alternating.
        /// </summary>
        public virtual void appendTokenToSentence(TokenImpl token) {

            if (this.tokens.Count != 0) {
                appendWhiteSpace();
            }

            this.tokens.Add(token);
        }

        private void appendWhiteSpace() {
            insertWhiteSpaceAtIndex(this.tokens.Count);
        }

        /// <summary>
        /// The space gets a zero-length timing taken from its neighbour: the previous token's end
        /// when appended, otherwise the start of the token at index.
        /// </summary>
        private void insertWhiteSpaceAtIndex(int index) {

            long timings;
            if (tokens.Count == 0) {
                timings = 0;
            }
            else if (index == tokens.Count) {
                timings = getToken(index - 1).EndTime;
            }
            else {
                timings = getToken(index).StartTime;
            }

            TokenImpl tokenImpl = new TokenImpl(" ", timings, timings, 0.0d);
            tokenImpl.setDirtyBit();
            tokens.Insert(index, tokenImpl);
        }

        internal virtual AlternativeImpl getAlternativeByTimings(long startTime, long endTime) {

            return new AlternativeImpl(getTokensOverlappingTimespace(startTime, endTime));
        }

        /// <summary>
        /// Strict overlap: a token ending exactly at startTime or starting exactly at endTime is
        /// left out. For example, for 100 to 300, tokens 0-100, 100-200, 200-300 and 300-400 yield
        /// only the middle two. The early break relies on start times being in order.
        /// </summary>
        private List<Token> getTokensOverlappingTimespace(long startTime, long endTime) {

            List<Token> tokensInTimespace = new List<Token>();
            for (int i = 0; i < tokens.Count; i++) {
                TokenImpl tokenImpl = getToken(i);
                long tokenStart = tokenImpl.StartTime;
                long tokenEnd = tokenImpl.EndTime;
                if (tokenStart < endTime && tokenEnd > startTime) {
                    tokensInTimespace.Add(tokenImpl);
                }
                else if (tokenStart > endTime) {
                    break;
                }
            }

            /* remove whitespace at beginning and end */
            if (tokensInTimespace.Count > 0 && ((TokenImpl)tokensInTimespace[0]).WhiteSpace) {
                // Only one whitespace token is trimmed at each end.
                tokensInTimespace.RemoveAt(0);
            }
            if (tokensInTimespace.Count > 0 && ((TokenImpl)tokensInTimespace[tokensInTimespace.Count - 1]).WhiteSpace) {
                tokensInTimespace.RemoveAt(tokensInTimespace.Count - 1);
            }
            return tokensInTimespace;
        }

        public virtual void setConfidenceScore(double confidence) {
            this.confidence = confidence;
        }

        public virtual double getConfidenceScore() {
            return this.confidence;
        }


        /// <summary>
        /// Parent and confidence are shared, and the copy starts with the modified flag cleared.
        /// </summary>
        internal virtual Sentence copySentence() {
            SentenceImpl copy = new SentenceImpl();

            copy.dictationResultImpl = dictationResultImpl;
            copy.confidence = confidence;
            copyTokensIn(copy);

            return copy;
        }

        private void copyTokensIn(SentenceImpl copy) {
            for (int i = 0; i < tokens.Count; i++) {
                copy.tokens.Add(getToken(i).copy());
            }
        }

        internal virtual bool hasBeenModified() {
            return hasBeenModifiedFlag;
        }

        internal virtual void setDirtyBit() {
            hasBeenModifiedFlag = true;
        }

        public override String ToString() {
            if (tokens.Count == 0) {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++) {
                sb.Append(getToken(i).ToString());
            }
            return sb.ToString();
        }

        private TokenImpl getToken(int index) {
            return (TokenImpl)tokens[index];
        }

        //  Get the total number of words in this sentence
        public virtual int size() {
            int numTokens = tokens.Count;
            if (numTokens == 0) {
                return 0;
            }
            // Assumes word and whitespace tokens alternate. For example, ["a"][" "]["b"] gives (3
            // - 0 + 1) / 2 = 2, and [" "]["a"][" "] gives (3 - 1 + 0) / 2 = 1.
            return (numTokens - (getToken(0).WhiteSpace ? 1 : 0) + (getToken(numTokens - 1).WhiteSpace ? 0 : 1)) / 2;
        }

        // Get the token at the given index
        public virtual Token tokenAt(int index) {
            int leadOffset = 0;
            if (tokens.Count != 0) {
                leadOffset = getToken(0).WhiteSpace ? 1 : 0;
            }
            
            // Word index maps to token index 2 * index plus one when the sentence starts with
            // whitespace. For example, in [" "]["a"][" "]["b"], word 1 is token 3.
            int tokenIndex = index * 2 + leadOffset;
            TokenImpl tok = getToken(tokenIndex);

            int trailing = 0;
            if ((tokenIndex + 1 < tokens.Count) && getToken(tokenIndex + 1).WhiteSpace)
                trailing = getToken(tokenIndex + 1).ToString().Length;
            tok.setTrailingSpaces(trailing);

            int leading = 0;
            if ((tokenIndex != 0) && getToken(tokenIndex - 1).WhiteSpace)
                leading = getToken(tokenIndex - 1).ToString().Length;
            tok.setLeadingSpaces(leading);

            return tok;
        }

        /// <summary>
        /// Returns the tokens from the one containing cursorPosBegin through the first one ending
        /// at or after cursorPosEnd. For example, "hi there" with 2 and 4 gives [" "]["there"].
        /// </summary>
        private List<Token> getTokenForRegion(int cursorPosBegin, int cursorPosEnd) {
            List<Token> ret = new List<Token>();

            int textLength = ToString().Length; // get total size of the all the tokens

            int total = 0;

            int firstIndex = -1;
            int lastIndex = -1;

            // navigate the tokens sequentially, until find the first one
            for (int i = 0; i < tokens.Count; i++) {

                // An empty selection on a token boundary yields no tokens; at the very end of the
                // text the result is empty as well, because no first token is found.
                if ((cursorPosBegin == total) && (cursorPosEnd == total)) { // special case: an empty selection on the token
                        // corner
                    return ret;
                }

                // get next token
                total += getToken(i).Word.Length;

                if ((firstIndex == -1) && (cursorPosBegin < total)) {
                    firstIndex = i;
                }

                if ((firstIndex != -1) && (lastIndex == -1) && (cursorPosEnd <= total)) {
                    lastIndex = i;
                    // don't break because there might several tokens with the same length
                }
            }

            // special handling for region that is selected to the end, the last letter might be a token, like "Hi"
            if ((lastIndex == -1) && (cursorPosEnd == textLength)) {
                lastIndex = tokens.Count - 1;
            }


            if ((firstIndex != -1) && (lastIndex != -1)) {
                for (int i = firstIndex; i <= lastIndex; i++) {
                    ret.Add(getToken(i));
                }
            }
            // else: one of the index wasn't found, it might be out of bounds.

            return ret;
        }



        /// <summary>
        /// Replaces each occurence of "\n" and "\r\n" with Environment.NewLine
        /// </summary>
        internal virtual void replaceAllNewLineBySystemNewLine() {
            for (int i = 0; i < tokens.Count; i++) {
                TokenImpl token = getToken(i);
                // when the caller specifies "\n" we still need to replace that with the system line separator
                String origWord = token.Word;
                // "\r\n" is reduced to "\n" first so it is not doubled. For example, "\r\n" does
                // not become "\r\r\n" where the system newline is "\r\n".
                String newWord = origWord.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                token.Word = newWord;
            }
        }
    }
}
