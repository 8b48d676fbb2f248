/*
 * Represents one recognised word with its start and end times, confidence and token type. The
 * constructor strips spacing markers embedded in the word into the no-space-before and
 * no-space-after flags. It also marks words made only of blanks as whitespace rather than original
 * data. setDirtyBit, the leading and trailing space counts and copy let callers edit tokens, and
 * copy carries over every flag.
 */
using System;
using com.normenex.taldemex.client.util.dictationresult;


namespace com.normenex.taldemex.client.util.impl.dictationresult {
	public class TokenImpl : Token {
		
		/// <summary>
		/// Marker text that may be embedded in a recognised word; its presence sets the matching
		/// no-space flag and the marker is cut out of the word.
		/// </summary>
		private const String NO_SPACE_BEFORE = "\\*no-space-before";
		private const String NO_SPACE_AFTER = "\\*no-space-after";

        private String word;
        private long startTime, endTime;
        private double confidence;
        private bool isOriginalData = true, isWhiteSpace = false;
		private int leadingSpaces, trailingSpaces;
		private TokenType type;
		private bool noSpaceBeforeToken = false, noSpaceAfterToken = false;
		
		public TokenImpl(String word, long startTime, long endTime, double confidence, TokenType type) {
			this.type = type;
			this.word = word;
			this.startTime = startTime;
			this.endTime = endTime;
			this.confidence = confidence;
			// The word must be non-null, since IndexOf is called on it. Only the first occurrence
			// of each marker is removed: "hello\*no-space-after" becomes "hello" with
			// hasSpaceAfter false, and a marker in mid-word is spliced out, so
			// "a\*no-space-beforeb" gives "ab".
			if (this.word.IndexOf(NO_SPACE_BEFORE) != -1) {
				noSpaceBeforeToken = true;
				int index = this.word.IndexOf(NO_SPACE_BEFORE);
				if (index + NO_SPACE_BEFORE.Length == this.word.Length) {
					this.word = this.word.Substring(0, index);
				} else {
					this.word = this.word.Substring(0, index) + this.word.Substring(index + NO_SPACE_BEFORE.Length);
				}
			}
			if (this.word.IndexOf(NO_SPACE_AFTER) != -1) {
				noSpaceAfterToken = true;
				int index = this.word.IndexOf(NO_SPACE_AFTER);
				if (index + NO_SPACE_AFTER.Length == this.word.Length) {
					this.word = this.word.Substring(0, index);
				} else {
					this.word = this.word.Substring(0, index) + this.word.Substring(index + NO_SPACE_AFTER.Length);
				}
			}
			// A non-empty word made only of whitespace counts as a whitespace token and not as
			// original data; an empty word counts as neither.
			if (this.word.Length != 0 && this.word.Trim().Length == 0) {
				isOriginalData = false;
				isWhiteSpace = true;
			}
		}
		
		public TokenImpl(String word, long startTime, long endTime, double confidence) : 
			this(word, startTime, endTime, confidence, TokenType.VOICE_TOKEN) {
			
		}

        public virtual String Word
        {
            get
            {
                return word;
            }

            set
            {
                this.word = value;
            }
        }

        public virtual long StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                this.startTime = value;
            }
        }

        public virtual long EndTime
        {
            get
            {
                return endTime;
            }

            set
            {
                this.endTime = value;
            }
        }

        public virtual double ConfidenceScore
        {
            get
            {
                return confidence;
            }

            set
            {
                this.confidence = value;
            }
        }

        public virtual bool OriginalData
        {
            get
            {
                return isOriginalData;
            }
        }

        public virtual bool WhiteSpace
        {
            get
            {
                return isWhiteSpace;
            }
        }

        public override String ToString()
        {
            return word;
        }

        public virtual TokenImpl copy()
        {
            // The constructor re-scans the already stripped word and recomputes the whitespace
            // flag. The other flags and space counts are then copied over, so the copy matches
            // even after setDirtyBit.
            TokenImpl token = new TokenImpl(word, startTime, endTime, confidence, GetTokenType());
            token.noSpaceBeforeToken = noSpaceBeforeToken;
            token.noSpaceAfterToken = noSpaceAfterToken;
            token.isOriginalData = isOriginalData;
            token.leadingSpaces = leadingSpaces;
            token.trailingSpaces = trailingSpaces;
            return token;
        }

        public virtual void setDirtyBit()
		{
			// Clears the original-data flag; nothing in this class sets it back.
			isOriginalData = false;
		}

        public virtual void append(String word)
        {
            // Appends directly to the word without re-scanning for markers or updating the
            // whitespace flag.
            this.word += word;
        }

        public virtual void setLeadingSpaces(int leadingSpaces)
        {
            this.leadingSpaces = leadingSpaces;
        }

        public virtual int getLeadingSpaces()
        {
            return leadingSpaces;
        }

        public virtual void setTrailingSpaces(int trailingSpaces)
        {
            this.trailingSpaces = trailingSpaces;
        }

        public virtual int getTrailingSpaces()
        {
            return trailingSpaces;
        }

        public virtual TokenType GetTokenType()
        {
            return type;
        }

        public bool hasSpaceBefore() {
			return (!noSpaceBeforeToken);
		}
		
		public bool hasSpaceAfter() {
			return (!noSpaceAfterToken);
		}
		
		
	}
}
