/*
 * Runs the recognize, dictate and record subcommands. The WAV named on the command line becomes
 * microphone input, and a recorder streams it into an audio streamer made by a recognition or
 * dictation resource. The resource request is issued first; Record then blocks until the recording
 * ends, and the final callback decides the exit code. Pcm and Feed also turn a WAV into 16-bit
 * samples and push them into any sink, which NmasCommand uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.audiorecord;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.resource.dictation;
using com.normenex.taldemex.client.sdk.components.resource.recognition;
using com.normenex.taldemex.client.util.dictationresult;
using Microsoft.Xna.Framework.Audio;

namespace Example
{
    /// <summary>
    /// recognize / dictate / record: audio from a WAV file played into the phone's microphone, recorded and streamed.
    /// </summary>
    public static class AudioInCommand
    {
        public const string DefaultGrammar = "<grammar root=\"cmd\"><rule id=\"cmd\"><one-of><item>call</item><item>stop</item></one-of></rule></grammar>";

        /// <summary>
        /// Upper bound on one recording in milliseconds; Record stops the recorder itself when no
        /// end of speech is reported within it.
        /// </summary>
        public const int MAX_RECORDING_MS = 6000;

        /// <summary>Records from the microphone into the sink until the end of speech, or stops it after MAX_RECORDING_MS.</summary>
        public static Recorder Record(Manager manager, AppListener listener, TALDEMEXAudioSink sink)
        {
            // Both parameters carry the string TRUE as UTF-8 with type SDK. The listener passed in
            // receives the recorder's events, so the wait below sees STOPPED_END_OF_SPEECH under
            // that name.
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_ENDPOINTER, Encoding.UTF8.GetBytes("TRUE"), Parameter.TYPE.SDK));
            parameters.Add(new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_USE_ENERGY_LEVEL, Encoding.UTF8.GetBytes("TRUE"), Parameter.TYPE.SDK));
            Recorder recorder = TALDEMEXAudioManager.createRecorder(listener, sink, manager, parameters);
            recorder.record();
            // A null return means the time-out elapsed without end of speech, so the recording is
            // stopped here.
            if (listener.WaitFor(MAX_RECORDING_MS, "STOPPED_END_OF_SPEECH") == null)
            {
                recorder.stop();
            }
            return recorder;
        }

        public static int Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: recognize|dictate|record <host> <port> <appKey> <wav> [grammar file | codec]");
                return 2;
            }
            Microphone.InputFile = args[4];
            string extra = args.Length > 5 ? args[5] : null;
            // Only record reads the optional sixth argument as a codec name, and Enum.Parse throws
            // on an unknown one. recognize reads that argument as a grammar file, and dictate
            // ignores it; without it the codec is SPEEX_NB_R0.
            TALDEMEXDefines.Codec codec = args[0] == "record" && extra != null
                ? (TALDEMEXDefines.Codec)Enum.Parse(typeof(TALDEMEXDefines.Codec), extra) : TALDEMEXDefines.Codec.SPEEX_NB_R0;
            AppListener listener = new AppListener(true);
            Manager manager = SessionCommand.Connect(args, codec, listener);
            if (args[0] == "dictate")
            {
                return Dictate(manager, listener);
            }
            RecognitionResource resource = RecognitionResourceFactory.createRecognitionResource(manager, listener, null, "example");
            Grammar grammar = new Grammar(extra != null && args[0] == "recognize" ? File.ReadAllBytes(extra) : Encoding.UTF8.GetBytes(DefaultGrammar), Grammar.GrammarType.XML);
            List<Grammar> preloaded = new List<Grammar>();
            List<Grammar> inline = new List<Grammar>();
            // recognize loads the grammar, waits for loadGrammarCompleted and passes it as
            // preloaded; record skips loading and sends the grammar inline with the request.
            if (args[0] == "recognize")
            {
                resource.loadGrammar(new List<Grammar> { grammar });
                if (null == SessionCommand.Expect(listener, "loadGrammarCompleted", "loadGrammarFailed", "resourceUnloaded"))
                {
                    return 1;
                }
                preloaded.Add(grammar);
            }
            else
            {
                inline.Add(grammar);
            }
            AudioStreamer streamer = resource.createAudioStreamer();
            resource.recognize(streamer, preloaded, inline, null);
            Recorder recorder = Record(manager, listener, streamer);
            if (args[0] == "record")
            {
                // getParams fills the listed parameter through the ref list, here the recorder's
                // input source, read back as UTF-8.
                List<Parameter> source = new List<Parameter> { new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_AUDIO_INPUTSOURCE, Parameter.TYPE.SDK) };
                recorder.getParams(ref source);
                Console.WriteLine("Audio_Source = " + Encoding.UTF8.GetString(source[0].Value));
            }
            // Exit code 0 only for recognitionCompleted; recognitionFailed, resourceUnloaded, or
            // no callback within the time-out give 1.
            AppListener.Event done = listener.WaitFor(SessionCommand.TIMEOUT, "recognitionCompleted", "recognitionFailed", "resourceUnloaded");
            if (done != null && done.Name == "recognitionCompleted")
            {
                Console.WriteLine("result: " + Encoding.UTF8.GetString(((RecResults)done.Args[0]).getResult(RecResults.TYPE.NSS)));
            }
            return done != null && done.Name == "recognitionCompleted" ? 0 : 1;
        }

        private static int Dictate(Manager manager, AppListener listener)
        {
            DictationResource resource = DictationResourceFactory.createDictationResource(manager, listener, null, "example");
            AudioStreamer streamer = resource.createAudioStreamer();
            resource.dictate(streamer, null, null);
            Record(manager, listener, streamer);
            AppListener.Event done = SessionCommand.Expect(listener, "dictationCompleted", "dictationFailed", "resourceUnloaded");
            if (done == null)
            {
                return 1;
            }
            // The event's NSS bytes are parsed into sentences, and each sentence is printed with
            // its tokens and confidence scores.
            DictationResult result = DictationResultFactory.createDictationResult(((RecResults)done.Args[0]).getResult(RecResults.TYPE.NSS));
            for (int i = 0; i < result.size(); i++)
            {
                Sentence sentence = result.sentenceAt(i);
                Console.WriteLine("sentence " + i + ": \"" + sentence + "\" confidence " + sentence.getConfidenceScore());
                for (int t = 0; t < sentence.size(); t++)
                {
                    Token token = sentence.tokenAt(t);
                    Console.WriteLine("  " + token + " confidence " + token.ConfidenceScore);
                }
            }
            return 0;
        }

        /// <summary>The WAV file's samples as 16-bit PCM at this rate.</summary>
        public static byte[] Pcm(string wav, int rate)
        {
            int wavRate;
            short[] samples = Wav.Read(wav, out wavRate);
            // Resamples by taking the nearest earlier source sample: a 16000 Hz WAV of 32000
            // samples at rate 8000 gives 16000 samples (32000 bytes), and output sample i reads
            // source sample 2i. The long casts keep Length times rate from overflowing int.
            byte[] pcm = new byte[(int)((long)samples.Length * rate / wavRate) * 2];
            for (int i = 0; i < pcm.Length / 2; i++)
            {
                BitConverter.GetBytes(samples[(long)i * wavRate / rate]).CopyTo(pcm, i * 2);
            }
            return pcm;
        }

        /// <summary>Adds the audio in 0.2 s buffers, the last one flagged.</summary>
        public static void Feed(TALDEMEXAudioSink sink, byte[] pcm)
        {
            // 3200 bytes: 8000 samples per second times 2 bytes, divided by 5, is 0.2 s only at
            // 8000 Hz. The last flag goes on the buffer whose end reaches the array's end, and an
            // empty array adds nothing.
            int size = 8000 * 2 / 5;
            for (int pos = 0; pos < pcm.Length; pos += size)
            {
                sink.addAudioBuf(pcm.Skip(pos).Take(size).ToArray(), pos + size >= pcm.Length);
            }
        }
    }
}
