// Stand-in for the speech gateway: NMAS PDX commands. A command opens with BCP begin (the QueryBegin
// dictionary), sends its parameters and enrollment audio as PDX messages in BCP data and closes with QueryEnd;
// the one reply (QueryResult, QueryError or QueryRetry) is computed from what it sent. The PDX messages are read
// and built with the library's own PDX classes.
using System;
using System.Collections.Generic;
using System.Linq;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.components.resource.impl.nmas;

namespace Gateway
{
    public partial class GatewaySession
    {
        // PDX message codes (as PDXMessage has them) and value tags (as PDXClass has them)
        private const short PDX_QUERY_BEGIN = 0x0202;
        private const short PDX_QUERY_PARAMETER = 0x0203;
        private const short PDX_QUERY_END = 0x0204;
        private const short PDX_ENROLLMENT_AUDIO = 0x0402;
        private const short PDX_QUERY_RESULT = 0x7101;
        private const short PDX_QUERY_ERROR = 0x7102;
        private const short PDX_QUERY_RETRY = 0x7105;
        private const short PDX_INT = 0xC0;
        private const short PDX_BYTES = 0x04;
        private const short PDX_UTF8 = 0xC1;
        private const short PDX_ASCII = 0x16;
        private const short PDX_DICT = 0xE0;
        // this stand-in's QueryError codes, and the QueryRetry cause EndpointerFailed (speech not detected)
        public const int PDX_ERROR_MISSING = 1;
        public const int PDX_ERROR_MALFORMED = 2;
        private const int PDX_RETRY_NO_SPEECH = 0;
        // the parameter kinds by their QueryParameter type (a dictionary holding an audio_id is a TTS parameter)
        private static readonly string[] PDX_KINDS = { "unknown", "audio", "text", "choice", "data", "dict", "seq", "seq", "seq" };

        /// <summary>A PDX command in progress: its QueryBegin, then what it sent.</summary>
        private class PdxCommand
        {
            public PDXMessage Begin;
            public List<PDXMessage> Parameters = new List<PDXMessage>();
            public int EnrollmentBytes;
        }

        private readonly Dictionary<byte, PdxCommand> pdxCommands = new Dictionary<byte, PdxCommand>();

        private void OnPdxBegin(BcpRequest request)
        {
            pdxCommands[request.TranId] = new PdxCommand { Begin = new PDXMessage(PDX_QUERY_BEGIN, request.Data) };
        }

        private void OnPdxData(BcpRequest request)
        {
            PdxCommand command;
            if (request.Data.Length < 2 || !pdxCommands.TryGetValue(request.TranId, out command))
            {
                return;
            }
            short code = (short)(request.Data[0] | request.Data[1] << 8);
            PDXMessage message = new PDXMessage(code, request.Data.Skip(2).ToArray());
            switch (code)
            {
                case PDX_QUERY_PARAMETER:
                    command.Parameters.Add(message);
                    break;
                case PDX_ENROLLMENT_AUDIO:
                    command.EnrollmentBytes += Is(message, "data", PDX_BYTES) ? message.getByteString("data").Length : 0;
                    break;
                case PDX_QUERY_END:
                    pdxCommands.Remove(request.TranId);
                    OnPdxQueryEnd(request, command);
                    break;
            }
        }

        /// <summary>An error at once; else, once every audio parameter's audio has ended, a retry or the result.</summary>
        private void OnPdxQueryEnd(BcpRequest request, PdxCommand command)
        {
            PDXMessage error = PdxCheck(command);
            if (error != null)
            {
                SendPdx(request, error);
                return;
            }
            List<int> bufferIds = command.Parameters.Where(p => PdxKind(p) == "audio").Select(p => p.getInteger("buffer_id")).Distinct().ToList();
            Dictionary<int, HeardAudio> heard = new Dictionary<int, HeardAudio>();
            if (bufferIds.Count == 0)
            {
                SendPdx(request, PdxAnswer(command, heard));
                return;
            }
            foreach (int bufferId in bufferIds)
            {
                int id = bufferId;
                WhenAudioEnds(id, audio =>
                {
                    heard[id] = audio;
                    if (heard.Count == bufferIds.Count)
                    {
                        SendPdx(request, PdxAnswer(command, heard));
                    }
                });
            }
        }

