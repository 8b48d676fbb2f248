/*
 * xUnit tests that drive a TTS resource over a connection supplied by the shared SpeechFixture and
 * check the audio it produces. The audio goes either into the in-memory Sink or into a Player.
 * Each test connects with a codec, creates the resource, optionally creates and starts a player,
 * calls generateAudio, and then blocks on listener events by name in the order they are expected.
 * Player tests point DynamicSoundEffectInstance.OutputFile at a temp file first. They then read
 * that file back as WAV and compare its sample count with what GatewaySession.Synthesize gives for
 * the same text and rate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.audioplayback;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.tts;
using Example;
using Gateway;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using tts_cause = com.normenex.taldemex.client.sdk.components.resource.tts.COMPLETION_CAUSE;

namespace Taldemex.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests do not run in
    /// parallel with each other.
    /// </summary>
    [Collection("speech")]
    public class AudioOutTests : IDisposable
    {
        private const string Short = "hello there";
        private const string Long = "a much longer sentence for the speaker to say";
        private readonly SpeechFixture fixture;

        public AudioOutTests(SpeechFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// xUnit makes and disposes one instance of this class per test, so this runs after every
        /// test and hands clean-up back to the fixture.
        /// </summary>
        public void Dispose()
        {
            fixture.CloseLast();
        }

        /// <summary>The app's own sink: keeps the audio it is given.</summary>
        internal class Sink : TALDEMEXAudioSink
        {
            /// <summary>
            /// Collects every buffer in arrival order; its Length is what Generate reports as the
            /// amount of generated audio.
            /// </summary>
            public readonly MemoryStream Audio = new MemoryStream();
            /// <summary>
            /// Once any call passes isLastBuf, this stays true because it is only ever OR-ed.
            /// </summary>
            public bool Last;

            /// <summary>
            /// The lock keeps each stream write and flag update together when calls overlap. A null
            /// buffer adds no bytes but can still carry the last-buffer flag.
            /// </summary>
            public void addAudioBuf(byte[] buffer, bool isLastBuf)
            {
                lock (this)
                {
                    if (buffer != null)
                    {
                        Audio.Write(buffer, 0, buffer.Length);
                    }
                    Last |= isLastBuf;
                }
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 for the utterance; the type defaults to plain text, and SSML
        /// or URI is passed explicitly.
        /// </summary>
        private static Utterance Text(string text, Utterance.TYPE type = Utterance.TYPE.TXT)
        {
            return new Utterance(Encoding.UTF8.GetBytes(text), type);
        }

        /// <summary>
        /// Returns the manager as well, because player creation needs the same manager the resource
        /// was built on.
        /// </summary>
        private TTSResource Tts(AppListener listener, TALDEMEXDefines.Codec codec, out Manager manager)
        {
            manager = fixture.Connect(listener, codec);
            return TTSResourceFactory.createTTSResource(manager, listener, null, "tests");
        }

        /// <summary>
        /// Runs one generation and returns the byte count. The sink must be a Sink, or the cast
        /// throws InvalidCastException.
        /// </summary>
        private static long Generate(TTSResource resource, AppListener listener, TALDEMEXAudioSink sink, params Utterance[] utterances)
        {
            resource.generateAudio(new List<Utterance>(utterances), sink);
            // Waiting on both event names lets a failure end the wait too; the name check then
            // turns that failure into a test failure.
            Assert.Equal("generateAudioCompleted", SpeechFixture.Wait(listener, "generateAudioCompleted", "generateAudioFailed").Name);
            return ((Sink)sink).Audio.Length;
        }

        [Fact]
        public void GeneratedAudioReachesTheSinkAndFollowsTheText()
        {
            AppListener listener = new AppListener(false);
            Manager manager;
            // One resource serves all three generations below, each writing into its own sink.
            TTSResource resource = Tts(listener, TALDEMEXDefines.Codec.PCM16Bit8K, out manager);
            Sink shortSink = new Sink(), longSink = new Sink(), ssmlSink = new Sink();
            long shortBytes = Generate(resource, listener, shortSink, Text(Short));
            long longBytes = Generate(resource, listener, longSink, Text(Long));
            long ssmlBytes = Generate(resource, listener, ssmlSink, Text("<speak>" + Short + "</speak>", Utterance.TYPE.SSML));

            Assert.True(shortSink.Last && longSink.Last);
            // The long text has 45 characters against 11, so its audio is expected to be more than
            // twice as long; the message shows both counts if it is not.
            Assert.True(longBytes > 2 * shortBytes, shortBytes + " then " + longBytes);
            // SSML tags around the same text must add no audio.
            Assert.Equal(shortBytes, ssmlBytes);
        }

        [Fact]
        public void UtterancesTheGatewayCannotSpeakFail()
        {
            AppListener listener = new AppListener(false);
            Manager manager;
            TTSResource resource = Tts(listener, TALDEMEXDefines.Codec.PCM16Bit8K, out manager);
            // Null arguments throw synchronously, before any listener event is raised.
            Assert.Throws<NullReferenceException>(() => resource.generateAudio(null, new Sink()));
            Assert.Throws<NullReferenceException>(() => resource.generateAudio(new List<Utterance>(), null));

            // Whitespace-only text reaches the gateway and comes back as a failure event instead
            // of an exception.
            resource.generateAudio(new List<Utterance> { Text(" ") }, new Sink());
            AppListener.Event failed = SpeechFixture.Wait(listener, "generateAudioCompleted", "generateAudioFailed");
            // Args[0] must be 407 and Args[1] the TTS_ERROR completion cause, both boxed as short.
            Assert.Equal(new object[] { (short)407, (short)tts_cause.TTS_ERROR }, new[] { failed.Args[0], failed.Args[1] });
            resource.generateAudio(new List<Utterance> { Text("file:///prompts/welcome.txt", Utterance.TYPE.URI) }, new Sink());
            // A URI utterance is reported with the URI_FAILURE cause, again in Args[1].
            Assert.Equal((short)tts_cause.URI_FAILURE, SpeechFixture.Wait(listener, "generateAudioFailed").Args[1]);
        }

        private static int PlayedSamples(string wav)
        {
            int rate;
            // The sample rate read from the file is ignored; only the number of samples counts.
            return Wav.Read(wav, out rate).Length;
        }

        [Theory]
        [InlineData(TALDEMEXDefines.Codec.PCM16Bit8K, Short, 8000)]
        [InlineData(TALDEMEXDefines.Codec.SPEEX_WB_R4, Long, 16000)]
        public void PlayerPlaysTheGeneratedAudio(TALDEMEXDefines.Codec codec, string text, int rate)
        {
            // Set before the player is created, so that the played audio is written to this file.
            DynamicSoundEffectInstance.OutputFile = Path.GetTempFileName();
            AppListener listener = new AppListener(false);
            Manager manager;
            TTSResource resource = Tts(listener, codec, out manager);
            Player player = TALDEMEXAudioManager.createPlayer(listener, manager, null);
            Assert.False(player.isBluetoothHeadsetConnected());
            player.start();
            // The player itself is passed as the sink, so generated buffers go straight to
            // playback.
            resource.generateAudio(new List<Utterance> { Text(text) }, player);
            // The events are awaited in the order STARTED, generation completed, first buffer
            // played, and finally STOPPED or PLAYBACK_ERROR.
            SpeechFixture.Wait(listener, "STARTED");
            SpeechFixture.Wait(listener, "generateAudioCompleted");
            SpeechFixture.Wait(listener, "BUFFER_PLAYED");
            Assert.Equal("STOPPED", SpeechFixture.Wait(listener, "STOPPED", "PLAYBACK_ERROR").Name);

            // what was spoken, plus the silence played while it was on its way
            int spoken = GatewaySession.Synthesize(text, rate).Length;
            int played = PlayedSamples(DynamicSoundEffectInstance.OutputFile);
            // Allows up to 1/50 s fewer samples and up to one second more. At 8000 Hz with 10000
            // spoken samples, that accepts 9840 to 18000.
            Assert.InRange(played, spoken - rate / 50, spoken + rate);
            File.Delete(DynamicSoundEffectInstance.OutputFile);
        }

        [Fact]
        public void WithoutAMicrophoneThePlayerPlaysAndTheRecorderFails()
        {
            // The static flag is reset in finally so that later tests see a microphone again.
            Microphone.Present = false;
            try
            {
                AppListener listener = new AppListener(false);
                Manager manager;
                TTSResource resource = Tts(listener, TALDEMEXDefines.Codec.PCM16Bit8K, out manager);
                // The recorder comes from the audiorecord namespace and records into a Sink.
                // Without a microphone, record must raise RECORD_ERROR rather than STARTED.
                com.normenex.taldemex.client.sdk.components.audiorecord.TALDEMEXAudioManager.createRecorder(listener, new Sink(), manager, null).record();
                Assert.Equal("RECORD_ERROR", SpeechFixture.Wait(listener, "STARTED", "RECORD_ERROR").Name);
                Player player = TALDEMEXAudioManager.createPlayer(listener, manager, null);
                player.start();
                resource.generateAudio(new List<Utterance> { Text(Short) }, player);
                // Playback does not depend on the microphone, so the player still runs through to
                // STOPPED.
                Assert.Equal("STOPPED", SpeechFixture.Wait(listener, "STOPPED", "PLAYBACK_ERROR").Name);
            }
            finally
            {
                Microphone.Present = true;
            }
        }

        [Fact]
        public void PlayerStoppedDuringPlayStopsTheSpeaker()
        {
            DynamicSoundEffectInstance.OutputFile = Path.GetTempFileName();
            AppListener listener = new AppListener(false);
            Manager manager;
            TTSResource resource = Tts(listener, TALDEMEXDefines.Codec.PCM16Bit8K, out manager);
            Player player = TALDEMEXAudioManager.createPlayer(listener, manager, null);
            player.start();
            resource.generateAudio(new List<Utterance> { Text(Long) }, player);
            // The test waits until at least one buffer has played before stopping, so the stop
            // happens mid-playback.
            SpeechFixture.Wait(listener, "BUFFER_PLAYED");
            player.stop();
            Assert.Equal("STOPPED", SpeechFixture.Wait(listener, "STOPPED", "PLAYBACK_ERROR").Name);
            // At 8000 Hz, stopping early must leave at most half the samples of the full long
            // utterance in the file; zero is accepted.
            Assert.InRange(PlayedSamples(DynamicSoundEffectInstance.OutputFile), 0, GatewaySession.Synthesize(Long, 8000).Length / 2);
            File.Delete(DynamicSoundEffectInstance.OutputFile);
        }
    }
}
