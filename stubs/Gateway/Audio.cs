// Stand-in for the speech gateway: the audio the client records (VAP record begin / record / record end),
// decoded to PCM, and the stretches of sound found in it.
using System;
using System.Collections.Generic;
using System.IO;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.protocols;
using com.normenex.taldemex.client.sdk.common.util;
using org.xiph.speex;

namespace Gateway
{
    /// <summary>A stretch of sound in the audio, in milliseconds, with its loudest sample.</summary>
    public class Stretch
    {
        public int BeginMs;
        public int EndMs;
        public int Peak;
    }

    /// <summary>Recorded audio as PCM, and what was heard in it.</summary>
    public class HeardAudio
    {
        private const int WINDOW_MS = 20;
        private const double SOUND_RMS = 300;
        private const int GAP_MS = 200;
        private const int MIN_SOUND_MS = 60;

        public short[] Pcm;
        public int SampleRate;
        public List<Stretch> Stretches = new List<Stretch>();

        public int LengthMs
        {
            get { return SampleRate == 0 ? 0 : (int)(Pcm.Length * 1000L / SampleRate); }
        }

        public HeardAudio(short[] pcm, int sampleRate)
        {
            Pcm = pcm;
            SampleRate = sampleRate;
            int window = sampleRate * WINDOW_MS / 1000;
            Stretch current = null;
            for (int start = 0; window > 0 && start + window <= pcm.Length; start += window)
            {
                double sum = 0;
                int peak = 0;
                for (int i = start; i < start + window; i++)
                {
                    sum += (double)pcm[i] * pcm[i];
                    peak = Math.Max(peak, Math.Abs((int)pcm[i]));
                }
                int ms = (int)(start * 1000L / sampleRate);
                if (Math.Sqrt(sum / window) < SOUND_RMS)
                {
                    continue;
                }
                if (current != null && ms - current.EndMs <= GAP_MS)
                {
                    current.EndMs = ms + WINDOW_MS;
                    current.Peak = Math.Max(current.Peak, peak);
                }
                else
                {
                    current = new Stretch { BeginMs = ms, EndMs = ms + WINDOW_MS, Peak = peak };
                    Stretches.Add(current);
                }
            }
            Stretches.RemoveAll(s => s.EndMs - s.BeginMs < MIN_SOUND_MS);
        }

        /// <summary>Loudness of the loudest stretch, in dB below full scale.</summary>
        public int PeakDbfs
        {
            get
            {
                int peak = 0;
                Stretches.ForEach(s => peak = Math.Max(peak, s.Peak));
                return peak == 0 ? -90 : (int)Math.Round(20 * Math.Log10(peak / 32768.0));
            }
        }
    }

    public partial class GatewaySession
    {
        private class AudioStream
        {
            public short Codec;
            public MemoryStream Data = new MemoryStream();
            public bool Ended;
            public Action<HeardAudio> OnEnd;
        }

        private readonly Dictionary<int, AudioStream> audioStreams = new Dictionary<int, AudioStream>();

        private AudioStream Stream(int audioId)
        {
            AudioStream stream;
            if (!audioStreams.TryGetValue(audioId, out stream))
            {
                stream = new AudioStream { Codec = codec };
                audioStreams[audioId] = stream;
            }
            return stream;
        }

        private void OnVap(short cmd, byte[] payload)
        {
            AudioStream stream = Stream(ByteConversion.bytesToInt(payload, 0));
            switch (cmd)
            {
                case ProtocolDefines.XMODE_VAP_COMMAND_RECORD_BEGIN:
                    stream.Codec = ByteConversion.bytesToShort(payload, 4);
                    break;
                case ProtocolDefines.XMODE_VAP_COMMAND_RECORD:
                    int len = ByteConversion.bytesToInt(payload, 4);
                    int pos = 8;
                    if (Util.isSpeexCodec((TALDEMEXDefines.Codec)stream.Codec))
                    {
                        // one Speex packet, behind its length in 7-bit groups
                        while ((payload[pos] & 0x80) != 0)
                        {
                            pos++;
                        }
                        pos++;
                        WriteInt(stream.Data, 8 + len - pos);
                    }
                    stream.Data.Write(payload, pos, 8 + len - pos);
                    break;
                case ProtocolDefines.XMODE_VAP_COMMAND_RECORD_END:
                    stream.Ended = true;
                    if (stream.OnEnd != null)
                    {
                        stream.OnEnd(Decode(stream));
                    }
                    break;
            }
        }

        /// <summary>Runs the action on the audio of this id once its record end has come (at once if it has).</summary>
        protected void WhenAudioEnds(int audioId, Action<HeardAudio> action)
        {
            AudioStream stream = Stream(audioId);
            if (stream.Ended)
            {
                action(Decode(stream));
            }
            else
            {
                stream.OnEnd = action;
            }
        }

        private static HeardAudio Decode(AudioStream stream)
        {
            TALDEMEXDefines.Codec codec = (TALDEMEXDefines.Codec)stream.Codec;
            byte[] data = stream.Data.ToArray();
            if (!Util.isSpeexCodec(codec))
            {
                short[] pcm = new short[data.Length / 2];
                Buffer.BlockCopy(data, 0, pcm, 0, pcm.Length * 2);
                return new HeardAudio(pcm, PcmRate(codec));
            }
            bool narrow = IsSpeexNarrowband(codec);
            SpeexDecoder decoder = new SpeexDecoder();
            decoder.init(narrow ? 0 : 1, narrow ? 8000 : 16000, 1, false);
            MemoryStream output = new MemoryStream();
            for (int pos = 0; pos + 4 <= data.Length;)
            {
                int len = BitConverter.ToInt32(data, pos);
                decoder.processData(data, pos + 4, len);
                pos += 4 + len;
                while (decoder.processData(false) >= 0)
                {
                    byte[] frame = new byte[decoder.getProcessedDataByteSize()];
                    output.Write(frame, 0, decoder.getProcessedData(frame, 0));
                }
            }
            short[] decoded = new short[output.Length / 2];
            Buffer.BlockCopy(output.ToArray(), 0, decoded, 0, decoded.Length * 2);
            return new HeardAudio(decoded, narrow ? 8000 : 16000);
        }

        protected static bool IsSpeexNarrowband(TALDEMEXDefines.Codec codec)
        {
            return codec <= TALDEMEXDefines.Codec.SPEEX_NB_R7;
        }

        protected static int PcmRate(TALDEMEXDefines.Codec codec)
        {
            switch (codec)
            {
                case TALDEMEXDefines.Codec.PCM16Bit11K: return 11025;
                case TALDEMEXDefines.Codec.PCM16_16K: return 16000;
                case TALDEMEXDefines.Codec.PCM16_32K: return 32000;
                default: return 8000;
            }
        }

        private static void WriteInt(MemoryStream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }
    }
}