        /// <summary>A QueryError for the first malformed parameter or the first one the QueryBegin's `requires` names
        /// (`name[:kind],...`) that is missing or of another kind; null if there is none.</summary>
        private static PDXMessage PdxCheck(PdxCommand command)
        {
            foreach (PDXMessage p in command.Parameters)
            {
                if (!Is(p, "name", PDX_UTF8))
                {
                    return PdxError(PDX_ERROR_MALFORMED, "parameter without a UTF-8 name", "");
                }
                string wrong = PdxMalformed(p, PdxKind(p));
                if (wrong != null)
                {
                    return PdxError(PDX_ERROR_MALFORMED, wrong, p.getUTF8String("name"));
                }
            }
            foreach (string need in (PdxText(command.Begin, "requires") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = need.Split(':');
                PDXMessage p = command.Parameters.FirstOrDefault(x => x.getUTF8String("name") == parts[0]);
                if (p == null)
                {
                    return PdxError(PDX_ERROR_MISSING, "missing parameter " + parts[0], parts[0]);
                }
                if (parts.Length > 1 && PdxKind(p) != parts[1])
                {
                    return PdxError(PDX_ERROR_MALFORMED, parts[0] + " is a " + PdxKind(p) + " parameter, needs " + parts[1], parts[0]);
                }
            }
            return null;
        }

        private static string PdxKind(PDXDictionary p)
        {
            int type = Is(p, "type", PDX_INT) ? p.getInteger("type") : 0;
            if (type == 5 && Is(p, "dict", PDX_DICT) && p.getDictionary("dict").containsKey("audio_id"))
            {
                return "tts";
            }
            return type > 0 && type < PDX_KINDS.Length ? PDX_KINDS[type] : "unknown";
        }

        /// <summary>What a parameter lacks for its kind, or null.</summary>
        private static string PdxMalformed(PDXDictionary p, string kind)
        {
            switch (kind)
            {
                case "audio":
                    return Is(p, "buffer_id", PDX_INT) ? null : "audio parameter without an integer buffer_id";
                case "text":
                case "choice":
                    return Is(p, "text", PDX_UTF8) ? null : kind + " parameter without a UTF-8 text";
                case "data":
                    return Is(p, "data", PDX_BYTES) ? null : "data parameter without a byte string data";
                case "dict":
                case "seq":
                    return Is(p, "dict", PDX_DICT) ? null : kind + " parameter without a dictionary";
                case "tts":
                    PDXDictionary tts = (PDXDictionary)p.getDictionary("dict");
                    return Is(tts, "audio_id", PDX_INT) && PdxText(tts, "text") != null ? null : "tts parameter without an integer audio_id and a text";
            }
            return "parameter of unknown type";
        }

        /// <summary>A retry for the first audio parameter without a sound; else the result: `result_type` (the command),
        /// then per parameter name its text, choice, data bytes, dictionary, sequence of dictionaries, TTS dictionary (its
        /// text is spoken under its audio_id first) or, for audio, a dictionary of audio_ms, sounds and peak_dbfs.</summary>
        private PDXMessage PdxAnswer(PdxCommand command, Dictionary<int, HeardAudio> heard)
        {
            string commandName = PdxText(command.Begin, "command") ?? "";
            foreach (PDXMessage p in command.Parameters.Where(p => PdxKind(p) == "audio"))
            {
                if (heard[p.getInteger("buffer_id")].Stretches.Count == 0)
                {
                    PDXMessage retry = new PDXMessage(PDX_QUERY_RETRY);
                    retry.addUTF8String("name", commandName);
                    retry.addInteger("cause", PDX_RETRY_NO_SPEECH);
                    retry.addUTF8String("prompt", "no speech in " + p.getUTF8String("name"));
                    return retry;
                }
            }
            PDXMessage result = new PDXMessage(PDX_QUERY_RESULT);
            result.addUTF8String("result_type", commandName);
            Dictionary<string, PDXSequence> sequences = new Dictionary<string, PDXSequence>();
            foreach (PDXMessage p in command.Parameters)
            {
                string name = p.getUTF8String("name");
                switch (PdxKind(p))
                {
                    case "text":
                    case "choice":
                        result.addUTF8String(name, p.getUTF8String("text"));
                        break;
                    case "data":
                        result.addByteString(name, p.getByteString("data"));
                        break;
                    case "dict":
                        result.addDictionary(name, p.getDictionary("dict"));
                        break;
                    case "seq":
                        // a start parameter begins the sequence, chunks and the end add to it
                        if (p.getInteger("type") == 6 || !sequences.ContainsKey(name))
                        {
                            sequences[name] = new PDXSequence();
                            result.addSequence(name, sequences[name]);
                        }
                        sequences[name].addDictionary(p.getDictionary("dict"));
                        break;
                    case "tts":
                        PDXDictionary tts = (PDXDictionary)p.getDictionary("dict");
                        Speak(tts.getInteger("audio_id"), PdxText(tts, "text"));
                        result.addDictionary(name, tts);
                        break;
                    case "audio":
                        HeardAudio audio = heard[p.getInteger("buffer_id")];
                        PDXDictionary a = new PDXDictionary();
                        a.addInteger("audio_ms", audio.LengthMs);
                        a.addInteger("sounds", audio.Stretches.Count);
                        a.addInteger("peak_dbfs", audio.PeakDbfs);
                        result.addDictionary(name, a);
                        break;
                }
            }
            if (command.EnrollmentBytes > 0)
            {
                result.addInteger("enrollment_bytes", command.EnrollmentBytes);
            }
            return result;
        }

        private static PDXMessage PdxError(int error, string description, string parameter)
        {
            PDXMessage message = new PDXMessage(PDX_QUERY_ERROR);
            message.addInteger("error", error);
            message.addUTF8String("description", description);
            message.addUTF8String("parameter", parameter);
            return message;
        }

        private static bool Is(PDXDictionary d, string key, short type)
        {
            return d.containsKey(key) && d.getType(key) == type;
        }

        /// <summary>The entry as a string if it is UTF-8 or ASCII, else null.</summary>
        private static string PdxText(PDXDictionary d, string key)
        {
            return Is(d, key, PDX_UTF8) ? d.getUTF8String(key) : Is(d, key, PDX_ASCII) ? d.getAsciiString(key) : null;
        }

        /// <summary>BCP data under the command's tran id, carrying one PDX message (its code, then its dictionary).</summary>
        private void SendPdx(BcpRequest request, PDXMessage message)
        {
            byte[] data = message.toByteArray();
            SendBcp(ProtocolDefines.XMODE_BCP_COMMAND_BCP_DATA, new[] { request.TranId }, Int(request.RequestId), Int(data.Length), data);
        }
    }
}
