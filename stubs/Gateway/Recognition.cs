// Stand-in for the speech gateway: grammars, recognition and dictation. It recognizes no speech: its answers
// are computed from what it received (the grammars used, the length and loudness of the audio, the
// stretches of sound in it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using com.normenex.taldemex.client.sdk.common.protocols;

namespace Gateway
{
    public partial class GatewaySession
    {
        private const short STATUS_FAILED = 407;
        private const short CAUSE_SUCCESS = 0;
        private const short CAUSE_NO_INPUT_TIMEOUT = 2;
        private const short CAUSE_GRAMMAR_LOAD_FAILURE = 4;
        private const short CAUSE_GRAMMAR_COMPILATION_FAILURE = 5;
        private const short CAUSE_NO_GRAMMAR_DEFINED = 16;

        private readonly Dictionary<string, byte[]> grammars = new Dictionary<string, byte[]>();

        /// <summary>The completion cause that keeps this grammar from being used, or success.</summary>
        private static short CheckGrammar(string type, byte[] grammar)
        {
            if (grammar == null || grammar.Length == 0)
            {
                return CAUSE_GRAMMAR_LOAD_FAILURE;
            }
            if (type == "xml")
            {
                try
                {
                    XDocument.Parse(Encoding.UTF8.GetString(grammar));
                }
                catch (XmlException)
                {
                    return CAUSE_GRAMMAR_COMPILATION_FAILURE;
                }
            }
            return CAUSE_SUCCESS;
        }

        private void OnLoadGrammar(BcpRequest request)
        {
            foreach (XElement g in request.Xml.Element("g").Elements())
            {
                byte[] grammar = request.Part(g.Element("d").Value);
                short cause = CheckGrammar(g.Element("t").Value, grammar);
                if (cause != CAUSE_SUCCESS)
                {
                    SendResponse(request, STATUS_FAILED, cause);
                    return;
                }
                grammars[g.Element("i").Value] = grammar;
            }
            SendResponse(request, STATUS_OK, CAUSE_SUCCESS);
        }

        private void OnRecognize(BcpRequest request)
        {
            List<string> used = new List<string>();
            XElement preloaded = request.Xml.Element("i");
            foreach (XElement id in preloaded == null ? Enumerable.Empty<XElement>() : preloaded.Elements())
            {
                if (!grammars.ContainsKey(id.Value))
                {
                    SendResponse(request, STATUS_FAILED, CAUSE_GRAMMAR_LOAD_FAILURE);
                    return;
                }
                used.Add(id.Value);
            }
            foreach (XElement inline in request.Xml.Elements().Where(e => e.Name == "xml" || e.Name == "uri"))
            {
                short cause = CheckGrammar(inline.Name.LocalName, request.Part((string)inline.Attribute("v")));
                if (cause != CAUSE_SUCCESS)
                {
                    SendResponse(request, STATUS_FAILED, cause);
                    return;
                }
                used.Add((string)inline.Attribute("p"));
            }
            string resource;
            bool dictation = resources.TryGetValue(request.TranId, out resource) && resource == "dict";
            if (!dictation && used.Count == 0)
            {
                SendResponse(request, STATUS_FAILED, CAUSE_NO_GRAMMAR_DEFINED);
                return;
            }
            SendResponse(request, STATUS_OK, CAUSE_SUCCESS);
            WhenAudioEnds(int.Parse(request.Xml.Element("aid").Value), heard =>
            {
                if (heard.Stretches.Count == 0)
                {
                    SendRecognitionComplete(request, CAUSE_NO_INPUT_TIMEOUT, null);
                }
                else if (dictation)
                {
                    SendRecognitionComplete(request, CAUSE_SUCCESS, DictationXml(heard));
                }
                else
                {
                    SendRecognitionComplete(request, CAUSE_SUCCESS, Encoding.UTF8.GetBytes("grammar=" + string.Join(",", used)
                        + " audio_ms=" + heard.LengthMs + " sounds=" + heard.Stretches.Count + " peak_dbfs=" + heard.PeakDbfs));
                }
            });
        }

        /// <summary>A dictation result as XMLResultsHandler reads it: one word per stretch of sound, with its timing.</summary>
        private static byte[] DictationXml(HeardAudio heard)
        {
            string words = string.Join(" ", heard.Stretches.Select(s => "sound" + (s.EndMs - s.BeginMs) + "ms"));
            string timing = string.Join(",", heard.Stretches.Select(s => s.BeginMs + "-" + s.EndMs));
            double confidence = Math.Round(heard.Stretches.Max(s => s.Peak) / 32768.0, 2);
            return Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><result><interpretation grammar=\"dictation\" confidence=\""
                + confidence.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" timing=\"" + timing + "\"><input>" + words
                + "</input></interpretation><NSS_Audio_Statistics><InputAudioLength>" + heard.LengthMs
                + "</InputAudioLength></NSS_Audio_Statistics></result>");
        }

        private void SendRecognitionComplete(BcpRequest request, short cause, byte[] result)
        {
            byte[] blob = result == null ? new byte[0]
                : new[] { ProtocolDefines.XMODE_BCP_RECOGNITION_RESULT_TYPE_NSS }.Concat(Int(result.Length)).Concat(result).ToArray();
            SendBcp(ProtocolDefines.XMODE_BCP_COMMAND_RECOGNITION_COMPLETE, new[] { request.TranId }, Int(request.RequestId), Short(cause), Int(blob.Length), blob);
        }
    }
}
