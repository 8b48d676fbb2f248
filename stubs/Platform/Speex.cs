// Stand-in for org.xiph.speex (the managed Speex codec the phone app shipped).
using System;

namespace org.xiph.speex
{
    public class SpeexEncoder
    {
        public virtual bool init(int mode, int quality, int sampleRate, int channels)
        {
            throw new NotImplementedException();
        }

        public virtual Encoder getEncoder()
        {
            throw new NotImplementedException();
        }

        public virtual int getFrameSize()
        {
            throw new NotImplementedException();
        }

        public virtual bool processData(short[] data, int offset, int len)
        {
            throw new NotImplementedException();
        }

        public virtual int getProcessedData(byte[] data, int offset)
        {
            throw new NotImplementedException();
        }
    }

    public interface Encoder
    {
        void setVbr(bool vbr);
        void setVad(bool vad);
        float getRelativeQuality();
    }

    public class SpeexDecoder
    {
        public virtual bool init(int mode, int sampleRate, int channels, bool enhanced)
        {
            throw new NotImplementedException();
        }

        public virtual void processData(byte[] data, int offset, int len)
        {
            throw new NotImplementedException();
        }

        public virtual int processData(bool lost)
        {
            throw new NotImplementedException();
        }

        public virtual int getProcessedDataByteSize()
        {
            throw new NotImplementedException();
        }

        public virtual int getProcessedData(byte[] data, int offset)
        {
            throw new NotImplementedException();
        }
    }
}
