// Stand-in for Microsoft.Xna.Framework.Audio (the phone's microphone and speaker).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels
    {
        Mono = 1,
        Stereo = 2
    }

    public sealed class Microphone
    {
        public static Microphone Default
        {
            get { throw new NotImplementedException(); }
        }

        public TimeSpan BufferDuration
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public int SampleRate
        {
            get { throw new NotImplementedException(); }
        }

        public event EventHandler<EventArgs> BufferReady;

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public int GetData(byte[] buffer)
        {
            throw new NotImplementedException();
        }
    }

    public sealed class DynamicSoundEffectInstance : IDisposable
    {
        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<EventArgs> BufferNeeded;

        public void Play()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void SubmitBuffer(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
