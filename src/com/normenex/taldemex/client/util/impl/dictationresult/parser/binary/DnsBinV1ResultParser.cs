/*
 * Decodes a binary recognition result held in a byte array into a DictationResult of sentences,
 * tokens and key-value pairs. The constructor makes a first pass that only walks the layout. That
 * layout is a word list of null-terminated strings, a sentence block, a block of key-value
 * strings, and then extensions tagged with an id and a size; the walk records where each part and
 * three known extensions start, then picks the text encoding. parse() reads the buffer again from
 * those stored offsets. It resolves word ids against the word list and takes word timings from
 * either the base sentence block or a 32-bit timing extension, with per-word confidences from a
 * further extension.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.normenex.taldemex.client.util.dictationresult;
using com.normenex.taldemex.client.util.impl.dictationresult.util;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.binary
{

	public class DnsBinV1ResultParser : ResultParser
	{

		/// <summary>
		/// Extension ids compared with the id field of each extension header found after the
		/// key-value block.
		/// </summary>
		private static readonly int WORD_TIMINGS = 1;
        private static readonly int SENTENCES_CONFIDENCES = 3;
        private static readonly int ENCODING_EXTENSION_ID = 4;

		/// <summary>
		/// Marks an extension the scan did not find; findEncoding and extractSentences test for it.
		/// </summary>
		private static readonly int EXTENSION_NOT_FOUND_OFFSET_VALUE = -1;

		private static readonly String DEFAULT_ENCODING = "ISO-8859-1";

		/// <summary>
		/// Start offsets filled by parseExtensionOffset; each extension offset points at that
		/// extension's id field, not at its payload.
		/// </summary>
		private struct BinaryFormatExtensionInfo
		{
			public int wordTimingsExtensionOffset;
			public int confidenceExtensionOffset;
			public int encodingExtensionOffset;
			public int pairKeyValueOffset;
			public int sentencesOffset;

			/// <summary>
			/// Every offset starts at -1, so an extension the scan never reaches reads as not
			/// found.
			/// </summary>
			public static BinaryFormatExtensionInfo Create()
			{
				BinaryFormatExtensionInfo info = new BinaryFormatExtensionInfo();
				info.wordTimingsExtensionOffset = EXTENSION_NOT_FOUND_OFFSET_VALUE;
				info.confidenceExtensionOffset = EXTENSION_NOT_FOUND_OFFSET_VALUE;
				info.encodingExtensionOffset = EXTENSION_NOT_FOUND_OFFSET_VALUE;
				info.pairKeyValueOffset = -1;
				info.sentencesOffset = -1;
				return info;
			}
		}

		private static readonly int SHORT_SIZE = 2;
		private static readonly int INT_SIZE = 4;

        private byte[] Buffer { get; set; } 

		private BinaryFormatExtensionInfo BinaryFormatInfo { get; set; } 

        private String Encoding { get; set; }

		public DnsBinV1ResultParser(byte[] buffer)
		{
			this.Buffer = buffer;
			// Must run before findEncoding, which needs the encoding extension offset, and before
			// parse, which relies on every stored offset.
			this.BinaryFormatInfo = parseExtensionOffset(this.Buffer);
			// extractWordList in parse needs this encoding; the layout walk does not, since it
			// only counts zero bytes.
			this.Encoding = findEncoding(this.Buffer, this.BinaryFormatInfo);
		}

		private BinaryFormatExtensionInfo parseExtensionOffset(byte[] buffer)
		{
			BinaryFormatExtensionInfo info = BinaryFormatExtensionInfo.Create();
			int offset = 0;

			int nbWords = this.GetNumberOfWordsInWordList(ref offset); //Skip the word-list
			//last offset + nbwords in the dictionary + the string ended with \Y00
			offset = this.walkWordsList(offset, nbWords);

			// The sentence block begins right after the terminator of the last word.
			info.sentencesOffset = offset;

			int numSentences = this.getNumberOfSentences(ref offset);
			offset = this.walkSentences(offset, numSentences);

			info.pairKeyValueOffset = offset;

			int nbKeyValues = this.GetNumberOfKeyValuePairs(ref offset);
			// Key-value entries are null-terminated strings like the words, so the same walk skips
			// them, and extensions start right after.
			offset = this.walkWordsList(offset, nbKeyValues);
			// Each search restarts from the end of the key-value block, so the order of extensions
			// in the buffer does not matter.
			info.confidenceExtensionOffset = this.GetSectionExtensionOffset(SENTENCES_CONFIDENCES, offset,
																	   buffer.Length);
			info.encodingExtensionOffset = this.GetSectionExtensionOffset(ENCODING_EXTENSION_ID, offset,
																	  buffer.Length);
			info.wordTimingsExtensionOffset = this.GetSectionExtensionOffset(WORD_TIMINGS, offset,
																		buffer.Length);
			return info;
		}

		private int walkWordsList(int offset, int nbWords)
		{
			int totalWords = 0;
			// Counts zero terminators and returns the offset just past the nbWords-th one; for
			// example "hi\0dr.\0" with nbWords 2 advances 7 bytes. The walk stops early at the
			// buffer end.
			while (offset < this.Buffer.Length && totalWords < nbWords)
			{
				if (this.Buffer[offset] == 0x0)
				{
					totalWords++;
				}
				offset++;
			}
			return offset;
		}

		private int walkSentences(int offset, int numSentences)
		{
			for (int snum = 0; snum < numSentences; snum++)
			{
				int numWords = this.GetNumberOfWordsInTheSentence(ref offset);
				// Each word takes three shorts (id, start time, end time), which is 6 bytes; with
				// 60 bytes left, at most 10 words are accepted, and a negative or larger count
				// throws.
				if (numWords < 0 || numWords > (this.Buffer.Length - offset) / (3 * DnsBinV1ResultParser.SHORT_SIZE))
				{
					throw new ArgumentException(
						"Received an invalid number of words in a sentence: " + numWords);
				}
				// Skip words.
				offset += numWords * 3 * DnsBinV1ResultParser.SHORT_SIZE;
			}
			return offset;
		}

		private String findEncoding(byte[] buffer, BinaryFormatExtensionInfo info)
		{
			if (info.encodingExtensionOffset == EXTENSION_NOT_FOUND_OFFSET_VALUE)
			{
				return DEFAULT_ENCODING;
			}
			return this.parseEncodingExtension(info.encodingExtensionOffset);
		}

		private String parseEncodingExtension(int offset)
		{
			// Skips the extension id; the payload-size field that follows is taken as the byte
			// length of the encoding name stored right after it.
			offset += INT_SIZE;
			long encodingLen = Util.bytesToUInt(Buffer, offset);
			offset += INT_SIZE;
			// A length running past the buffer end falls back to the default instead of reading
			// out of range.
			if (encodingLen < 0 || encodingLen > Buffer.Length - offset)
			{
				return DEFAULT_ENCODING;
			}
			String encoding = Util.constructByteEncodedString(Buffer, offset, (int)encodingLen, DEFAULT_ENCODING);
			// A name that Encoding.GetEncoding rejects with ArgumentException also falls back to
			// the default.
			if (!this.isEncodingValid(encoding))
			{
				encoding = DEFAULT_ENCODING;
			}
			return encoding;
		}

		private bool isEncodingValid(String encoding)
		{
			try
			{
				System.Text.Encoding.GetEncoding(encoding);
				return true;
			}
			catch (System.ArgumentException)
			{
				
			}
			return false;
		}

		public virtual DictationResult parse()
		{
			// The word-list header is read again here; the constructor walk keeps only the later
			// offsets.
			int offset = 0;
			int nbWords = this.GetNumberOfWordsInWordList(ref offset);
			List<String> wordList = this.extractWordList(offset, nbWords);
			List<Sentence> nbestList = this.extractSentences(BinaryFormatInfo, wordList);
			Dictionary<String, String> keyValueList = this.extractKeyValuePairs(BinaryFormatInfo.pairKeyValueOffset);
			// Must come before normalizeKeyValues, which deletes the CFD keys this step reads.
			this.setSentenceConfidence(keyValueList, nbestList);
			this.normalizeKeyValues(keyValueList);
			return new DictationResultImpl(nbestList, keyValueList);
		}

		private List<Sentence> extractSentences(BinaryFormatExtensionInfo info, List<String> wordList)
		{
			// A word-timing extension, when present, holds its own sentence block with 4-byte
			// times, and that block is read instead of the base one.
			bool is32bit = (info.wordTimingsExtensionOffset != EXTENSION_NOT_FOUND_OFFSET_VALUE);
			int offset = (is32bit) ? info.wordTimingsExtensionOffset : info.sentencesOffset;
			bool hasConfidence = (info.confidenceExtensionOffset != EXTENSION_NOT_FOUND_OFFSET_VALUE);
			if (is32bit)
			{
				// The offset points at the extension's id; these two skips move past the 8-byte
				// header to the extension's sentence count.
				offset += INT_SIZE; // Skip word timing type.
				offset += INT_SIZE; // Skip the rest of the extension header.
			}
			int numSentences = this.getNumberOfSentences(ref offset);
			int confidenceOffset = info.confidenceExtensionOffset;
			if (hasConfidence)
			{
				// Confidence values start 16 bytes past the extension start; from there, one
				// ushort per word is read in sentence order.
				confidenceOffset += INT_SIZE; // Skip confidence type.
				confidenceOffset += INT_SIZE; // Skip the rest of the extension header.
				confidenceOffset += INT_SIZE; // Skip max value.
				confidenceOffset += INT_SIZE;

			}
			List<Sentence> nbestList = new List<Sentence>();
			// confidenceOffset is passed by ref through every sentence, so the word confidences
			// form one run across the whole n-best list.
			for (int i = 0; i < numSentences; i++)
			{
				SentenceImpl se = null;
				if (is32bit)
				{
					se = this.ExtractSentence32Bits(ref offset, ref confidenceOffset, wordList);
				}
				else
				{
					se = this.ExtractSentence(ref offset, ref confidenceOffset, wordList);
				}
				nbestList.Add(se);
			}
			return nbestList;
		}

		// <summary>
		// Parsing of a specific token
		// </summary>
		private TokenImpl parseToken(ref int offset, ref int confidenceOffset, int wordTimingSize, List<String> wordList)
		{
			// Stored ids are 1-based: a stored 3 selects wordList[2], while a stored 0 becomes -1
			// and throws.
			int wordId = this.extractWordId(ref offset);

			if (wordId < 0 || wordId >= wordList.Count)
			{
				throw new ArgumentException(
					"Received an invalid word id: " + wordId);
			}

			String word = wordList[wordId];

			long startTime = 0;

			long endTime = 0;

			// Each token uses 6 bytes with 2-byte times or 10 bytes with 4-byte times, because the
			// word id is always 2 bytes.
			if (wordTimingSize == INT_SIZE)
			{
				startTime = this.extractWordTime32Bits(ref offset);
				endTime = this.extractWordTime32Bits(ref offset);
			}
			else
			{
				startTime = this.extractWordTime(ref offset);
				endTime = this.extractWordTime(ref offset);
			}

            double wordConfidence = 0;

			// Without a confidence extension the token's confidence stays 0.
			if (confidenceOffset != EXTENSION_NOT_FOUND_OFFSET_VALUE)
			{
				wordConfidence = this.getConfidenceValue(ref confidenceOffset);
			}

			return new TokenImpl(word, startTime, endTime, wordConfidence);
		}

		private TokenImpl parseToken32Bits(ref int offset, ref int confidenceOffset, List<String> wordList)
		{
			return this.parseToken(ref offset, ref confidenceOffset, INT_SIZE, wordList);
		}

		private TokenImpl parseToken16Bits(ref int offset, ref int confidenceOffset, List<String> wordList)
		{
			return this.parseToken(ref offset, ref confidenceOffset, SHORT_SIZE, wordList);
		}

		private SentenceImpl ExtractSentence(ref int offset, ref int confidenceOffset, List<String> wordList)
		{
			int nbWords = this.GetNumberOfWordsInTheSentence(ref offset);
			SentenceImpl se = new SentenceImpl();
			for (int i = 0; i < nbWords; i++)
			{
				TokenImpl tmpToken = this.parseToken16Bits(ref offset, ref confidenceOffset, wordList);
				se.appendTokenToSentence(tmpToken);
			}
			return se;
		}

		private SentenceImpl ExtractSentence32Bits(ref int offset, ref int confidenceOffset, List<String> wordList)
		{
			int nbWords = this.GetNumberOfWordsInTheSentence(ref offset);
			SentenceImpl se = new SentenceImpl();
			for (int i = 0; i < nbWords; i++)
			{
				TokenImpl tmpToken = this.parseToken32Bits(ref offset, ref confidenceOffset, wordList);
				se.appendTokenToSentence(tmpToken);
			}
			return se;
		}

		/// <summary>
		/// Walks extension headers, each a 4-byte id and a 4-byte payload size, and jumps over the
		/// payloads until the id matches. Returns the header start, or -1 when the buffer end is
		/// reached or a payload size overruns the buffer.
		/// </summary>
		private int GetSectionExtensionOffset(int sectionExtension, int offset, int maxLength)
		{
			while (offset < maxLength)
			{
				int extensionOffset = offset;
				int extensionId = (int)this.GetExtensionId(ref offset);
				if (extensionId == sectionExtension)
				{
					// The payload size is read only to advance the local offset; callers receive
					// the header start and skip the header themselves.
					this.GetPayloadSize(ref offset);
					return extensionOffset;
				}
				else
				{
					long p_size = this.GetPayloadSize(ref offset);
					if (p_size < 0 || p_size > maxLength - offset)
					{
						break;
					}
					offset += (int)p_size;
				}
			}
			return EXTENSION_NOT_FOUND_OFFSET_VALUE;
		}

		private List<String> extractWordList(int offset, int numWords)
		{
			List<String> wordList = new List<String>(numWords);
			for (int i = 0; i < numWords; i++)
			{
				// The returned length excludes the terminator, hence the advance by len + 1.
				int len = Util.computeStrLen(this.Buffer, offset); //to read the bytes, without copying them
				String word = Util.constructByteEncodedString(Buffer, offset, len, Encoding);
				wordList.Add(word);
				offset += len + 1;
			}
			return wordList;
		}

		private int extractWordId(ref int offset)
		{
			// Converts the stored 1-based id into a wordList index.
			int vocabID = Util.bytesToUShort(this.Buffer, offset);
			vocabID = vocabID - 1;
			offset = offset + SHORT_SIZE;
			return vocabID;
		}

		private int extractWordTime(ref int offset)
		{
			int time = Util.bytesToUShort(this.Buffer, offset);
			offset = offset + SHORT_SIZE;
			return time;
		}

		private long extractWordTime32Bits(ref int offset)
		{
			long time = Util.bytesToUInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return time;
		}

		private int getNbConfidenceValues(ref int offset)
		{
			int numConfidence = Util.bytesToInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return numConfidence;
		}

        private double getConfidenceValue(ref int offset)
		{
			// The raw ushort is returned unscaled, so confidences range from 0 to 65535.
			long confidence = Util.bytesToUShort(this.Buffer, offset);
			offset = offset + SHORT_SIZE;
			return confidence;
		}

		private Dictionary<String, String> extractKeyValuePairs(int offset)
		{
			int numKeyValuePairs = this.GetNumberOfKeyValuePairs(ref offset);
			Dictionary<String, String> keyValuePairs = new Dictionary<String, String>();
			List<String> keyValueList = this.extractWordList(offset, numKeyValuePairs);
            for (int i = 0; i < keyValueList.Count; ++i)
			{
				String keyValuePair = keyValueList[i];
				// Splits at the first '='; "CFD0=0.85" gives key "CFD0" and value "0.85", and a
				// value may itself contain '='. A repeated key keeps its last value, and an entry
				// without '=' throws.
				int separatorOffset = keyValuePair.IndexOf('=');
				if (separatorOffset == -1)
				{
					throw new ArgumentException(
						"Received an invalid key-value pair: " + keyValueList[i]);
				}
				keyValuePairs[keyValuePair.Substring(0, separatorOffset)] = keyValuePair.Substring(separatorOffset + 1, (keyValuePair.Length - (separatorOffset + 1)));
			}
			return keyValuePairs;
		}

		private void setSentenceConfidence(Dictionary<String, String> keyValue, List<Sentence> nbestList)
		{
			//Set confidence score in the sentences
			for (int i = 0; i < nbestList.Count; ++i)
			{
				String confidenceText = null;
				// Sentence i takes its score from key "CFD" followed by i, e.g. CFD0 for the first
				// sentence.
				if (keyValue.ContainsKey("CFD" + i))
				{
					confidenceText = keyValue["CFD" + i];
				}
				if (confidenceText != null)
				{

					Double value = 0.0;
					try
					{
						// The invariant culture makes "0.85" parse the same under any locale;
						// unparseable text leaves that sentence's score unchanged.
						value = Double.Parse(confidenceText, System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (FormatException)
					{
						continue;
					}
					// The cast holds because extractSentences only adds SentenceImpl instances.
					SentenceImpl se = (SentenceImpl)nbestList[i];
					se.setConfidenceScore(value);
				}
			}
		}

		private void normalizeKeyValues(Dictionary<String, String> keyValue)
		{
			//Remove CFDi elements 

			int i = 0;
			// Removes CFD0, CFD1 and onward until the first missing index; with only CFD0 and CFD2
			// present, CFD2 stays.
			while (true)
			{
                if (!keyValue.Remove("CFD" + i) )
                {
			    break;
                }
			    i = i + 1;
			}

			//Copy IAL to InputAudioLength
			if (keyValue.ContainsKey("IAL"))
			{
				// IAL is copied, not renamed, so both keys remain.
				keyValue["InputAudioLength"] = keyValue["IAL"];
			}

		}

		private int GetNumberOfWordsInWordList(ref int offset)
		{
			// The word-list count is 2 bytes, while the sentence count and per-sentence word count
			// are 4 bytes.
			int nbWords = Util.bytesToUShort(this.Buffer, offset);
			offset = offset + SHORT_SIZE;
			return nbWords;
		}

		private int getNumberOfSentences(ref int offset)
		{
			int nbSentences = Util.bytesToInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return nbSentences;
		}

		private int GetNumberOfWordsInTheSentence(ref int offset)
		{
			int nbWordsInSentence = Util.bytesToInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return nbWordsInSentence;
		}

		private int GetNumberOfKeyValuePairs(ref int offset)
		{
			int nbKeyValuePairs = Util.bytesToUShort(this.Buffer, offset);
			offset = offset + SHORT_SIZE;
			return nbKeyValuePairs;
		}
		private long GetExtensionId(ref int offset)
		{
			long extensionId = Util.bytesToUInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return extensionId;
		}

		private long GetPayloadSize(ref int offset)
		{
			long payloadSize = Util.bytesToUInt(this.Buffer, offset);
			offset = offset + INT_SIZE;
			return payloadSize;
		}
	}
}
