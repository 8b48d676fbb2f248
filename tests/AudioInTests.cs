/*
 * Runs the recognition, dictation and recorder paths against a connection from the shared
 * SpeechFixture, mostly with the recorded file of two words or the silent file as audio. Each test
 * makes its own AppListener, connects through the fixture, starts an operation and then blocks on
 * named listener events, asserting on the event's name and arguments. The helpers Recognition and
 * RecordAndRecognize store the connection in the manager field, and later steps such as
 * createRecorder reuse it, so they must run first. After every test, Dispose closes the connection
 * the fixture opened last, so the next test starts on a fresh one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.audiorecord;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.impl.audiorecord;
using com.normenex.taldemex.client.sdk.oem;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.resource.dictation;
using com.normenex.taldemex.client.sdk.components.resource.recognition;
using com.normenex.taldemex.client.util.dictationresult;
using Example;
using Microsoft.Xna.Framework.Audio;
using org.xiph.speex;
using Xunit;
using recognition_cause = com.normenex.taldemex.client.sdk.components.resource.recognition.COMPLETION_CAUSE;

namespace Taldemex.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, never in parallel, so tests that
    /// share the speech fixture and the static Microphone.InputFile do not overlap.
    /// </summary>
    [Collection("speech")]
    public class AudioInTests : IDisposable
    {
        /// <summary>
        /// The audio files are looked up under a data folder beside the test binaries, so they must
        /// be copied to the build output.
        /// </summary>
        private static readonly string TwoWords = Path.Combine(AppContext.BaseDirectory, "data", "two-words.wav");
        private static readonly string Silence = Path.Combine(AppContext.BaseDirectory, "data", "silence.wav");
        private readonly SpeechFixture fixture;

        public AudioInTests(SpeechFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so this runs once
        /// per test.
        /// </summary>
        public void Dispose()
        {
            fixture.CloseLast();
        }

        private static Grammar XmlGrammar(string text)
        {
            return new Grammar(Encoding.UTF8.GetBytes(text), Grammar.GrammarType.XML);
        }

        /// <summary>
        /// Sets the manager field as a side effect; RecordAndRecognize relies on it when it builds
        /// the recorder.
        /// </summary>
        private RecognitionResource Recognition(AppListener listener, TALDEMEXDefines.Codec codec)
        {
            manager = fixture.Connect(listener, codec);
            return RecognitionResourceFactory.createRecognitionResource(manager, listener, null, "tests");
        }

        /// <summary>Recognizes with an inline grammar what the recorder records from the microphone.</summary>
        private Recorder RecordAndRecognize(AppListener listener, TALDEMEXDefines.Codec codec, string wav, params Parameter[] more)
        {
            // The microphone reads from this static path, so it must be set before the recorder
            // starts and applies to every later recording until it is changed.
            Microphone.InputFile = wav;
            RecognitionResource resource = Recognition(listener, codec);
            AudioStreamer streamer = resource.createAudioStreamer();
            // Here the grammar goes in the third argument with null in the second, unlike the
            // loaded-grammar test, which passes its grammar in the second.
            resource.recognize(streamer, null, new List<Grammar> { XmlGrammar(AudioInCommand.DefaultGrammar) }, null);
            // Every recorder built here gets the endpointer parameter set to TRUE, and the
            // caller's extra parameters are appended after it.
            List<Parameter> parameters = new List<Parameter> { new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_ENDPOINTER, Encoding.UTF8.GetBytes("TRUE"), Parameter.TYPE.SDK) };
            parameters.AddRange(more);
            Recorder recorder = TALDEMEXAudioManager.createRecorder(listener, streamer, manager, parameters);
            recorder.record();
            // Returns only after STARTED and the first BUFFER_RECORDED, so a caller that waits for
            // more buffers is counting from the second one.
            SpeechFixture.Wait(listener, "STARTED");
            SpeechFixture.Wait(listener, "BUFFER_RECORDED");
            return recorder;
        }

        /// <summary>
        /// Fails the test unless recognition completed, then returns the NSS result decoded as
        /// UTF-8 text.
        /// </summary>
        private static string Heard(AppListener listener)
        {
            AppListener.Event done = SpeechFixture.Wait(listener, "recognitionCompleted", "recognitionFailed");
            Assert.Equal("recognitionCompleted", done.Name);
            return Encoding.UTF8.GetString(((RecResults)done.Args[0]).getResult(RecResults.TYPE.NSS));
        }

        [Fact]
        public void RecognitionWithALoadedGrammarReportsWhatWasHeard()
        {
            AppListener listener = new AppListener(false);
            RecognitionResource resource = Recognition(listener, TALDEMEXDefines.Codec.PCM16Bit8K);
            Grammar grammar = XmlGrammar(AudioInCommand.DefaultGrammar);
            resource.loadGrammar(new List<Grammar> { grammar });
            // Loading is asynchronous, so recognition with the loaded grammar starts only after
            // loadGrammarCompleted has arrived.
            Assert.Equal("loadGrammarCompleted", SpeechFixture.Wait(listener, "loadGrammarCompleted", "loadGrammarFailed").Name);

            AudioStreamer streamer = resource.createAudioStreamer();
            resource.recognize(streamer, new List<Grammar> { grammar }, null, null);
            AudioInCommand.Feed(streamer, AudioInCommand.Pcm(TwoWords, 8000));
            AppListener.Event done = SpeechFixture.Wait(listener, "recognitionCompleted", "recognitionFailed");
            Assert.Equal("recognitionCompleted", done.Name);
            string result = Encoding.UTF8.GetString(((RecResults)done.Args[0]).getResult(RecResults.TYPE.NSS));
            Assert.StartsWith("grammar=" + grammar.Id + " audio_ms=40", result);
            // The file holds two words, so the result must report two sounds.
            Assert.Contains("sounds=2", result);
        }

        [Fact]
        public void RecognitionFailurePaths()
        {
            AppListener listener = new AppListener(false);
            RecognitionResource resource = Recognition(listener, TALDEMEXDefines.Codec.PCM16Bit8K);
            // The XML is left unclosed, so loading it must fail.
            resource.loadGrammar(new List<Grammar> { XmlGrammar("<grammar><rule>") });
            AppListener.Event failed = SpeechFixture.Wait(listener, "loadGrammarCompleted", "loadGrammarFailed");
            // The expected values are cast to short because Assert.Equal compares the boxed
            // arguments with Equals, and a boxed int never equals a boxed short.
            Assert.Equal(new object[] { (short)407, (short)recognition_cause.GRAMMAR_COMPILATION_FAILURE }, new[] { failed.Args[0], failed.Args[1] });

            AudioStreamer silent = resource.createAudioStreamer();
            resource.recognize(silent, null, new List<Grammar> { XmlGrammar(AudioInCommand.DefaultGrammar) }, null);
            // The silent file gives recognition nothing to hear, so it ends with a no-input
            // timeout rather than a result.
            AudioInCommand.Feed(silent, AudioInCommand.Pcm(Silence, 8000));
            failed = SpeechFixture.Wait(listener, "recognitionCompleted", "recognitionFailed");
            Assert.Equal("recognitionFailed", failed.Name);
            Assert.Equal((short)recognition_cause.NO_INPUT_TIMEOUT, failed.Args[1]);

            // An empty loaded list and no inline grammar leave recognition without a grammar; a
            // null streamer, by contrast, throws at once instead of raising a failure event.
            resource.recognize(resource.createAudioStreamer(), new List<Grammar>(), null, null);
            Assert.Equal((short)recognition_cause.NO_GRAMMAR_DEFINED, SpeechFixture.Wait(listener, "recognitionFailed").Args[1]);
            Assert.Throws<NullReferenceException>(() => resource.recognize(null, new List<Grammar>(), null, null));
        }

        [Fact]
        public void DictationResultParsesIntoOneWordPerSoundWithItsTiming()
        {
            AppListener listener = new AppListener(false);
            Manager manager = fixture.Connect(listener, TALDEMEXDefines.Codec.PCM16Bit8K);
            DictationResource resource = DictationResourceFactory.createDictationResource(manager, listener, null, "tests");
            // A null streamer makes dictate throw at once, before any event is raised.
            Assert.Throws<NullReferenceException>(() => resource.dictate(null, null, null));
            AudioStreamer streamer = resource.createAudioStreamer();
            resource.dictate(streamer, null, null);
            AudioInCommand.Feed(streamer, AudioInCommand.Pcm(TwoWords, 8000));

            AppListener.Event done = SpeechFixture.Wait(listener, "dictationCompleted", "dictationFailed");
            Assert.Equal("dictationCompleted", done.Name);
            DictationResult result = DictationResultFactory.createDictationResult(((RecResults)done.Args[0]).getResult(RecResults.TYPE.NSS));
            Sentence sentence = result.sentenceAt(0);
            Assert.Equal(2, sentence.size());
            // Each of the two sounds becomes one word of the first sentence, written as sound
            // followed by a number and ms.
            Assert.Matches("^sound[0-9]+ms sound[0-9]+ms$", sentence.ToString());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("80")]
        public void SpeexRecorderFindsStartAndEndOfSpeechAndStreamsTheAudio(string vadHistoryLength)
        {
            AppListener listener = new AppListener(false);
            // The theory runs once without a VAD history length and once with 80.
            Recorder recorder = RecordAndRecognize(listener, TALDEMEXDefines.Codec.SPEEX_NB_R0, TwoWords, vadHistoryLength == null ? new Parameter[0]
                : new[] { new Parameter("ep.VadHistoryLength", Encoding.UTF8.GetBytes(vadHistoryLength), Parameter.TYPE.SDK) });
            SpeechFixture.Wait(listener, "START_OF_SPEECH");
            SpeechFixture.Wait(listener, "STOPPED_END_OF_SPEECH");
            Assert.Contains("sounds=2", Heard(listener));

            List<Parameter> source = new List<Parameter> { new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_AUDIO_INPUTSOURCE, Parameter.TYPE.SDK) };
            // getParams fills in the value of each requested SDK parameter through the ref list;
            // asking for an APP-type parameter throws instead.
            recorder.getParams(ref source);
            Assert.Equal("Microphone", Encoding.UTF8.GetString(source[0].Value));
            List<Parameter> app = new List<Parameter> { new Parameter("x", Parameter.TYPE.APP) };
            Assert.Throws<ArgumentException>(() => recorder.getParams(ref app));
        }

        [Theory]
        [InlineData(TALDEMEXDefines.Codec.PCM16Bit8K)]
        [InlineData(TALDEMEXDefines.Codec.PCM16_16K)]
        public void RecorderStoppedBeforeTheEndOfSpeechSendsWhatItHasAsPcm(TALDEMEXDefines.Codec codec)
        {
            AppListener listener = new AppListener(false);
            Recorder recorder = RecordAndRecognize(listener, codec, TwoWords);
            // One buffer was already awaited in RecordAndRecognize, so after these four, five
            // buffers have been recorded; one or two more can arrive before stop takes effect,
            // which gives 5, 6 or 7 buffers of 220 ms: 1100, 1320 or 1540.
            for (int i = 0; i < 4; i++)
            {
                SpeechFixture.Wait(listener, "BUFFER_RECORDED");
            }
            recorder.stop();
            SpeechFixture.Wait(listener, "STOPPED");
            string heard = Heard(listener);
            // A wait of 0 that yields null means neither endpointer event has been reported, so
            // the recognizer got its audio from the stop and not from end-of-speech detection.
            Assert.Null(listener.WaitFor(0, "STOPPED_END_OF_SPEECH", "START_OF_SPEECH"));
            // the first word: five to seven 0.22 s buffers of PCM were sent before the stop
            Assert.Matches("audio_ms=(1100|1320|1540) sounds=[12] ", heard);
        }

        [Fact]
        public void AudioSystemRecordsAgainAfterAStop()
        {
            AppListener listener = new AppListener(false);
            Microphone.InputFile = TwoWords;
            manager = fixture.Connect(listener, TALDEMEXDefines.Codec.PCM16Bit8K);
            // the recorder's callbacks, on an audio system of the app's own that it starts twice
            RecorderImpl recorder = (RecorderImpl)TALDEMEXAudioManager.createRecorder(listener, new AudioOutTests.Sink(), manager, null);
            // A second audio system, built on the manager's message system, that the test starts
            // and stops itself.
            AudioSystemOEM audio = new AudioSystemOEM(((TALDEMEXManager)manager).MsgSys, TALDEMEXDefines.Codec.PCM16Bit8K, null);
            for (int run = 0; run < 2; run++)
            {
                // startRecording reports success as 0; the second pass checks that the same audio
                // system can start again after a stop.
                Assert.Equal(0, audio.startRecording(InputDevice.MICROPHONE, recorder, recorder, recorder, recorder, recorder, null));
                SpeechFixture.Wait(listener, "BUFFER_RECORDED");
                audio.stopRecording(recorder, null);
                SpeechFixture.Wait(listener, "STOPPED");
                // Drains BUFFER_RECORDED events left from this run, so the next run's wait sees a
                // buffer recorded after the restart.
                while (listener.WaitFor(0, "BUFFER_RECORDED") != null) { }
            }
        }

        [Fact]
        public void SpeexPacketOfAnyLengthReachesTheGatewayWhole()
        {
            AppListener listener = new AppListener(false);
            RecognitionResource resource = Recognition(listener, TALDEMEXDefines.Codec.SPEEX_NB_R0);
            // the two words four times over, one packet of more than 16 KiB
            byte[] pcm = AudioInCommand.Pcm(TwoWords, 8000);
            // The array has pcm.Length * 2 shorts, which is pcm.Length * 4 bytes, so four
            // byte-offset copies fill it exactly: with 16000 bytes of PCM, the copies land at byte
            // offsets 0, 16000, 32000 and 48000.
            short[] samples = new short[pcm.Length * 2];
            for (int i = 0; i < 4; i++) { Buffer.BlockCopy(pcm, 0, samples, i * pcm.Length, pcm.Length); }
            SpeexEncoder encoder = new SpeexEncoder();
            // The JSpeex arguments are mode 0 (narrowband), quality 10, 8000 Hz and one channel.
            encoder.init(0, 10, 8000, 1);
            // Only whole frames are encoded; trailing samples short of a frame are dropped.
            for (int pos = 0; pos + encoder.getFrameSize() <= samples.Length; pos += encoder.getFrameSize())
            {
                encoder.processData(samples, pos, encoder.getFrameSize());
            }
            byte[] packet = new byte[1 << 16];
            // getProcessedData returns the number of bytes it wrote, and the resize trims the 64
            // KiB buffer to that length.
            Array.Resize(ref packet, encoder.getProcessedData(packet, 0));
            Assert.InRange(packet.Length, 16384, 65535);

            AudioStreamer streamer = resource.createAudioStreamer();
            resource.recognize(streamer, null, new List<Grammar> { XmlGrammar(AudioInCommand.DefaultGrammar) }, null);
            streamer.addAudioBuf(packet, true);
            // The two words appear four times over, so the gateway must have decoded the whole
            // packet to count eight sounds.
            Assert.Contains("sounds=8", Heard(listener));
        }

        /// <summary>
        /// Set by Recognition, or directly by tests, and read by RecordAndRecognize when it creates
        /// the recorder.
        /// </summary>
        private Manager manager;
    }
}
