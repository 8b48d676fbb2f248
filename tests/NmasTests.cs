using System;
using System.IO;
using System.Linq;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.impl.nmas;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using Example;
using Gateway;
using Xunit;

namespace Taldemex.Tests
{
    [Collection("speech")]
    public class NmasTests : IDisposable
    {
        /// <summary>
        /// The audio files are expected under data next to the test assembly.
        /// </summary>
        private static readonly string TwoWords = Path.Combine(AppContext.BaseDirectory, "data", "two-words.wav");
        private static readonly string Silence = Path.Combine(AppContext.BaseDirectory, "data", "silence.wav");
        // no UTF-8: a lone 0xFF, a lead byte before an ASCII byte, a stray continuation byte, a cut sequence
        private static readonly byte[] NotUtf8 = { 0xFF, 0x00, 0xC3, 0x28, 0x80, 0xE2, 0x82 };
        private readonly SpeechFixture fixture;
        private Manager manager;
        private NMASResource resource;

        public NmasTests(SpeechFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            fixture.CloseLast();
        }

        /// <summary>
        /// Connects with 8 kHz 16-bit PCM and fails on connectionFailed rather than waiting out the
        /// timeout.
        /// </summary>
        private void Open(AppListener listener)
        {
            manager = fixture.Connect(listener, TALDEMEXDefines.Codec.PCM16Bit8K);
            resource = NMASResourceFactory.createNMASResource(manager, listener, null, "tests");
            Assert.Equal("connected", SpeechFixture.Wait(listener, "connected", "connectionFailed").Name);
        }

        /// <summary>A "weather" command whose QueryBegin tells the gateway which parameters it needs.</summary>
        private Command NewCommand(AppListener listener, string requires, long timeout = SpeechFixture.Timeout)
        {
            // "requires" lists name:kind pairs; a listed parameter that is never sent gives
            // PDX_ERROR_MISSING, as the second test shows.
            Dictionary keys = resource.createPDXDictionary();
            keys.addAsciiString("requires", requires);
            Command command = resource.createCommand(listener, "weather", "1.0", "en-US", "carrier", "phone", "uid-1", keys, timeout);
            SpeechFixture.Wait(listener, "PDXCommandCreated");
            return command;
        }

        /// <summary>
        /// Waits for any of the four outcomes, so a wrong one fails at once, naming the event and
        /// error description, rather than timing out.
        /// </summary>
        private static object Reply(AppListener listener, string expected)
        {
            AppListener.Event e = SpeechFixture.Wait(listener, "PDXQueryResultReturned", "PDXQueryErrorReturned", "PDXQueryRetryReturned", "PDXCommandEvent");
            Assert.True(e.Name == expected, e.Name + ": " + (e.Args[0] is QueryError ? ((QueryError)e.Args[0]).Description : e.Args[0]));
            return e.Args[0];
        }

