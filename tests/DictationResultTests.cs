/*
 * Tests of DictationResultFactory and the sentences it returns, for both XML and binary input. Xml
 * and Interpretation build XML documents. DnsBin, Sentences and Extension assemble the binary
 * layout with BinaryWriter, which writes little-endian values. The factory tests check that
 * sentences come out ordered by confidence and that key=value pairs become extra information. The
 * rule tests then edit the parsed sentences through alternatives and updateSentence and check
 * tokens, spacing and the order of sentences afterwards. The last group checks which inputs throw
 * ArgumentException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using com.normenex.taldemex.client.util.dictationresult;
using com.normenex.taldemex.client.util.impl.dictationresult;
using Xunit;

namespace Taldemex.Tests
{
    public class DictationResultTests
    {
        /// <summary>
        /// The lower-confidence interpretation comes first in the document, so the parser has to
        /// reorder them to put "yellow world" first.
        /// </summary>
        private const string TwoSentences =
            "<?xml version=\"1.0\"?><result>" +
            "<interpretation grammar=\"dict\" confidence=\"0.4\" timing=\"0-400,450-900\"><input>hello world</input></interpretation>" +
            "<interpretation grammar=\"dict\" confidence=\"0.8\" timing=\"0-400,450-900\"><input>yellow world</input></interpretation>" +
            "</result>";

        private static DictationResult Parse(string xml)
        {
            return DictationResultFactory.createDictationResult(Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>
        /// Fragments are joined as given, so other elements such as NSS_Audio_Statistics can sit
        /// beside the interpretations.
        /// </summary>
        private static string Xml(params string[] interpretations)
        {
            return "<?xml version=\"1.0\"?><result>" + string.Concat(interpretations) + "</result>";
        }

        private static string Interpretation(string confidence, string timing, string input)
        {
            // Tests add a word_confidence attribute by replacing "timing=" in this output.
            return "<interpretation grammar=\"dict\" confidence=\"" + confidence + "\" timing=\"" + timing + "\"><input>"
                + input + "</input></interpretation>";
        }

        // DnsBinV1: ushort word count and the words as C strings; int sentence count, per sentence an int word count and
        // per word ushort (word index + 1), ushort start, ushort end; ushort key=value count and the pairs as C strings;
        // then extension blocks: uint id, uint payload size, payload.
        private static byte[] DnsBin(Encoding encoding, string[] words, int[][] sentences, string[] pairs, params byte[][] extensions)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write((ushort)words.Length);
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the zero
            // byte alone ends each word.
            foreach (string word in words) { w.Write(encoding.GetBytes(word)); w.Write((byte)0); }
            w.Write(Sentences(sentences, false));
            w.Write((ushort)pairs.Length);
            foreach (string pair in pairs) { w.Write(encoding.GetBytes(pair)); w.Write((byte)0); }
            // Extension blocks are written as they are, so each must already be framed by
            // Extension.
            foreach (byte[] extension in extensions) { w.Write(extension); }
            return stream.ToArray();
        }

        // each sentence: word index, start, end for every word
        private static byte[] Sentences(int[][] sentences, bool wide)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(sentences.Length);
            foreach (int[] s in sentences)
            {
                // Each word takes three ints. For example, {0,0,300,1,320,500} gives two words.
                w.Write(s.Length / 3);
                for (int i = 0; i < s.Length; i += 3)
                {
                    w.Write((ushort)(s[i] + 1));
                    // The wide form writes uint times for extension block 1, where values such as
                    // 70000 do not fit in a ushort.
                    if (wide) { w.Write((uint)s[i + 1]); w.Write((uint)s[i + 2]); }
                    else { w.Write((ushort)s[i + 1]); w.Write((ushort)s[i + 2]); }
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Frames a payload as id, uint length, then bytes. Extension(4, "UTF-8" in ASCII) is 4+4+5
        /// = 13 bytes.
        /// </summary>
        private static byte[] Extension(uint id, byte[] payload)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(id);
            w.Write((uint)payload.Length);
            w.Write(payload);
            return stream.ToArray();
        }

        // --- through the factory, one per format ---

        [Fact]
        public void XmlResultGivesSentencesOrderedByConfidence()
        {
            DictationResult result = DictationResultFactory.createDictationResult(Encoding.UTF8.GetBytes(TwoSentences));

            Assert.Equal(2, result.size());
            Assert.Equal("yellow world", result.sentenceAt(0).ToString());
            Assert.Equal("hello world", result.sentenceAt(1).ToString());
            Assert.Equal(0.8, result.sentenceAt(0).getConfidenceScore());
        }

        [Fact]
        public void BinaryResultGivesSentencesConfidencesAndKeyValues()
        {
            // Words are referenced by index: sentence 0 uses 0,1,3, which is "send a letter", and
            // sentence 1 uses 0,2,3, which is "send the letter". CFD0 and CFD1 give their
            // confidences, and IAL carries the audio length.
            byte[] bytes = DnsBin(Encoding.Latin1, new[] { "send", "a", "the", "letter" },
                new[] { new[] { 0, 0, 300, 1, 320, 500, 3, 520, 900 }, new[] { 0, 0, 300, 2, 320, 500, 3, 520, 900 } },
                new[] { "CFD0=0.7", "CFD1=0.2", "IAL=900" });

            DictationResult result = DictationResultFactory.createDictationResult(bytes);

            Assert.Equal(2, result.size());
            Assert.Equal("send a letter", result.ToString());
            Assert.Equal("send the letter", result.sentenceAt(1).ToString());
            Assert.Equal(0.2, result.sentenceAt(1).getConfidenceScore());
            Assert.Equal("letter", result.sentenceAt(1).tokenAt(2).ToString());
            // CFD pairs are consumed as confidences and do not appear in the extra information,
            // while IAL is exposed as InputAudioLength.
            Assert.False(result.getExtraInformation().ContainsKey("CFD0"));
            Assert.Equal("900", result.getExtraInformation()["InputAudioLength"]);
        }

        // --- the rules ---

        [Fact]
        public void XmlSentencesAreInsertedByConfidenceWithWordConfidencesAndAudioStatistics()
        {
            // Given in the order 0.5, 0.9, 0.7, the sentences must come out as high, middle, low.
            // The statistics value then appears under both IAL and InputAudioLength.
            DictationResult result = Parse(Xml(
                Interpretation("0.5", "0-400", "low"),
                Interpretation("0.9", "0-400", "high").Replace("timing=", "word_confidence=\"0.75\" timing="),
                Interpretation("0.7", "0-400", "middle"),
                "<NSS_Audio_Statistics><InputAudioLength>400</InputAudioLength></NSS_Audio_Statistics>"));

            Assert.Equal("high middle low", result.sentenceAt(0) + " " + result.sentenceAt(1) + " " + result.sentenceAt(2));
            Assert.Equal(0.75, result.sentenceAt(0).tokenAt(0).ConfidenceScore);
            Assert.Equal("400", result.getExtraInformation()["IAL"]);
            Assert.Equal("400", result.getExtraInformation()["InputAudioLength"]);
        }

        [Fact]
        public void ConfidencesReadTheSameUnderACultureWithADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so reading "0.8" with the current
            // culture would not give 0.8. The original culture is restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Sentence xml = Parse(Xml(Interpretation("0.8", "0-400", "high").Replace("timing=", "word_confidence=\"0.75\" timing="))).sentenceAt(0);
                DictationResult binary = DictationResultFactory.createDictationResult(
                    DnsBin(Encoding.Latin1, new[] { "one" }, new[] { new[] { 0, 0, 100 } }, new[] { "CFD0=0.7" }));

                Assert.Equal(0.8, xml.getConfidenceScore());
                Assert.Equal(0.75, xml.tokenAt(0).ConfidenceScore);
                Assert.Equal(0.7, binary.sentenceAt(0).getConfidenceScore());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BinaryExtensionBlocksGiveWideTimingsWordConfidencesAndEncoding()
        {
            // The narrow timings in the main block are overridden by the wide table in extension
            // 1, so the first word's end time becomes 80000.
            int[][] sentences = { new[] { 0, 0, 100, 1, 100, 200 }, new[] { 2, 0, 200 } };
            int[][] wide = { new[] { 0, 70000, 80000, 1, 80000, 140000 }, new[] { 2, 70000, 140000 } };
            byte[] confidences = { 100, 0, 0, 0, 3, 0, 0, 0, 55, 0, 80, 0, 30, 0 };
            // The words are written in UTF-8, and extension 4 names that encoding, so "café" with
            // its two-byte é reads back intact.
            byte[] bytes = DnsBin(Encoding.UTF8, new[] { "café", "noir", "cafard" }, sentences, new string[0],
                Extension(3, confidences), Extension(4, Encoding.ASCII.GetBytes("UTF-8")), Extension(1, Sentences(wide, true)));

            DictationResult result = DictationResultFactory.createDictationResult(bytes);

            Token cafe = result.sentenceAt(0).tokenAt(0);
            Assert.Equal("café noir", result.ToString());
            // The confidences come from the extension 3 payload: 55 for the first word and 30 for
            // the only word of the second sentence.
            Assert.Equal(55, cafe.ConfidenceScore);
            Assert.Equal(30, result.sentenceAt(1).tokenAt(0).ConfidenceScore);
            Assert.Equal(80000, ((TokenImpl)cafe).EndTime);
        }

        [Fact]
        public void AlternativesComeOnceFromOtherSentencesOverTheSelectedTimeSpan()
        {
            Sentence best = Parse(Xml(
                Interpretation("0.8", "0-400,450-900", "yellow world"),
                Interpretation("0.5", "0-400,450-900", "hello world"),
                Interpretation("0.4", "0-400,450-900", "hello word"))).sentenceAt(0);

            // Cursor 3 lies inside "yellow", so the selection grows to that word and ends at 6.
            // "hello" occurs in two other sentences over 0-400 but is returned once.
            Alternatives atCursor = best.getAlternatives(3, 3);
            // Characters 7-12 cover "world". The other sentences give "world" and "word" there,
            // and only "word" comes back, since it differs from the selection.
            Alternatives overWorld = best.getAlternatives(7, 12);

            Assert.Equal(1, atCursor.size());
            Assert.Equal("hello", atCursor.getAlternativeAt(0).ToString());
            Assert.Equal(6, atCursor.EndIndexSelection);
            Assert.Equal(1, overWorld.size());
            Assert.Equal("word", overWorld.getAlternativeAt(0).ToString());
            Assert.Equal(7, overWorld.BeginIndexSelection);
        }

        [Fact]
        public void ChooseAlternativeReplacesTheWordsAndKeepsTheOriginalNext()
        {
            DictationResult result = Parse(TwoSentences);
            Sentence best = result.sentenceAt(0);

            // Cursor 2 selects "yellow", and the first alternative is "hello".
            best.chooseAlternative(best.getAlternatives(2, 2).getAlternativeAt(0));

            // The chosen version becomes a new best sentence at index 0, and the previous "yellow
            // world" moves to index 1, so the result grows from 2 to 3.
            Assert.Equal(3, result.size());
            Assert.Equal("hello world", result.sentenceAt(0).ToString());
            Assert.Equal("yellow world", result.sentenceAt(1).ToString());
        }

        [Fact]
        public void UpdateSentenceWithTextAddsTextTokensAndMergesTextGluedToAWord()
        {
            DictationResult result = Parse(TwoSentences);
            Sentence best = result.sentenceAt(0);

            // Cursor 13 is just after "big". "ish" is glued to "yellow" and merges into its token,
            // which keeps that word's end time of 400. "big" becomes a text token.
            best.updateSentence("yellowish big world", 13);

            TokenImpl merged = (TokenImpl)best.tokenAt(0);
            Assert.Equal("yellowish big world", result.ToString());
            Assert.Equal(TokenType.TEXT_TOKEN, best.tokenAt(1).GetTokenType());
            Assert.Equal("yellowish", merged.ToString());
            Assert.Equal(400, merged.EndTime);
            Assert.Equal("yellow world", result.sentenceAt(1).ToString());
        }

        [Fact]
        public void UpdateSentenceWithAnotherSentenceReplacesTheSelection()
        {
            DictationResult result = Parse(TwoSentences);
            Sentence earth = Parse(Xml(Interpretation("0.9", "0-300", "earth"))).sentenceAt(0);

            // The selection 7-12 is "world", which is replaced by the text of the other sentence.
            result.sentenceAt(0).updateSentence(earth, 7, 12);

            Assert.Equal("yellow earth", result.ToString());
        }

        [Fact]
        public void SentencesAppendedByAnUpdateBelongToThisResult()
        {
            DictationResult result = Parse(TwoSentences);
            DictationResult other = Parse(Xml(Interpretation("0.9", "0-300", "earth"), Interpretation("0.8", "0-300", "birth"),
                Interpretation("0.7", "0-300", "worth")));
            // Updating with another result's sentence appends one sentence here, taking the count
            // from 2 to 3.
            result.sentenceAt(0).updateSentence(other.sentenceAt(0), 7, 12);
            Assert.Equal(3, result.size());

            Sentence appended = result.sentenceAt(2);
            // The cursor lands at the end of the added " now".
            appended.updateSentence(appended + " now", appended.ToString().Length + 4);

            // Editing the appended sentence moves that same object to index 0 and adds another
            // sentence, so it is treated as one of this result's own.
            Assert.Same(appended, result.sentenceAt(0));
            Assert.Equal(4, result.size());
        }

        [Fact]
        public void TokensReportTheirSpacesAndNoSpaceMarkers()
        {
            // Four timing spans give four tokens: "say", "(", "hi" and ")". The no-space markers
            // attach to "(" and ")".
            Sentence sentence = Parse(Xml(Interpretation("0.9", "0-100,100-200,200-300,300-400",
                "say (\\*no-space-after hi )\\*no-space-before"))).sentenceAt(0);

            Token first = sentence.tokenAt(0);
            Token last = sentence.tokenAt(3);
            Assert.Equal("say ( hi )", sentence.ToString());
            Assert.Equal(new[] { 0, 1 }, new[] { first.getLeadingSpaces(), first.getTrailingSpaces() });
            Assert.Equal(new[] { 1, 0 }, new[] { last.getLeadingSpaces(), last.getTrailingSpaces() });
            Assert.False(sentence.tokenAt(1).hasSpaceAfter());
            Assert.False(last.hasSpaceBefore());
            Assert.True(last.hasSpaceAfter());
            // In "say ( hi )", position 7 is the "i" of "hi", and a negative cursor gives the
            // first token.
            Assert.Equal("hi", sentence.tokenAtCursorPosition(7).ToString());
            Assert.Equal("say", sentence.tokenAtCursorPosition(-1).ToString());

            // a line break or tab between the words before the cursor
            sentence.updateSentence("say (\nhi\t)", 10);
            // In "say (\nhi\t)", position 9 is the ")".
            Assert.Equal(")", sentence.tokenAtCursorPosition(9).ToString());
        }

        // --- errors ---

        [Fact]
        public void TooShortInputIsRejected()
        {
            // A three-byte input is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => DictationResultFactory.createDictationResult(new byte[] { 1, 0, 0 }));
        }

        [Fact]
        public void XmlThatNeitherHandlerReadsReportsBothErrors()
        {
            // The root element is interpretation rather than result, and the exception message
            // must carry the error text of both handlers.
            ArgumentException e = Assert.Throws<ArgumentException>(() => Parse("<?xml version=\"1.0\"?><interpretation/>"));

            Assert.Contains("without a result being opened", e.Message);
            Assert.Contains("Not implemented", e.Message);
        }

        [Fact]
        public void BinaryWordIdOutsideTheWordListIsRejected()
        {
            // Index 1 is stored as 2, while the word list has a single word at index 0.
            byte[] bytes = DnsBin(Encoding.Latin1, new[] { "one" }, new[] { new[] { 1, 0, 100 } }, new string[0]);

            Assert.Throws<ArgumentException>(() => DictationResultFactory.createDictationResult(bytes));
        }
    }
}
