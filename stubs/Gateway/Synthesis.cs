// Stand-in for the speech gateway: text to speech. A plain synthesis, no recorded answer: each word is a
// short tone whose length follows the word and whose pitch comes from its letters, sent as VAP play packets
// in the session codec.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.util;
using org.xiph.speex;

namespace Gateway
{
    public partial class GatewaySession
    {
        private const short TTS_SUCCESS = 0;
        private const short TTS_PARSE_FAILURE = 2;
        private const short TTS_URI_FAILURE = 3;
        private const short TTS_ERROR = 4;
        private const int FRAMES_PER_PACKET = 10;

        /// <summary>The text to speak of one utterance, or the completion cause that keeps it from being spoken.</summary>
        private static string UtteranceText(string type, byte[] content, out short cause)
        {
            cause = TTS_SUCCESS;
            string text = content == null ? "" : Encoding.UTF8.GetString(content);
            try
            {
                if (type == "ssml")
                {
                    text = XElement.Parse(text).Value;
                }
                else if (type == "uri")
                {
                    // only data: URIs can be read here
                    Uri uri = new Uri(text);
                    if (uri.Scheme != "data")
                    {
                        cause = TTS_URI_FAILURE;
                        return null;
                    }
                    text = Uri.UnescapeDataString(uri.AbsolutePath.Substring(uri.AbsolutePath.IndexOf(',') + 1));
                }
            }
            catch (Exception e) when (e is XmlException || e is UriFormatException)
            {
                cause = type == "uri" ? TTS_URI_FAILURE : TTS_PARSE_FAILURE;
                return null;
            }
            if (text.Trim().Length == 0)
            {
                cause = TTS_ERROR;
                return null;
            }
            return text;
        }

        private void OnGenerateAudio(BcpRequest request)
        {
            int audioId = int.Parse(request.Xml.Element("aid").Value);
            StringBuilder all = new StringBuilder();
            foreach (XElement p in request.Xml.Element("p").Elements())
            {
                short cause;
                string text = UtteranceText(p.Element("t").Value, request.Part(p.Element("d").Value), out cause);
                if (text == null)
                {
                    SendGenerateAudioComplete(request, audioId, cause);
                    return;
                }
                all.Append(text).Append(' ');
            }
            if (all.Length == 0)
            {
                SendGenerateAudioComplete(request, audioId, TTS_ERROR);
                return;
            }
            Speak(audioId, all.ToString());
            SendGenerateAudioComplete(request, audioId, TTS_SUCCESS);
        }

        private void SendGenerateAudioComplete(BcpRequest request, int audioId, short cause)
        {
            SendBcp(ProtocolDefines.XMODE_BCP_COMMAND_GENERATE_AUDIO_COMPLETE, new[] { request.TranId }, Int(request.RequestId), Int(audioId), Short(cause));
        }

        /// <summary>Sends the text, spoken, as VAP play packets under the audio id, then play end.</summary>
        protected void Speak(int audioId, string text)
        {
            TALDEMEXDefines.Codec sessionCodec = (TALDEMEXDefines.Codec)codec;
            bool speex = Util.isSpeexCodec(sessionCodec);
            bool narrow = speex && IsSpeexNarrowband(sessionCodec);
            short[] pcm = Synthesize(text, speex ? (narrow ? 8000 : 16000) : PcmRate(sessionCodec));
            if (speex)
            {
                SpeexEncoder encoder = new SpeexEncoder();
                encoder.init(narrow ? 0 : 1, 8, narrow ? 8000 : 16000, 1);
                int frame = encoder.getFrameSize();
                for (int pos = 0; pos < pcm.Length; pos += frame * FRAMES_PER_PACKET)
                {
                    for (int f = pos; f < Math.Min(pcm.Length, pos + frame * FRAMES_PER_PACKET); f += frame)
                    {
                        encoder.processData(pcm, f, Math.Min(frame, pcm.Length - f));
                    }
                    byte[] packet = new byte[frame * FRAMES_PER_PACKET];
                    int len = encoder.getProcessedData(packet, 0);
                    SendPlay(audioId, LengthPrefix(len).Concat(packet.Take(len)).ToArray());
                }
            }
            else
            {
                byte[] bytes = new byte[pcm.Length * 2];
                Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
                for (int pos = 0; pos < bytes.Length; pos += 3200)
                {
                    SendPlay(audioId, bytes.Skip(pos).Take(3200).ToArray());
                }
            }
            SendVap(ProtocolDefines.XMODE_VAP_COMMAND_PLAY_END, Int(audioId));
        }

        private void SendPlay(int audioId, byte[] audio)
        {
            SendVap(ProtocolDefines.XMODE_VAP_COMMAND_PLAY, Int(audioId).Concat(Int(audio.Length)).Concat(audio).ToArray());
        }

        /// <summary>A Speex packet's length in 7-bit groups, all but the last with the high bit set.</summary>
        private static byte[] LengthPrefix(int len)
        {
            return len < 128 ? new[] { (byte)len } : new[] { (byte)(0x80 | (len >> 7)), (byte)(len & 0x7F) };
        }

        /// <summary>One tone per word: 150 ms plus 40 ms a letter, its pitch from the letters; 100 ms between words.</summary>
        public static short[] Synthesize(string text, int sampleRate)
        {
            MemoryStream samples = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(samples);
            foreach (string word in text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double pitch = 200 + word.Sum(c => (int)c) % 600;
                int length = sampleRate * (150 + 40 * word.Length) / 1000;
                int fade = sampleRate / 100;
                for (int i = 0; i < length; i++)
                {
                    double envelope = Math.Min(1.0, Math.Min(i, length - i) / (double)fade);
                    writer.Write((short)(8000 * envelope * Math.Sin(2 * Math.PI * pitch * i / sampleRate)));
                }
                for (int i = 0; i < sampleRate / 10; i++)
                {
                    writer.Write((short)0);
                }
            }
            short[] pcm = new short[samples.Length / 2];
            Buffer.BlockCopy(samples.ToArray(), 0, pcm, 0, pcm.Length * 2);
            return pcm;
        }
    }
}
