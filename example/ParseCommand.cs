/*
 * Runs the parse subcommand: the file's bytes go to DictationResultFactory. The resulting
 * sentences, tokens and extra information are printed, followed by the alternatives of the first
 * sentence at a cursor position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.normenex.taldemex.client.util.dictationresult;

namespace Example
{
    /// <summary>
    /// J10: parse &lt;file&gt; [cursor] - reads a dictation result (XML or binary DnsBinV1) through
    /// DictationResultFactory and prints its sentences, tokens and the alternatives at a cursor position.
    /// </summary>
    public static class ParseCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example parse <file> [cursor]");
                return 2;
            }
            // The whole file is read into memory, and the factory works out which format it is.
            DictationResult result = DictationResultFactory.createDictationResult(File.ReadAllBytes(args[1]));
            Console.WriteLine("result: \"" + result + "\", " + result.size() + " sentence(s)");
            foreach (KeyValuePair<string, string> pair in result.getExtraInformation())
            {
                Console.WriteLine("  extra " + pair.Key + " = " + pair.Value);
            }
            for (int i = 0; i < result.size(); i++)
            {
                Sentence sentence = result.sentenceAt(i);
                Console.WriteLine("sentence " + i + ": \"" + sentence + "\" confidence " + sentence.getConfidenceScore());
                for (int t = 0; t < sentence.size(); t++)
                {
                    Token token = sentence.tokenAt(t);
                    Console.WriteLine("  token " + t + ": \"" + token + "\" confidence " + token.ConfidenceScore
                        + " " + token.GetTokenType() + " leading " + token.getLeadingSpaces()
                        + " trailing " + token.getTrailingSpaces() + " spaceBefore " + token.hasSpaceBefore()
                        + " spaceAfter " + token.hasSpaceAfter());
                }
            }
            // A result without sentences ends here with exit code 0, since the alternatives step
            // needs sentence 0.
            if (result.size() == 0)
            {
                return 0;
            }
            Sentence best = result.sentenceAt(0);
            // The cursor defaults to 0, and a non-numeric argument makes int.Parse throw.
            int cursor = (args.Length > 2) ? int.Parse(args[2]) : 0;
            // Passing the same value as start and end asks for alternatives at one position; the
            // printed selection range is what the returned Alternatives reports.
            Alternatives alternatives = best.getAlternatives(cursor, cursor);
            Console.WriteLine("alternatives at cursor " + cursor + " (\"" + best.tokenAtCursorPosition(cursor)
                + "\", selection " + alternatives.BeginIndexSelection + "-" + alternatives.EndIndexSelection + "):");
            for (int a = 0; a < alternatives.size(); a++)
            {
                Console.WriteLine("  " + alternatives.getAlternativeAt(a));
            }
            return 0;
        }
    }
}
