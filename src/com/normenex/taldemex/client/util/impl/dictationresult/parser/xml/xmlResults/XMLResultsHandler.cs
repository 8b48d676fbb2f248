/*
 * Builds a dictation result from result XML through start, text and end callbacks. A stack of open
 * element names enforces the nesting result > interpretation > input and result >
 * NSS_Audio_Statistics, throwing XmlException on anything out of place. Each interpretation's
 * timing and confidence attributes are held until its input ends. The space-separated words are
 * then paired with the comma-separated timings into a sentence, which goes into a list kept in
 * descending confidence order. Children of the audio statistics element become extra-information
 * entries.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.xmlResults {

	public class XMLResultsHandler : XMLParserHandler {
		public const String ELEM_RESULT ="result";
		public const String ELEM_INPUT = "input";
		public const String ELEM_INTERPRETATION = "interpretation";
		public const String ELEM_AUDIO_STATS = "NSS_Audio_Statistics";
		public const String ATTR_GRAMMAR = "grammar";
		public const String ATTR_TIMING = "timing";
		public const String ATTR_CONFIDENCE = "confidence";
		public const String ATTR_WORDS_CONFIDENCE = "word_confidence";
		public const String ATTR_MODE = "mode";
		/// <summary>
		/// Input words are split on spaces, timings and word confidences on commas, and each
		/// timing's start and end on a hyphen.
		/// </summary>
		public const String SEP_COMMA = ",";
		public const String SEP_SPACE = " ";
		public const String SEP_HYPHEN = "-";
		
		/// <summary>
		/// Names of the tracked elements currently open, innermost on top; other elements are never
		/// pushed, so the nesting checks ignore them.
		/// </summary>
		private Stack<String> tokenStack = new Stack<String>();
		private List<Sentence> nbestList = new List<Sentence>();
		private Dictionary<String, String> extraInformation = new Dictionary<String, String>();
		private StringBuilder inputBuf = null;
		private StringBuilder audioStatValue = null;
		/// <summary>
		/// Values from the latest interpretation, used and cleared when the next input ends.
		/// </summary>
		private String timings = null;
		private String wordconfidences = null;
		/// <summary>
		/// Confidence of the latest interpretation; it is never reset, so each interpretation
		/// overwrites the previous value.
		/// </summary>
		private double sentenceConf = 0;

        public virtual DictationResult DictationResult
        {
            get
            {
                // The list is passed by reference and the constructor reparents its sentences and
                // rewrites their newlines, so reading this twice gives two results sharing one
                // list.
                return new DictationResultImpl(nbestList, extraInformation);
            }
        }
		
		public XMLResultsHandler() {}
		
		public void startElement(String localName, Dictionary<String, String> attributes) {
			// Unknown element names are ignored here and never pushed, yet their text is still
			// collected when they sit inside audio statistics.
			if (localName.Equals(ELEM_RESULT)) {
				startElementResult();
			} else if (localName.Equals(ELEM_INTERPRETATION)) {
				startElementInterpretation(attributes);
			} else if (localName.Equals(ELEM_INPUT)) {
				startElementInput();
			} else if (localName.Equals(ELEM_AUDIO_STATS)) {
				startElementAudioStats();
			}
		}

        private void startElementResult()
        {
            // result must be the outermost tracked element; a second or nested result throws.
            if (tokenStack.Count != 0)
            {
                throw new System.Xml.XmlException("StartElement> Found result but it is not the first token.");
            }
            tokenStack.Push(ELEM_RESULT);
        }

        private void startElementInterpretation(Dictionary<String, String> attributes)
        {
            if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_RESULT)
            {
                throw new System.Xml.XmlException("StartElement> The interpretation token was found without a result being opened before.");
            }
            tokenStack.Push(ELEM_INTERPRETATION);
            // TryGetValue leaves null when an attribute is missing; a missing word_confidence
            // gives null word confidences, so every token then gets confidence 0.
            String timingTmp; attributes.TryGetValue(ATTR_TIMING, out timingTmp);
            String confidenceTmp; attributes.TryGetValue(ATTR_CONFIDENCE, out confidenceTmp);
            String wordconfidenceTmp = "";
            if (!attributes.TryGetValue(ATTR_WORDS_CONFIDENCE, out wordconfidenceTmp)) attributes = null;

            if (timingTmp == null)
            {
                throw new System.Xml.XmlException("StartElement> There are no timings associated with this interpretation.");
            }
            else if (confidenceTmp == null)
            {
                throw new System.Xml.XmlException("StartElement> There is no confidence associated with this interpretation.");
            }
            this.timings = timingTmp;
            this.wordconfidences = wordconfidenceTmp;
            try
            {
                // Invariant culture parses "0.85" the same way on any machine locale; a malformed
                // value becomes XmlException, so the parser records it as an error.
                sentenceConf = Double.Parse(confidenceTmp, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new System.Xml.XmlException("StartElement> Could not parse the confidence: " + confidenceTmp, e);
            }
        }

        
        private void startElementInput()
        {
            if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_INTERPRETATION)
            {
                throw new System.Xml.XmlException("StartElement> The input token was found without a interpretation being opened before.");
            }
            tokenStack.Push(ELEM_INPUT);
        }
        
        private void startElementAudioStats()
        {
            if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_RESULT)
            {
                throw new System.Xml.XmlException("StartElement> The NSS_Audio_Statistics token was found without a result being opened before.");
            }
            tokenStack.Push(ELEM_AUDIO_STATS);
        }
        
        public void endElement(String localName)
        {
            // Closing a tracked element must match the top of the stack, so a result closing while
            // an interpretation is still open throws.
            if (localName.Equals(ELEM_RESULT))
            {
                if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_RESULT)
                {
                    throw new System.Xml.XmlException("End Element> The top of the stack does not contain the token result");
                }
                tokenStack.Pop();
            }
            else if (localName.Equals(ELEM_INTERPRETATION))
            {
                if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_INTERPRETATION)
                {
                    throw new System.Xml.XmlException("End Element> The top of the stack does not contain the token interpretation");
                }
                tokenStack.Pop();
            }
            else if (localName.Equals(ELEM_INPUT))
            {
                endElementInput();
                tokenStack.Pop();
            }
            else if (localName.Equals(ELEM_AUDIO_STATS))
            {
                if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_AUDIO_STATS)
                {
                    throw new System.Xml.XmlException("End Element> The top of the stack does not contain the token NSS_Audio_Statistics");
                }
                tokenStack.Pop();
            }
            else if (tokenStack.Count != 0 && tokenStack.Peek() == ELEM_AUDIO_STATS)
            {
                // Any other element closing directly inside audio statistics stores its trimmed
                // text under its own name, or an empty string if it had none, then resets the
                // buffer for the next child.
                String value = (audioStatValue == null) ? "" : audioStatValue.ToString().Trim();
                if (localName.Equals("InputAudioLength")) {
                    // InputAudioLength is also stored under the short key IAL, so its value
                    // appears under two keys.
                    extraInformation["IAL"] = value;
                }
                extraInformation[localName] = value;
                audioStatValue = null;
            }
        }
        
        private void endElementInput()
        {
            if (tokenStack.Count == 0 || tokenStack.Peek() != ELEM_INPUT)
            {
                throw new System.Xml.XmlException("End Element> The top of the stack does not contain the token interpretation");
            }
            // An input needs its interpretation's timings and some text; timings are cleared after
            // each input, so a second input in the same interpretation throws here.
            if (timings == null)
            {
                throw new System.Xml.XmlException("Did not get any timings from input");
            }
            else if (inputBuf == null)
            {
                throw new System.Xml.XmlException("Did not get any character from input");
            }

            String inputChars = inputBuf.ToString();
            // Words and timings must pair one to one; for example, input "hello world" with timing
            // "0-500,500-900" gives two tokens, while a double space adds an empty word and breaks
            // the count.
            String[] inputs = inputChars.Split(SEP_SPACE.ToCharArray());
            String[] wordTimings = timings.Split(SEP_COMMA.ToCharArray());
            String[] confidences = null;
            if (wordconfidences != null) confidences = wordconfidences.Split(SEP_COMMA.ToCharArray());
            // The per-interpretation state is cleared before the count check, so it is gone even
            // when the check throws.
            inputBuf = null;
            timings = null;
            wordconfidences = null;
            if (inputs.Length != wordTimings.Length)
            {
                throw new System.Xml.XmlException("timing(" + wordTimings.Length + ") and inputs(" + (inputs.Length) + ") information"
                        + " does not have the same number of items");
            }
            else
            {
                SentenceImpl sentence = new SentenceImpl();
                sentence.setConfidenceScore(sentenceConf);
                for (int i = 0; i < inputs.Length; i++)
                {
                    String word = inputs[i];
                    String timing = wordTimings[i];
                    String confidence = null;
                    // When word confidences are given there must be at least as many as there are
                    // words, or indexing throws IndexOutOfRangeException.
                    if (confidences != null) confidence = confidences[i];
                    TokenImpl token = parseWord(word, timing, confidence);
                    sentence.appendTokenToSentence(token);
                }
                addToNBestList(sentence);
            }
        }
        
        private TokenImpl parseWord(String tokenString, String timingString, String confidenceString)
        {
            double confidence = 0;
            // Splits "start-end" at the first hyphen, so "500-900" gives 500 and 900. A
            // FormatException from these parses propagates as it is, and a timing without a hyphen
            // makes Substring throw ArgumentOutOfRangeException.
            if (confidenceString != null) confidence = Double.Parse(confidenceString, System.Globalization.CultureInfo.InvariantCulture);
            long timingBegin = Int64.Parse(timingString.Substring(0, timingString.IndexOf(SEP_HYPHEN)));
            long timingEnd = Int64.Parse(timingString.Substring(timingString.IndexOf(SEP_HYPHEN) + 1));
            return new TokenImpl(tokenString, timingBegin, timingEnd, confidence);
        }
        
        private void addToNBestList(SentenceImpl sentence)
        {
            // Inserts before the first sentence with strictly lower confidence, so order stays
            // descending and ties keep arrival order; for example, [0.9, 0.5] plus 0.7 gives [0.9,
            // 0.7, 0.5], and another 0.5 goes last.
            if (nbestList.Count != 0) // need to insert in the right place to keep a sorted list
            {
                for (int i = 0; i < nbestList.Count; i++)
                {
                    if (((SentenceImpl)nbestList[i]).getConfidenceScore() < sentence.getConfidenceScore())
                    {
                        nbestList.Insert(i, sentence);
                        return;
                    }
                }
            }
            nbestList.Add(sentence);
        }

        public void characters(char[] ch, int offset, int length)
        {
            // Text is kept only while input or audio statistics is the innermost tracked element,
            // and text split over several calls is appended.
            if (tokenStack.Count != 0 && tokenStack.Peek() == ELEM_INPUT) // this is input characters
            {
                if (inputBuf == null)
                {
                    inputBuf = new System.Text.StringBuilder(length);
                }
                inputBuf.Append(ch, offset, length);
            }
            else if (tokenStack.Count != 0 && tokenStack.Peek() == ELEM_AUDIO_STATS)
            {
                if (audioStatValue == null)
                {
                    audioStatValue = new System.Text.StringBuilder(length);
                }
                audioStatValue.Append(ch, offset, length);
            }
        }
	}
}
