/*
 * Runs the nmas subcommand. Once callbacks confirm both the connection and the PDX command, each
 * extra argument becomes one parameter sent on the command in command-line order, and arguments
 * starting key: go instead into the dictionary given when the command is created. The command is
 * then ended and the first reply callback printed. Each TTS parameter gets an AudioCounter, kept
 * by parameter name, so the printout can show how much audio arrived. After a reply or a time-out,
 * the resource is freed and the manager shut down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.nmas;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using Microsoft.Xna.Framework.Audio;

namespace Example
{
    /// <summary>
    /// nmas host port appKey command [kind:name=value ...]: one PDX command through an NMAS resource, its parameters
    /// sent one by one, then its end; prints each callback and what the reply holds.
    /// </summary>
    public static class NmasCommand
    {
        /// <summary>
        /// Sample rate for WAV audio converted by AudioInCommand.Pcm, and the rate used to turn
        /// counted TTS bytes into milliseconds.
        /// </summary>
        private const int RATE = 8000;

        /// <summary>An app's audio sink for TTS audio: counts what arrives.</summary>
        public class AudioCounter : TALDEMEXAudioSink
        {
            /// <summary>
            /// Bytes adds every buffer's length, a null buffer counting 0; Ended stays true once
            /// any buffer is flagged last.
            /// </summary>
            public int Bytes;
            public bool Ended;

            public void addAudioBuf(byte[] buffer, bool isLastBuf)
            {
                Bytes += buffer == null ? 0 : buffer.Length;
                Ended |= isLastBuf;
            }
        }

        public static int Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: nmas <host> <port> <appKey> <command> [text|choice|data|dict|seq|audio|tts|enroll|key:name=value ...]");
                return 2;
            }
            AppListener listener = new AppListener(true);
            Manager manager = SessionCommand.Connect(args, TALDEMEXDefines.Codec.PCM16Bit8K, listener);
            NMASResource resource = NMASResourceFactory.createNMASResource(manager, listener, null, "example");
            // The resource is created before this wait; a failed or missing connection ends with
            // 1.
            if (null == SessionCommand.Expect(listener, "connected", "connectionFailed", "disconnected"))
            {
                return 1;
            }
            Dictionary keys = resource.createPDXDictionary();
            foreach (string arg in args.Skip(5).Where(a => a.StartsWith("key:")))
            {
                keys.addAsciiString(Name(arg), Value(arg));
            }
            Command command = resource.createCommand(listener, args[4], "1.0", "en-US", "example-carrier", "example-phone", "example-uid", keys, SessionCommand.TIMEOUT);
            if (null == SessionCommand.Expect(listener, "PDXCommandCreated", "PDXCreateCommandFailed"))
            {
                return 1;
            }
            Dictionary<string, AudioCounter> speech = new Dictionary<string, AudioCounter>();
            foreach (string arg in args.Skip(5).Where(a => !a.StartsWith("key:")))
            {
                Send(resource, command, arg, speech);
            }
            command.end();

            // Waits twice the time-out for the first reply; a PDXCommandEvent also ends the wait.
            AppListener.Event reply = listener.WaitFor(SessionCommand.TIMEOUT * 2, "PDXQueryResultReturned", "PDXQueryErrorReturned", "PDXQueryRetryReturned", "PDXCommandEvent");
            if (reply != null && reply.Name == "PDXQueryResultReturned")
            {
                Console.WriteLine("  result: " + Describe((PDXDictionary)reply.Args[0]));
                foreach (KeyValuePair<string, AudioCounter> s in speech)
                {
                    // Milliseconds assume 16-bit samples at RATE: 16000 bytes gives 16000 × 1000 /
                    // 16000 = 1000 ms, and 1000L keeps the product in long.
                    Console.WriteLine("  TTS audio of " + s.Key + ": " + s.Value.Bytes + " bytes (" + s.Value.Bytes * 1000L / (RATE * 2) + " ms), last buffer " + (s.Value.Ended ? "flagged" : "missing"));
                }
            }
            else if (reply != null && reply.Name == "PDXQueryErrorReturned")
            {
                QueryError error = (QueryError)reply.Args[0];
                Console.WriteLine("  error " + error.Error + ": " + error.Description + " (parameter " + error.Parameter + ")");
            }
            else if (reply != null && reply.Name == "PDXQueryRetryReturned")
            {
                QueryRetry retry = (QueryRetry)reply.Args[0];
                Console.WriteLine("  retry " + retry.Name + ", cause " + retry.Cause + ", prompt \"" + retry.Prompt + "\"");
            }
            // Clean-up waits for resourceUnloaded and disconnected but ignores whether they
            // arrive.
            resource.freeResource(0);
            listener.WaitFor(SessionCommand.TIMEOUT, "resourceUnloaded");
            manager.shutdown();
            listener.WaitFor(SessionCommand.TIMEOUT, "disconnected");
            // Exit code 0 for a result, error or retry reply; 1 for a command event or no reply.
            return reply != null && reply.Name != "PDXCommandEvent" ? 0 : 1;
        }

        /// <summary>
        /// The name is the text between the first ':' and the first '=', so text:greeting=hello
        /// gives greeting; an argument with no '=' after its ':' makes Substring throw.
        /// </summary>
        private static string Name(string arg)
        {
            int colon = arg.IndexOf(':');
            int eq = arg.IndexOf('=');
            return arg.Substring(colon + 1, eq - colon - 1);
        }

        private static string Value(string arg)
        {
            // Everything after the first '=', so the value may hold ':' or '='; with no '=',
            // IndexOf gives -1 and the whole argument comes back.
            return arg.Substring(arg.IndexOf('=') + 1);
        }

        /// <summary>Makes the parameter the argument names and sends it (and, for audio, its samples).</summary>
        private static void Send(NMASResource resource, Command command, string arg, Dictionary<string, AudioCounter> speech)
        {
            // The kind is the text before the first ':'; an argument without ':' makes Substring
            // throw.
            string kind = arg.Substring(0, arg.IndexOf(':'));
            string name = Name(arg);
            string value = Value(arg);
            switch (kind)
            {
                case "text":
                    command.sendParam(resource.createPDXTextParam(name, value));
                    break;
                case "choice":
                    command.sendParam(resource.createPDXChoiceParam(name, value));
                    break;
                case "data":
                    // The value is hex, and Convert.FromHexString throws on odd length or non-hex
                    // characters.
                    command.sendParam(resource.createPDXDataParam(name, Convert.FromHexString(value)));
                    break;
                case "dict":
                    command.sendParam(resource.createPDXDictParam(name, Dict(resource, value)));
                    break;
                case "seq":
                    // one dictionary per '/': the first starts the sequence, the last ends it
                    string[] items = value.Split('/');
                    // For seq:s=a:1/b:2/c:3, a:1 goes as start, b:2 as chunk and c:3 as end; with
                    // a single item only the start is sent.
                    for (int i = 0; i < items.Length; i++)
                    {
                        Dictionary d = Dict(resource, items[i]);
                        command.sendParam(i == 0 ? resource.createPDXSeqStartParam(name, d)
                            : i == items.Length - 1 ? resource.createPDXSeqEndParam(name, d) : resource.createPDXSeqChunkParam(name, d));
                    }
                    break;
                case "audio":
                    AudioParam audio = resource.createPDXAudioParam(name);
                    // The audio parameter is sent first, then used as the sink that Feed fills
                    // with the WAV at RATE.
                    command.sendParam(audio);
                    AudioInCommand.Feed(audio, AudioInCommand.Pcm(value, RATE));
                    break;
                case "tts":
                    Dictionary tts = resource.createPDXDictionary();
                    tts.addUTF8String("text", value);
                    // Kept under the parameter's name, so a second tts argument with the same name
                    // replaces the earlier counter.
                    speech[name] = new AudioCounter();
                    command.sendParam(resource.createPDXTTSParam(name, tts, speech[name]));
                    break;
                case "enroll":
                    command.sendEnrollmentAudio(AudioInCommand.Pcm(value, RATE));
                    break;
                default:
                    // Nothing in Run catches this, so an unknown kind ends the run with the
                    // exception.
                    throw new ArgumentException("unknown parameter kind: " + arg);
            }
        }

        /// <summary>A dictionary from key:value pairs apart by commas; a value that is a number is an integer.</summary>
        private static Dictionary Dict(NMASResource resource, string pairs)
        {
            Dictionary d = resource.createPDXDictionary();
            // For a:1,b:hello, a is added as the integer 1 and b as the string hello. Empty pairs
            // from doubled commas are dropped, Split(':', 2) keeps later colons in the value, and
            // a number outside int range stays a string.
            foreach (string pair in pairs.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(':', 2);
                int number;
                if (int.TryParse(kv[1], out number))
                {
                    d.addInteger(kv[0], number);
                }
                else
                {
                    d.addUTF8String(kv[0], kv[1]);
                }
            }
            return d;
        }

        /// <summary>A dictionary's entries by their PDX type (a sequence is shown as the dictionaries it holds).</summary>
        public static string Describe(PDXDictionary d)
        {
            // Each key's type code picks the matching getter, and any other code prints null. A
            // nested dictionary, and each dictionary in a sequence, is described by the same
            // method in turn.
            List<string> entries = new List<string>();
            IEnumerator keys = d.keys();
            while (keys.MoveNext())
            {
                string key = (string)keys.Current;
                string value;
                switch (d.getType(key))
                {
                    case 0xC0: value = d.getInteger(key).ToString(); break;
                    case 0x04: value = "0x" + Convert.ToHexString(d.getByteString(key)).ToLower(); break;
                    case 0xC1: value = "\"" + d.getUTF8String(key) + "\""; break;
                    case 0x16: value = "'" + d.getAsciiString(key) + "'"; break;
                    case 0xE0: value = Describe((PDXDictionary)d.getDictionary(key)); break;
                    case 0x10:
                        Sequence s = d.getSequence(key);
                        value = "[" + string.Join(", ", Enumerable.Range(0, s.size()).Select(i => Describe((PDXDictionary)s.getDictionary(i)))) + "]";
                        break;
                    default: value = "null"; break;
                }
                entries.Add(key + "=" + value);
            }
            return "{" + string.Join(", ", entries) + "}";
        }
    }
}