        [Fact]
        public void CommandReturnsAResultHoldingWhatItsParametersSent()
        {
            AppListener listener = new AppListener(false);
            Open(listener);
            Command command = NewCommand(listener, "city:text,speech:audio,greeting:tts");
            command.sendParam(resource.createPDXTextParam("city", "Zürich"));
            command.sendParam(resource.createPDXChoiceParam("mode", "train"));
            // These bytes are not valid UTF-8; getting them back equal shows the data param is
            // carried as raw bytes.
            command.sendParam(resource.createPDXDataParam("blob", NotUtf8));
            Dictionary prefs = resource.createPDXDictionary();
            prefs.addInteger("days", -3);
            prefs.addUTF8String("units", "metric");
            command.sendParam(resource.createPDXDictParam("prefs", prefs));
            for (int i = 0; i < 3; i++)
            {
                Dictionary stop = resource.createPDXDictionary();
                stop.addInteger("n", i);
                // Start, chunk and end each add one dictionary to the same sequence, read back as
                // n = 0, 1, 2.
                command.sendParam(i == 0 ? resource.createPDXSeqStartParam("stops", stop) : i == 1 ? resource.createPDXSeqChunkParam("stops", stop) : resource.createPDXSeqEndParam("stops", stop));
            }
            AudioParam speech = resource.createPDXAudioParam("speech");
            command.sendParam(speech);
            // The file is fed as 8000 Hz PCM, matching the codec chosen in Open.
            AudioInCommand.Feed(speech, AudioInCommand.Pcm(TwoWords, 8000));
            Dictionary tts = resource.createPDXDictionary();
            tts.addUTF8String("text", "hello there");
            NmasCommand.AudioCounter sink = new NmasCommand.AudioCounter();
            command.sendParam(resource.createPDXTTSParam("greeting", tts, sink));
            command.sendEnrollmentAudio(NotUtf8);
            command.end();

            QueryResult result = (QueryResult)Reply(listener, "PDXQueryResultReturned");
            Assert.Equal("weather", result.ResultType);
            Assert.Equal(new[] { "Zürich", "train" }, new[] { result.getUTF8String("city"), result.getUTF8String("mode") });
            Assert.Equal(NotUtf8, result.getByteString("blob"));
            Assert.Equal(-3, result.getDictionary("prefs").getInteger("days"));
            Assert.Equal("metric", result.getDictionary("prefs").getUTF8String("units"));
            Sequence stops = result.getSequence("stops");
            Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, stops.size()).Select(i => stops.getDictionary(i).getInteger("n")));
            Dictionary heard = result.getDictionary("speech");
            Assert.Equal(2, heard.getInteger("sounds"));
            // Bounds, not exact values, for figures the gateway measures from the audio.
            Assert.InRange(heard.getInteger("audio_ms"), 4000, 4100);
            Assert.InRange(heard.getInteger("peak_dbfs"), -20, -1);
            Assert.Equal(NotUtf8.Length, result.getInteger("enrollment_bytes"));
            // the TTS audio came into the sink, in full, before the result
            Assert.Equal("hello there", result.getDictionary("greeting").getUTF8String("text"));
            Assert.True(sink.Ended);
            // The sink counts bytes and the codec is 16-bit PCM, so the expected count is twice
            // the synthesized length.
            Assert.Equal(GatewaySession.Synthesize("hello there", 8000).Length * 2, sink.Bytes);

