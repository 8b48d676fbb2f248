/*
 * Holds the n-best list of sentences for one dictation, with index 0 treated as the current top
 * choice, plus a string dictionary of extra information. Every sentence must be a SentenceImpl,
 * and the constructor makes this result its parent. The internal methods reorder, duplicate, merge
 * or prune the list in place as sentences are edited or corrected. getOtherAlternatives compares
 * sentences over one time window to offer distinct replacement wordings.
 */
using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult {

    public class DictationResultImpl : DictationResult
    {
        private List<Sentence> sentences;
        private Dictionary<String, String> extraInformation;

        public DictationResultImpl(List<Sentence> nbestList, Dictionary<String, String> extraInformation)
        {
            sentences = nbestList;
            this.extraInformation = extraInformation;
            // Casts each entry to SentenceImpl, so a list holding another Sentence type throws
            // InvalidCastException; the list is kept by reference.
            for (int i = 0; i < sentences.Count; i++)
            {
                SentenceImpl sentence = (SentenceImpl) nbestList[i];
                sentence.ParentDictationResult = this;
                sentence.replaceAllNewLineBySystemNewLine();
            }
        }

        public virtual Sentence sentenceAt(int index)
        {
            return sentences[index];
        }

        public virtual int size()
        {
            return sentences.Count;
        }

        public virtual Dictionary<String, String> getExtraInformation()
        {
            return extraInformation;
        }

        public virtual List<Alternative> getOtherAlternatives(SentenceImpl currentSentence, List<Token> parentTokens)
        {
            if (parentTokens.Count == 0)
            {
                return new List<Alternative>();
            }
            // The window runs from the first parent token's start to the last one's end; for
            // example, tokens at 100-400 and 400-900 give 100-900.
            long beginTiming = ((TokenImpl)parentTokens[0]).StartTime;
            long endTiming = ((TokenImpl)parentTokens[parentTokens.Count - 1]).EndTime;
            List<Alternative> alternatives = new List<Alternative>();
            Dictionary<String, AlternativeImpl> noDuplication = new Dictionary<String, AlternativeImpl>();
            // Seeds the seen-set with the current sentence's own wording in the window, so another
            // sentence saying the same thing there is not offered; the dictionary values are
            // unused and it serves only as a set.
            noDuplication[currentSentence.getAlternativeByTimings(beginTiming, endTiming).ToString()] = null;
            for (int i = 0; i < sentences.Count; i++)
            {
                SentenceImpl sentence = (SentenceImpl)sentences[i];
                if (sentence != currentSentence)
                {
                    AlternativeImpl alternative = sentence.getAlternativeByTimings(beginTiming, endTiming);
                    alternative.ParentTokens = parentTokens;
                    // Empty alternatives are skipped, and duplicates are found by their
                    // concatenated token text, so two other sentences both yielding "thecat"
                    // produce one alternative.
                    if (alternative.size() != 0)
                    {
                        String altStr = alternative.ToString();
                        if (!(noDuplication.ContainsKey(altStr)))
                        {
                            noDuplication[altStr] = null;
                            alternatives.Add(alternative);
                        }
                    }
                }
            }
            return alternatives;
        }

        public override String ToString()
        {
            if (sentences.Count > 0)
            {
                return sentences[0].ToString();
            }
            else
            {
                return "";
            }
        }

        internal virtual void sentenceIsBeingModified(SentenceImpl sentence)
        {
            // Only the first modification reorganises the list; once hasBeenModified is true this
            // returns at once.
            if (sentence.hasBeenModified())
            {
                return;
            }
            sentence.setDirtyBit();
            // Moves the sentence to the top and puts a copySentence copy in its old slot; for
            // example, [A, B, C] with B modified becomes [B, A, copy of B, C], so the count grows
            // by one.
            int index = sentences.IndexOf(sentence);
            sentences.RemoveAt(index);
            Sentence dirtySentence = sentence.copySentence();
            sentences.Insert(index, dirtySentence);
            sentences.Insert(0, sentence);
        }

        internal virtual void promoteSentenceToTop(SentenceImpl sentenceImpl)
        {
            bool foundSentence = false;
            for (int i = 0; i < sentences.Count; i++)
            {
                if (sentences[i] == sentenceImpl)
                {
                    foundSentence = true;
                    sentences.RemoveAt(i);
                    break;
                }
            }
            if (!foundSentence)
            {
                // Matching is by reference, and when nothing matches the list is left untouched
                // before this throws.
                throw new System.ArgumentException("Did not find the provided sentence in the dictation result");
            }
            sentences.Insert(0, sentenceImpl);
        }

        private void addSentence(Sentence sentence)
        {
            if (sentence == null)
            {
                throw new System.ArgumentException("Trying to add a null sentence to the dictation result");
            }
            sentences.Add(sentence);
        }

        internal virtual void mergeDictationResult(DictationResultImpl newDR, long timingBegin, long timingEnd, long timeShiftForAllSentences)
        {
            // Pairs each existing sentence with the new result's sentence of the same rank,
            // passing null when the new result has fewer; for example, 3 here and 2 there gives
            // null at index 2.
            for (int i = 0; i < size(); i++)
            {
                SentenceImpl newSentence = (i < newDR.size()) ? (SentenceImpl)newDR.sentenceAt(i) : null;
                SentenceImpl sentence = (SentenceImpl)sentenceAt(i);
                sentence.insertSentenceWithinTimings(newSentence, timingBegin, timingEnd, timeShiftForAllSentences);
            }
            // The start index is read once, so with 2 sentences here and 4 there, new sentences 2
            // and 3 are retimed, reparented and appended.
            for (int i = size(); i < newDR.size(); i++)
            {
                SentenceImpl newSentence = (SentenceImpl)newDR.sentenceAt(i);
                // We need to retime the newSentence in order for it to fit in the time range we were trying to correct
                newSentence.shiftTimingsStartingAtToken(timingBegin, 0);
                newSentence.ParentDictationResult = this;
                addSentence(newSentence);
            }
        }

        internal virtual void removeAllOtherSentenceExcept(SentenceImpl sentence)
        {
            // Keeps only the given sentence, whether or not it was already in the list.
            sentences.Clear();
            sentences.Add(sentence);
        }

    }
}
