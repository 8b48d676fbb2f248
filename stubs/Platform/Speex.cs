// Stand-in for org.xiph.speex (the managed Speex codec the phone app shipped): hands the work on to
// Debian's libspeex (package libspeex1) through DllImport. Only the members AudioSystemOEM calls.
using System;
using System.Runtime.InteropServices;

namespace org.xiph.speex
{
    internal static class Native
    {
        private const string LIB = "libspeex.so.1";
        internal const int SET_ENH = 0;
        internal const int GET_FRAME_SIZE = 3;
        internal const int SET_QUALITY = 4;
        internal const int SET_VBR = 12;
        internal const int SET_VAD = 30;
        internal const int GET_RELATIVE_QUALITY = 29;
        // SpeexBits is nine machine words or fewer; room to spare
        internal const int BITS_SIZE = 128;

        [DllImport(LIB)] internal static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(LIB)] internal static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(LIB)] internal static extern int speex_encoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(LIB)] internal static extern int speex_encoder_ctl(IntPtr state, int request, ref float value);
        [DllImport(LIB)] internal static extern int speex_encode_int(IntPtr state, short[] input, IntPtr bits);
        [DllImport(LIB)] internal static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(LIB)] internal static extern int speex_decoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(LIB)] internal static extern int speex_decode_int(IntPtr state, IntPtr bits, short[] output);
        [DllImport(LIB)] internal static extern void speex_bits_init(IntPtr bits);
        [DllImport(LIB)] internal static extern void speex_bits_reset(IntPtr bits);
        [DllImport(LIB)] internal static extern void speex_bits_read_from(IntPtr bits, byte[] bytes, int len);
        [DllImport(LIB)] internal static extern void speex_bits_insert_terminator(IntPtr bits);
        [DllImport(LIB)] internal static extern int speex_bits_write(IntPtr bits, byte[] bytes, int maxLen);

        internal static IntPtr newBits()
        {
            IntPtr bits = Marshal.AllocHGlobal(BITS_SIZE);
            speex_bits_init(bits);
            return bits;
        }
    }

    public class SpeexEncoder
    {
        private IntPtr state;
        private IntPtr bits;
        private int frameSize;
        private Encoder encoder;

        /// <summary>mode 0 narrowband (8 kHz), 1 wideband (16 kHz).</summary>
        public virtual bool init(int mode, int quality, int sampleRate, int channels)
        {
            // The stub ignores sampleRate and channels: the mode alone sets the rate, and
            // processData always encodes one mono frame. The managed org.xiph.speex encoder
            // instead stores both values and encodes stereo input when channels is 2.
            state = Native.speex_encoder_init(Native.speex_lib_get_mode(mode));
            bits = Native.newBits();
            Native.speex_encoder_ctl(state, Native.SET_QUALITY, ref quality);
            Native.speex_encoder_ctl(state, Native.GET_FRAME_SIZE, ref frameSize);
            encoder = new Encoder(state);
            return state != IntPtr.Zero;
        }

        public virtual Encoder getEncoder()
        {
            return encoder;
        }

        public virtual int getFrameSize()
        {
            return frameSize;
        }

        /// <summary>Encodes one frame; its bits join those encoded since the last getProcessedData.</summary>
        public virtual bool processData(short[] data, int offset, int len)
        {
            short[] frame = new short[frameSize];
            Array.Copy(data, offset, frame, 0, Math.Min(len, frameSize));
            Native.speex_encode_int(state, frame, bits);
            return true;
        }

        /// <summary>Writes the frames encoded since the last call (closed with the terminator) and returns their byte count.</summary>
        public virtual int getProcessedData(byte[] data, int offset)
        {
            Native.speex_bits_insert_terminator(bits);
            byte[] packet = new byte[data.Length - offset];
            int n = Native.speex_bits_write(bits, packet, packet.Length);
            Native.speex_bits_reset(bits);
            Array.Copy(packet, 0, data, offset, n);
            return n;
        }
    }

    public class Encoder
    {
        private readonly IntPtr state;

        internal Encoder(IntPtr state)
        {
            this.state = state;
        }

        public virtual void setVbr(bool vbr)
        {
            int on = vbr ? 1 : 0;
            Native.speex_encoder_ctl(state, Native.SET_VBR, ref on);
        }

        public virtual void setVad(bool vad)
        {
            int on = vad ? 1 : 0;
            Native.speex_encoder_ctl(state, Native.SET_VAD, ref on);
        }

        /// <summary>The codec's own estimate of the last frame's quality (its VBR analysis).</summary>
        public virtual float getRelativeQuality()
        {
            float quality = 0;
            Native.speex_encoder_ctl(state, Native.GET_RELATIVE_QUALITY, ref quality);
            return quality;
        }
    }

    public class SpeexDecoder
    {
        private IntPtr state;
        private IntPtr bits;
        private short[] frame;
        private int decoded;

        public virtual bool init(int mode, int sampleRate, int channels, bool enhanced)
        {
            // The stub also ignores sampleRate and channels here, so decoding always produces one
            // mono frame per call, unlike the managed decoder, which can handle stereo.
            state = Native.speex_decoder_init(Native.speex_lib_get_mode(mode));
            if (state == IntPtr.Zero)
            {
                return false;
            }
            bits = Native.newBits();
            int enh = enhanced ? 1 : 0;
            int frameSize = 0;
            Native.speex_decoder_ctl(state, Native.SET_ENH, ref enh);
            Native.speex_decoder_ctl(state, Native.GET_FRAME_SIZE, ref frameSize);
            frame = new short[frameSize];
            return true;
        }

        /// <summary>Takes a packet; its frames are decoded one per processData(bool) call.</summary>
        public virtual void processData(byte[] data, int offset, int len)
        {
            byte[] packet = new byte[len];
            Array.Copy(data, offset, packet, 0, len);
            Native.speex_bits_read_from(bits, packet, len);
        }

        /// <summary>Decodes the next frame of the packet (or conceals a lost one); negative once the packet is used up.</summary>
        public virtual int processData(bool lost)
        {
            int status = Native.speex_decode_int(state, lost ? IntPtr.Zero : bits, frame);
            decoded = status >= 0 ? frame.Length * 2 : 0;
            return status;
        }

        public virtual int getProcessedDataByteSize()
        {
            return decoded;
        }

        /// <summary>Writes the last decoded frame as 16-bit little-endian PCM.</summary>
        public virtual int getProcessedData(byte[] data, int offset)
        {
            Buffer.BlockCopy(frame, 0, data, offset, decoded);
            return decoded;
        }
    }
}
