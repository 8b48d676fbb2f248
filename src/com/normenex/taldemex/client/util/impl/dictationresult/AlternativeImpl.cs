/*
 * Holds one alternative wording as an ordered list of tokens, optionally linked through
 * ParentTokens to the sentence tokens it would replace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult {
	public class AlternativeImpl : Alternative {
		private List<Token> tokenList;
		private List<Token> parentTokens;

        public virtual List<Token> ParentTokens
        {
            get { return parentTokens; }
            set { parentTokens = value; }
        }
		
        public virtual List<Token> Tokens
        {
            get { return tokenList; }
        }

		public AlternativeImpl() {
			this.tokenList = new List<Token>();
		}

		public AlternativeImpl(List<Token> tokens) {
			// Keeps the caller's list itself, so later addToken calls and outside changes to that
			// list are seen by both.
			this.tokenList = tokens;
		}

		public override String ToString() {
			if (tokenList.Count == 0) {
				return "";
			}
			StringBuilder tokensSB = new StringBuilder("");

			// Tokens are joined with no separator, so tokens "a" and "b" give "ab"; any spacing
			// must already be inside the token text.
			for (int i = 0; i < tokenList.Count; i++) {
                tokensSB.Append(tokenList[i]);
			}
			return tokensSB.ToString();
		}

		public virtual int size() {
			return tokenList.Count;
		}
		
		public virtual void addToken(TokenImpl token) {
			tokenList.Add(token);
		}
		
		public virtual String wordAt(int index) {
			// Every token must be a TokenImpl, or this cast throws InvalidCastException.
			TokenImpl token = (TokenImpl)tokenList[index];
			return token.ToString();
		}
	}
}
