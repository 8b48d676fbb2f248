// Stand-in for Microsoft.Xna.Framework.Audio, the phone's microphone and speaker (devices).
// The microphone plays a WAV file named by a setting; the speaker writes what it plays to a WAV file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels
    {
        Mono = 1,
        Stereo = 2
    }

    /// <summary>16-bit mono WAV files, as the stand-ins read and write them.</summary>
    public static class Wav
    {
        public static short[] Read(string path, out int sampleRate)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                r.ReadBytes(12);
                sampleRate = 0;
                while (true)
                {
                    string id = new string(r.ReadChars(4));
                    int size = r.ReadInt32();
                    if (id == "fmt ")
                    {
                        byte[] fmt = r.ReadBytes(size);
                        if (BitConverter.ToInt16(fmt, 2) != 1 || BitConverter.ToInt16(fmt, 14) != 16)
                        {
                            throw new InvalidDataException(path + ": not 16-bit mono");
                        }
                        sampleRate = BitConverter.ToInt32(fmt, 4);
                    }
                    else if (id == "data")
                    {
                        byte[] data = r.ReadBytes(size);
                        short[] samples = new short[data.Length / 2];
                        Buffer.BlockCopy(data, 0, samples, 0, samples.Length * 2);
                        return samples;
                    }
                    else
                    {
                        r.ReadBytes(size);
                    }
                }
            }
        }

        public static void Write(string path, byte[] pcm, int sampleRate)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + pcm.Length); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(sampleRate); w.Write(sampleRate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(pcm.Length); w.Write(pcm);
            }
        }
    }

    /// <summary>
    /// The phone's microphone, 16-bit mono at 16 kHz. It plays the WAV file named by InputFile (or the
    /// environment variable MICROPHONE_WAV), then silence, one buffer per BufferDuration at the real-time pace.
    /// </summary>
    public sealed class Microphone
    {
        private static readonly Microphone defaultMicrophone = new Microphone();

        public static string InputFile = Environment.GetEnvironmentVariable("MICROPHONE_WAV");

        private readonly object sync = new object();
        private TimeSpan bufferDuration = TimeSpan.FromSeconds(1);
        private Thread thread;
        private byte[] ready = new byte[0];

        /// <summary>Whether the phone has a microphone (a setting); without one Default is null.</summary>
        public static bool Present = true;

        public static Microphone Default
        {
            get { return Present ? defaultMicrophone : null; }
        }

        public TimeSpan BufferDuration
        {
            get { return bufferDuration; }
            // Any duration is accepted here, unlike XNA, whose setter throws
            // ArgumentOutOfRangeException unless the value is 100 to 1000 ms in 10 ms steps.
            set { bufferDuration = value; }
        }

        public int SampleRate
        {
            get { return 16000; }
        }

        public event EventHandler<EventArgs> BufferReady;

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalSeconds * SampleRate) * 2;
        }

        public void Start()
        {
            lock (sync)
            {
                if (thread != null)
                {
                    return;
                }
                short[] samples = InputFile == null ? new short[0] : Resample(InputFile);
                thread = new Thread(() => Record(samples));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                thread = null;
            }
        }

        public int GetData(byte[] buffer)
        {
            lock (sync)
            {
                int n = Math.Min(buffer.Length, ready.Length);
                Array.Copy(ready, buffer, n);
                return n;
            }
        }

        private short[] Resample(string path)
        {
            int rate;
            short[] input = Wav.Read(path, out rate);
            short[] output = new short[(int)((long)input.Length * SampleRate / rate)];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = input[(int)((long)i * rate / SampleRate)];
            }
            return output;
        }

        private void Record(short[] samples)
        {
            Thread self = Thread.CurrentThread;
            Stopwatch clock = Stopwatch.StartNew();
            int bufferBytes = GetSampleSizeInBytes(bufferDuration);
            for (int n = 1; ; n++)
            {
                TimeSpan wait = TimeSpan.FromTicks(bufferDuration.Ticks * n) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                lock (sync)
                {
                    if (thread != self)
                    {
                        return;
                    }
                    ready = new byte[bufferBytes];
                    int first = (n - 1) * bufferBytes / 2;
                    if (first < samples.Length)
                    {
                        Buffer.BlockCopy(samples, first * 2, ready, 0, Math.Min(bufferBytes / 2, samples.Length - first) * 2);
                    }
                }
                Raise(BufferReady, this);
            }
        }

        /// <summary>Raises the event to each handler; one handler's failure does not keep it from the others.</summary>
        internal static void Raise(EventHandler<EventArgs> handlers, object sender)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (EventHandler<EventArgs> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(sender, EventArgs.Empty);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// The phone's speaker: plays the submitted 16-bit mono buffers at the real-time pace, asks for more with
    /// BufferNeeded while fewer than two are pending; when stopped, writes what it played (up to the moment of
    /// the stop) to the WAV file named by OutputFile (or the environment variable SPEAKER_WAV).
    /// </summary>
    public sealed class DynamicSoundEffectInstance : IDisposable
    {
        public static string OutputFile = Environment.GetEnvironmentVariable("SPEAKER_WAV");

        private readonly int sampleRate;
        private readonly Queue<byte[]> pending = new Queue<byte[]>();
        private readonly MemoryStream played = new MemoryStream();
        private readonly object sync = new object();
        private readonly Stopwatch clock = new Stopwatch();
        private Thread thread;
        private byte[] playing;
        private TimeSpan playingSince;

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
        {
            // The channels argument is ignored, so every buffer is handled as mono, unlike XNA,
            // which plays stereo when asked to. The sample rate is not checked either, where XNA
            // throws ArgumentOutOfRangeException outside 8000 to 48000 Hz.
            this.sampleRate = sampleRate;
        }

        public event EventHandler<EventArgs> BufferNeeded;

        public void Play()
        {
            lock (sync)
            {
                if (thread == null)
                {
                    clock.Start();
                    thread = new Thread(PlayLoop);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (thread != null && playing != null)
                {
                    int samples = (int)((clock.Elapsed - playingSince).TotalSeconds * sampleRate);
                    played.Write(playing, 0, Math.Min(playing.Length, samples * 2));
                    playing = null;
                }
                if (thread != null && OutputFile != null)
                {
                    Wav.Write(OutputFile, played.ToArray(), sampleRate);
                }
                thread = null;
                pending.Clear();
            }
        }

        public void SubmitBuffer(byte[] buffer, int offset, int count)
        {
            // The count is not checked for being positive or for covering whole samples, unlike
            // XNA, which throws ArgumentException in those cases.
            byte[] copy = new byte[count];
            Array.Copy(buffer, offset, copy, 0, count);
            lock (sync)
            {
                pending.Enqueue(copy);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void PlayLoop()
        {
            Thread self = Thread.CurrentThread;
            TimeSpan playedTime = TimeSpan.Zero;
            while (true)
            {
                int count;
                lock (sync)
                {
                    if (thread != self)
                    {
                        return;
                    }
                    count = pending.Count;
                }
                if (count < 2)
                {
                    Microphone.Raise(BufferNeeded, this);
                }
                byte[] buffer;
                lock (sync)
                {
                    if (thread != self)
                    {
                        return;
                    }
                    buffer = playing = pending.Count > 0 ? pending.Dequeue() : null;
                    playingSince = clock.Elapsed;
                }
                // the buffer takes its own length of time to play
                playedTime += TimeSpan.FromSeconds(buffer == null ? 0.02 : buffer.Length / 2.0 / sampleRate);
                TimeSpan wait = playedTime - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                lock (sync)
                {
                    if (thread != self)
                    {
                        return;
                    }
                    if (playing != null)
                    {
                        played.Write(playing, 0, playing.Length);
                        playing = null;
                    }
                }
            }
        }
    }
}