            // Freeing the resource while the command is still open ends it with COMMAND_ENDED,
            // then unloads with 0.
            resource.freeResource(0);
            Assert.Equal(PDXCommandEvent.COMMAND_ENDED, SpeechFixture.Wait(listener, "PDXCommandEvent").Args[0]);
            Assert.Equal((short)0, SpeechFixture.Wait(listener, "resourceUnloaded").Args[0]);
            manager.shutdown();
            SpeechFixture.Wait(listener, "disconnected");
        }

        [Fact]
        public void MissingParameterGivesAnErrorAndSilentAudioARetryEndingTheCommand()
        {
            AppListener listener = new AppListener(false);
            Open(listener);
            Command command = NewCommand(listener, "city:text,speech:audio");
            command.sendParam(resource.createPDXTextParam("city", "Oslo"));
            command.end();
            QueryError error = (QueryError)Reply(listener, "PDXQueryErrorReturned");
            Assert.Equal(GatewaySession.PDX_ERROR_MISSING, error.Error);
            Assert.Equal(new[] { "speech", "missing parameter speech" }, new[] { error.Parameter, error.Description });
            // Once an error has been returned, any further send throws.
            Assert.Throws<TransactionAlreadyFinishedException>(() => command.sendParam(resource.createPDXTextParam("speech", "x")));

            command = NewCommand(listener, "city:text,speech:audio");
            command.sendParam(resource.createPDXTextParam("city", "Oslo"));
            AudioParam speech = resource.createPDXAudioParam("speech");
            command.sendParam(speech);
            AudioInCommand.Feed(speech, AudioInCommand.Pcm(Silence, 8000));
            command.end();
            QueryRetry retry = (QueryRetry)Reply(listener, "PDXQueryRetryReturned");
            // The retry names the command; cause 0 and the prompt come from the gateway.
            Assert.Equal(new object[] { "weather", 0, "no speech in speech" }, new object[] { retry.Name, retry.Cause, retry.Prompt });
            Assert.Throws<TransactionAlreadyFinishedException>(() => command.end());

            // an error or a retry ends the command: freeing the resource reports no command event
            resource.freeResource(0);
            SpeechFixture.Wait(listener, "resourceUnloaded");
            // WaitFor with 0 returns null at once when no such event is queued.
            Assert.Null(listener.WaitFor(0, "PDXCommandEvent"));
            manager.shutdown();
            SpeechFixture.Wait(listener, "disconnected");
        }

        [Fact]
        public void UnansweredCommandTimesOutAndAnOpenOneEndsWithTheSession()
        {
            AppListener listener = new AppListener(false);
            Open(listener);
            // 300 ms timeout: the gateway never answers this command, so the client's timer must
            // end it.
            Command command = NewCommand(listener, "", 300);
            AudioParam speech = resource.createPDXAudioParam("speech");
            command.sendParam(speech);
            // no last buffer: the gateway waits for the end of the audio and does not answer
            speech.addAudioBuf(new byte[3200], false);
            command.end();
            Assert.Equal(PDXCommandEvent.TIMED_OUT_WAITING_FOR_RESULT, Reply(listener, "PDXCommandEvent"));
            Assert.Throws<TransactionAlreadyFinishedException>(() => command.end());

            Command open = NewCommand(listener, "");
            open.sendParam(resource.createPDXTextParam("city", "Oslo"));
            // Shutdown ends an open command before disconnecting; afterwards end throws
            // TransactionExpiredException, not TransactionAlreadyFinishedException.
            manager.shutdown();
            Assert.Equal(PDXCommandEvent.COMMAND_ENDED, SpeechFixture.Wait(listener, "PDXCommandEvent").Args[0]);
            SpeechFixture.Wait(listener, "disconnected");
            Assert.Throws<TransactionExpiredException>(() => open.end());
        }

        [Fact]
        public void CreateCommandRejectsMissingArgumentsAndNestedOptionalKeys()
        {
            AppListener listener = new AppListener(false);
            Open(listener);
            // Empty strings fail like nulls, and null keys are accepted. Every problem is listed
            // with a trailing "; ", in an order that differs from the parameter order.
            ArgumentException e = Assert.Throws<ArgumentException>(() => resource.createCommand(null, "", null, "", null, "", null, null, 0));
            Assert.Equal("commandListener is invalid; cmd should be non-null; uid should be non-null; scriptVersion should be non-null; "
                + "dictationLanguage should be non-null; carrier should be non-null; phoneModel should be non-null; commandTimeout is invalid; ", e.Message);

            Dictionary keys = resource.createPDXDictionary();
            keys.addAsciiString("requires", "city");
            keys.addDictionary("inner", resource.createPDXDictionary());
            keys.addSequence("list", resource.createPDXSequence());
            e = Assert.Throws<ArgumentException>(() => resource.createCommand(listener, "weather", "1.0", "en-US", "carrier", "phone", "uid-1", keys, 1000));
            // Both nested keys are reported, and no command is created.
            Assert.Equal("optional key inner cannot contain a Dictionary; optional key list cannot contain a Sequence; ", e.Message);
            Assert.Null(listener.WaitFor(0, "PDXCommandCreated"));
            manager.shutdown();
            SpeechFixture.Wait(listener, "disconnected");
        }

        [Fact]
        public void DictionaryOfEveryPdxTypeEncodesAndParsesBackEqual()
        {
            // The values sit on both sides of the sbyte and short limits, and at int.MaxValue.
            int[] numbers = { 0, 127, -1, -128, 300, -300, -32767, 40000, -40000, int.MaxValue };
            PDXDictionary inner = new PDXDictionary();
            inner.addInteger("depth", -2);
            PDXSequence nested = new PDXSequence();
            nested.addInteger(-100);
            PDXSequence seq = new PDXSequence();
            seq.addInteger(-1);
            seq.addByteString(NotUtf8);
            seq.addUTF8String("ü");
            seq.addAsciiString("a");
            seq.addDictionary(inner);
            seq.addSequence(nested);
            PDXDictionary d = new PDXDictionary();
            for (int i = 0; i < numbers.Length; i++)
            {
                d.addInteger("i" + i, numbers[i]);
            }
            // 300 bytes: a length beyond what a single byte can count.
            byte[] block = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            d.addByteString("bytes", NotUtf8);
            d.addByteString("block", block);
            d.addAsciiString("ascii", "plain");
            d.addUTF8String("utf8", "Grüße ✓ " + new string('x', 150));
            d.addDictionary("inner", inner);
            d.addSequence("seq", seq);
            // a PDX null has no add method: its encoding joins the content as a parser reads it, then the whole is encoded again
            byte[] content = d.getContent().Concat(new PDXAsciiString("nothing").toByteArray()).Concat(new PDXNull().toByteArray()).ToArray();
            // The content is parsed, encoded again and parsed a second time, so both the reader
            // and the writer are exercised.
            PDXDictionary back = new PDXDictionary(new PDXDictionary(content).toByteArray(), true);

            Assert.Equal(numbers, Enumerable.Range(0, numbers.Length).Select(i => back.getInteger("i" + i)));
            Assert.Equal(NotUtf8, back.getByteString("bytes"));
            Assert.Equal(block, back.getByteString("block"));
            Assert.Equal("plain", back.getAsciiString("ascii"));
            Assert.Equal("Grüße ✓ " + new string('x', 150), back.getUTF8String("utf8"));
            Assert.Equal(-2, back.getDictionary("inner").getInteger("depth"));
            Sequence s = back.getSequence("seq");
            Assert.Equal(6, s.size());
            Assert.Equal(new object[] { -1, NotUtf8, "ü", "a", -2, -100 },
                new object[] { s.getInteger(0), s.getByteString(1), s.getUTF8String(2), s.getAsciiString(3), s.getDictionary(4).getInteger("depth"), s.getSequence(5).getInteger(0) });
            // The null has no getter; only its type is compared.
            Assert.Equal(new PDXNull().Type, back.getType("nothing"));
            // three-byte integers, which toByteArray does not write, are read signed too
            Assert.Equal(new[] { -1, -8388608, 0x123456 }, new[] { new byte[] { 0xFF, 0xFF, 0xFF }, new byte[] { 0, 0, 0x80 }, new byte[] { 0x56, 0x34, 0x12 } }.Select(b => new PDXInteger(b).Value));
            // a missing key and a wrong type are reported as the getters say
            Assert.Equal(DictionaryKeyError.KEY_DOES_NOT_EXIST, Assert.Throws<SystemException>(() => back.getUTF8String("absent")).Message);
            Assert.Equal(DictionaryKeyError.KEY_IS_OF_WRONG_TYPE, Assert.Throws<SystemException>(() => back.getInteger("ascii")).Message);
        }

        [Fact]
        public void RepliesWithoutTheirTextKeysReadAsEmpty()
        {
            // Only "error" is set; every other key a reply reads is absent.
            PDXMessage reply = new PDXMessage(0x7102);
            reply.addInteger("error", 3);
            byte[] bytes = reply.Message;
            PDXQueryError error = new PDXQueryError(bytes);
            Assert.Equal(new object[] { 3, "", "" }, new object[] { error.Error, error.Description, error.Parameter });
            PDXQueryRetry retry = new PDXQueryRetry(bytes);
            // Absent text keys read as empty strings and an absent cause as 0, rather than
            // throwing.
            Assert.Equal(new object[] { "", 0, "" }, new object[] { retry.Name, retry.Cause, retry.Prompt });
            // The same bytes are read as each of the three reply kinds.
            Assert.Equal("", new PDXQueryResult(bytes).ResultType);
        }
    }
}
