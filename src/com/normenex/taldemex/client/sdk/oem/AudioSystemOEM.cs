/*
 * Captures microphone audio, converts it to the sample rate the configured codec needs, and
 * delivers it as raw 16-bit PCM or as Speex frames; it also plays back PCM or Speex audio pulled
 * from a caller-supplied callback. startRecording stores the callbacks and attaches OnBufferReady
 * to the microphone. Each microphone buffer is resampled through the nested FIR filter,
 * Speex-encoded with per-frame end-pointing where the codec asks for it, and pushed to the audio
 * callback. stopRecording only posts a STOP_REC message, and handleMessage performs the actual
 * stop. Playback is handled by a PlayBackHandler that feeds a DynamicSoundEffectInstance on
 * demand, and the static codec field steers both directions.
 */
using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.components.general;
using org.xiph.speex;
using System.IO;
using com.normenex.taldemex.client.sdk.common.defines;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using System.Threading;

  namespace com.normenex.taldemex.client.sdk.oem
{

  /// <summary>
  /// Acts as the platform audio layer and as a message handler, so that a stop request can be
  /// posted through the message system and executed later in handleMessage.
  /// </summary>
  public class AudioSystemOEM : AudioSystem, MessageHandler
  {

    MessageSystem msgSys;
    /// <summary>
    /// Static, so every instance and the nested PlayBackHandler share the codec last passed to any
    /// constructor; getSampleRate and the isSpeex helpers read it.
    /// </summary>
    internal static TALDEMEXDefines.Codec codec;
    /// <summary>
    /// End-pointer fed once per encoded Speex frame; it is initialised from the stored parameters
    /// in startRecording, and only for Speex codecs.
    /// </summary>
    EndPointingOEM endPointing = new EndPointingOEM();
    List<Parameter> parameters;
    /// <summary>
    /// Recording callbacks and context set by startRecording and used by OnBufferReady on every
    /// microphone buffer.
    /// </summary>
    AudioCallback audioCbRec;
    /// <summary>
    /// Stop callback and context from stopRecording; handleMessage reads them when the STOP_REC
    /// message arrives.
    /// </summary>
    StopCallback stopCbRec;
    StopCallback stopCallback;
    StartOfSpeechCallback startOfSpeechCallback;
    NoSpeechCallback noSpeechCallback;
    EndOfSpeechCallback endOfSpeechCallback;
    object contextStartRec;
    object contextStopRec;

    PlayBackHandler playBackHandler;
    Microphone mic;
    EventHandler<EventArgs> eventHandler;
    /// <summary>
    /// Reused for every microphone read; its size is fixed in the constructor from the 220 ms
    /// buffer duration.
    /// </summary>
    byte[] buffer;
    SpeexEncoder speexEncoder;

    /// <summary>
    /// Filter taps in Q15 (the FIR is built with scale 15) for the path that inserts one zero after
    /// each sample and keeps every 11th output.
    /// </summary>
    private short[] ps16FilterCoeff_up2_down11 =
    {
        -5, -3, -1, 2, 5, 8, 11, 13, 15, 15, 14, 12, 8, 4, -2, -8
        , -13, -19, -23, -26, -27, -25, -22, -17, -9, -1, 9, 19, 27, 35, 40, 42
        , 41, 37, 29, 19, 6, -8, -23, -37, -49, -58, -63, -63, -58, -48, -34, -16
        , 5, 26, 47, 66, 80, 89, 91, 87, 75, 56, 32, 4, -26, -56, -83, -106
        , -121, -128, -124, -111, -89, -58, -20, 21, 63, 102, 135, 160, 173, 174, 161, 134
        , 95, 47, -8, -66, -121, -170, -208, -232, -239, -228, -198, -150, -89, -16, 61, 139
        , 210, 268, 309, 327, 321, 289, 233, 155, 59, -46, -155, -258, -347, -415, -454, -460
        , -430, -364, -264, -136, 11, 169, 324, 466, 582, 661, 693, 673, 598, 468, 288, 68
        , -179, -437, -688, -912, -1088, -1198, -1224, -1154, -979, -694, -304, 185, 759, 1397, 2077, 2772
        , 3453, 4090, 4657, 5127, 5479, 5697, 5770, 5697, 5479, 5127, 4657, 4090, 3453, 2772, 2077, 1397
        , 759, 185, -304, -694, -979, -1154, -1224, -1198, -1088, -912, -688, -437, -179, 68, 288, 468
        , 598, 673, 693, 661, 582, 466, 324, 169, 11, -136, -264, -364, -430, -460, -454, -415
        , -347, -258, -155, -46, 59, 155, 233, 289, 321, 327, 309, 268, 210, 139, 61, -16
        , -89, -150, -198, -228, -239, -232, -208, -170, -121, -66, -8, 47, 95, 134, 161, 174
        , 173, 160, 135, 102, 63, 21, -20, -58, -89, -111, -124, -128, -121, -106, -83, -56
        , -26, 4, 32, 56, 75, 87, 91, 89, 80, 66, 47, 26, 5, -16, -34, -48
        , -58, -63, -63, -58, -49, -37, -23, -8, 6, 19, 29, 37, 41, 42, 40, 35
        , 27, 19, 9, -1, -9, -17, -22, -25, -27, -26, -23, -19, -13, -8, -2, 4
        , 8, 12, 14, 15, 15
        , 13, 11, 8, 5, 2, -1, -3, -5
    };

    /// <summary>
    /// Q15 taps for the path that inserts three zeros after each sample and keeps every 11th
    /// output.
    /// </summary>
    private short[] ps16FilterCoeff_up4_down11 =
    {
        -10, -7, -2, 4, 10, 17, 22, 27, 29, 30, 28, 23, 16, 7, -3, -15
        , -27, -37, -46, -51, -53, -51, -44, -33, -18, -1, 18, 37, 55, 70, 80, 85
        , 83, 74, 59, 38, 12, -17, -46, -74, -98, -116, -126, -126, -116, -97, -68, -32
        , 9, 52, 94, 131, 160, 178, 183, 173, 150, 113, 64, 8, -52, -112, -167, -211
        , -242, -255, -249, -223, -177, -115, -40, 42, 126, 204, 271, 320, 347, 348, 321, 268
        , 190, 93, -16, -131, -242, -339, -416, -464, -478, -455, -395, -301, -177, -32, 123, 277
        , 419, 536, 617, 654, 642, 579, 466, 309, 119, -93, -310, -516, -695, -830, -909, -920
        , -860, -727, -528, -273, 22, 337, 649, 932, 1164, 1322, 1387, 1347, 1196, 936, 577, 137
        , -358, -875, -1376, -1824, -2176, -2395, -2448, -2308, -1957, -1389, -607, 371, 1517, 2794, 4154, 5544
        , 6905, 8181, 9314, 10253, 10957, 11393, 11541, 11393, 10957, 10253, 9314, 8181, 6905, 5544, 4154, 2794
        , 1517, 371, -607, -1389, -1957, -2308, -2448, -2395, -2176, -1824, -1376, -875, -358, 137, 577, 936
        , 1196, 1347, 1387, 1322, 1164, 932, 649, 337, 22, -273, -528, -727, -860, -920, -909, -830
        , -695, -516, -310, -93, 119, 309, 466, 579, 642, 654, 617, 536, 419, 277, 123, -32
        , -177, -301, -395, -455, -478, -464, -416, -339, -242, -131, -16, 93, 190, 268, 321, 348
        , 347, 320, 271, 204, 126, 42, -40, -115, -177, -223, -249, -255, -242, -211, -167, -112
        , -52, 8, 64, 113, 150, 173, 183, 178, 160, 131, 94, 52, 9, -32, -68, -97
        , -116, -126, -126, -116, -98, -74, -46, -17, 12, 38, 59, 74, 83, 85, 80, 70
        , 55, 37, 18, -1, -18, -33, -44, -51, -53, -51, -46, -37, -27, -15, -3, 7
        , 16, 23, 28, 30, 29, 27, 22, 17, 10, 4, -2, -7, -10
    };

    /// <summary>
    /// Q15 taps for the path that keeps the sample rate as is and keeps every 2nd filtered output.
    /// </summary>
    private short[] ps16FilterCoeff_up1_down2 =
    {
        20, 4, -37, -11, 60, 25, -88, -48, 122, 83, -162, -134, 206, 205, -252, -302
        , 301, 434, -349, -615, 394, 871, -434, -1256, 468, 1913, -494, -3370, 510, 10395, 15869, 10395
        , 510, -3370, -494, 1913, 468, -1256, -434, 871, 394, -615, -349, 434, 301, -302, -252, 205
        , 206, -134, -162, 83, 122, -48, -88, 25, 60, -11, -37, 4
        , 20
    };

    /* Coefficients used when no resampling is needed : just copy the buffer */
    private short[] ps16FilterCoeff_up1_down1 =
    {
      1
    };

    /// <summary>
    /// Sets up the shared codec and the default microphone. When there is no microphone, buffer and
    /// handler stay null and startRecording later returns -1.
    /// </summary>
    public AudioSystemOEM(MessageSystem msgSys, TALDEMEXDefines.Codec audioCodec, List<Parameter> parameters)
    {
      this.msgSys = msgSys;
      AudioSystemOEM.codec = audioCodec;
      this.parameters = parameters; //pass this to the end pointer ini
      mic = Microphone.Default;
      if (mic != null)
      {
        // At 16000 Hz, 16-bit mono, 220 ms is 3520 samples, so GetSampleSizeInBytes gives a
        // 7040-byte buffer; at 44100 Hz it is 9702 samples, or 19404 bytes.
        mic.BufferDuration = TimeSpan.FromMilliseconds(220.0);
        buffer = new byte[mic.GetSampleSizeInBytes(mic.BufferDuration)];
        eventHandler = new EventHandler<EventArgs>(this.OnBufferReady);
        mic.BufferReady += eventHandler;
      }

      if (isSpeexCodec(codec))
      {
        // The encoder exists only for Speex codecs; OnBufferReady and startRecording dereference
        // it only on their Speex paths.
        speexEncoder = new SpeexEncoder();
      }
    }
    /// <summary>
    /// Rewrites the SDK-type input-source parameter in place to the UTF-8 bytes of "Microphone"
    /// when a default microphone exists. Every other entry is left untouched, and with no
    /// microphone the list is not changed.
    /// </summary>
    public void getParams(ref List<Parameter> parameters)
    {
      for (int i = 0; i < parameters.Count; i++)
      {
        Parameter param = parameters[i];
        if (param.Name.Equals(TALDEMEXDefines.TALDEMEX_DEFINES_AUDIO_INPUTSOURCE) && param.Type == Parameter.TYPE.SDK)
        {
          if (Microphone.Default != null)
          {
            parameters[i] = new Parameter(TALDEMEXDefines.TALDEMEX_DEFINES_AUDIO_INPUTSOURCE, Encoding.UTF8.GetBytes("Microphone"), Parameter.TYPE.SDK);
          }
        }
      }
    }

    /// <summary>
    /// Returns -1 without changing any state when a callback is null, when the device is not the
    /// microphone, or when no microphone was found; otherwise it stores the callbacks, prepares the
    /// encoder and starts capture, then returns 0.
    /// </summary>
    public int startRecording(InputDevice inputDevice, AudioCallback audioCallback, StopCallback stopCallback,
                            StartOfSpeechCallback startOfSpeechCallback, NoSpeechCallback noSpeechCallback,
                            EndOfSpeechCallback endOfSpeechCallback, Object context)
    {
      if (audioCallback == null || stopCallback == null || startOfSpeechCallback == null || noSpeechCallback == null || endOfSpeechCallback == null)
      {
        return -1;
      }

      if (inputDevice != InputDevice.MICROPHONE || mic == null) { return -1; }

      this.audioCbRec = audioCallback;
      this.stopCallback = stopCallback;
      this.startOfSpeechCallback = startOfSpeechCallback;
      this.noSpeechCallback = noSpeechCallback;
      this.endOfSpeechCallback = endOfSpeechCallback;
      this.contextStartRec = context;

      if (isSpeexCodec(codec))
      {
        // The end-pointer is re-initialised on each start, so detection state does not carry over
        // from an earlier session.
        endPointing.init(this.parameters);
      }

      if (isSpeexNbCodec(codec))
      {
        // Narrowband passes 0 and 8000, wideband passes 1 and 16000. VBR and VAD are switched on
        // because OnBufferReady feeds the encoder's relative quality into the end-pointer.
        speexEncoder.init(0, 8, 8000, 1);
        speexEncoder.getEncoder().setVbr(true);
        speexEncoder.getEncoder().setVad(true);
      }
      else if (isSpeexWbCodec(codec))
      {
        speexEncoder.init(1, 8, 16000, 1);
        speexEncoder.getEncoder().setVbr(true);
        speexEncoder.getEncoder().setVad(true);
      }
      // Removing before adding means the handler ends up attached exactly once, even if an earlier
      // session left it attached.
      mic.BufferReady -= eventHandler;
      mic.BufferReady += eventHandler;
      mic.Start();
      return 0;
    }

    public void pauseRecording(int pause)
    {
    }

    /// <summary>
    /// Does not stop the microphone directly. It stores the callback and context and posts STOP_REC
    /// to the first VR address, and handleMessage then stops capture and calls the callback.
    /// </summary>
    public void stopRecording(StopCallback stopCallback, Object context)
    {
      this.stopCbRec = stopCallback;
      this.contextStopRec = context;
      msgSys.send(new MessageData((int)CALLBACK_TYPE.STOP_REC, null), this, Thread.CurrentThread, msgSys.VRAddr[0]);
    }

    /// <summary>
    /// Runs for each filled microphone buffer. It reads the buffer, picks a branch by codec, and
    /// hands the result to the stored audio callback. The PCM branches pass audio in the first
    /// buffer; the Speex branches pass an empty first buffer and the encoded bytes in the second.
    /// </summary>
    public void OnBufferReady(object sender, EventArgs args)
    {
      int audioLength = 0;
      int vocoderLength = 0;

      mic.GetData(buffer);

      if (AudioSystemOEM.codec == TALDEMEXDefines.Codec.PCM16Bit8K)
      {
        // A new FIR is built on every buffer, so its ring buffer starts zeroed each time and no
        // filter history crosses buffer boundaries.
        FIR fir;
        if (mic.SampleRate == 44100)
        {
          // Change sample rate from 44100 (11*4*1000) to 8000 (4*2*1000) : up 2 times, down 11 times
          fir = new FIR((uint)ps16FilterCoeff_up2_down11.Length, ps16FilterCoeff_up2_down11, 15, 2, 11);
        }
        else
        {
          // Change sample rate from 16000 (2*8000) to 8000 : up 1 times, down 2 times
          fir = new FIR((uint)ps16FilterCoeff_up1_down2.Length, ps16FilterCoeff_up1_down2, 15, 1, 2);
        }
        // With a 16 kHz mic: 7040 bytes × 1 / 2 = 3520 output bytes, or 1760 samples. With 44.1
        // kHz: 19404 × 2 / 11 = 3528 bytes.
        byte[] outputBuffer = new byte[buffer.Length * fir.factor_up / fir.factor_down];
        // Holds the input samples after zero-stuffing, factor_up slots per input sample.
        short[] pcmShortInterpolatedBuffer = new short[buffer.Length * fir.factor_up / 2]; //2 bytes per sample

        // Interpolation : Insert samples into buffer - input buffer is now N times longer
        if (mic.SampleRate == 44100)
        {
          // Zero-stuffing: each even slot gets a little-endian 16-bit value built from two buffer
          // bytes, and the slot after it is set to zero.
          for (uint x = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[x + 1] & 0xFF) << 8) | (buffer[x] & 0xFF)); //get the pcm short value
            pcmShortInterpolatedBuffer[x + 1] = 0;
          }
        }
        else
        {
          // With factor_up 1 every slot is a real sample taken from byte pair 2x and 2x+1.
          for (uint x = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[2 * x + 1] & 0xFF) << 8) | (buffer[2 * x] & 0xFF)); //get the pcm short value
          }
        }

        // Apply FIR filter and decimate output
        for (uint i = 0, j = 0; i < pcmShortInterpolatedBuffer.Length; i += fir.factor_down, j += 2)
        {
          short sample = fir.downsample(fir.factor_down, ref pcmShortInterpolatedBuffer, i);
          outputBuffer[j] = (byte)(sample & 0xFF);
          outputBuffer[j + 1] = (byte)((sample & 0xFF00) >> 8);
        }

        audioLength = outputBuffer.Length;
        byte[] emptyBuffer = new byte[0];
        audioCbRec.audioCallback(ref outputBuffer, ref emptyBuffer, ref audioLength, ref vocoderLength, 0, contextStartRec);
      }
      else if (AudioSystemOEM.codec == TALDEMEXDefines.Codec.PCM16_16K)
      {
        // Starts from a copy of the raw buffer; on the non-44100 path this copy is sent unchanged.
        byte[] outputBuffer = (byte[])buffer.Clone();
        if (mic.SampleRate == 44100)
        {
          // Change sample rate from 44100 (11*4*1000) to 16000 (4*4*1000) : up 4 times, down 11 times
          FIR fir = new FIR((uint)ps16FilterCoeff_up4_down11.Length, ps16FilterCoeff_up4_down11, 15, 4, 11);
          outputBuffer = new byte[buffer.Length * fir.factor_up / fir.factor_down];
          short[] pcmShortInterpolatedBuffer = new short[buffer.Length * fir.factor_up / 2]; //2 bytes per sample
          // x steps through zero-stuffed slots four at a time while y steps through input bytes
          // two at a time. Only every fourth slot is written; the others keep the zero the new
          // array was created with.
          for (uint x = 0, y = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up, y += 2)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[y + 1] & 0xFF) << 8) | (buffer[y] & 0xFF));
          }
          for (uint i = 0, j = 0; i < pcmShortInterpolatedBuffer.Length; i += fir.factor_down, j += 2)
          {
            short sample = fir.downsample(fir.factor_down, ref pcmShortInterpolatedBuffer, i);
            outputBuffer[j] = (byte)(sample & 0xFF);
            outputBuffer[j + 1] = (byte)((sample & 0xFF00) >> 8);
          }
        }
        // else the microphone already records at 16000: the buffer goes as it is

        audioLength = outputBuffer.Length;
        byte[] emptyBuffer = new byte[0];
        audioCbRec.audioCallback(ref outputBuffer, ref emptyBuffer, ref audioLength, ref vocoderLength, 0, contextStartRec);
      }
      else if (isSpeexNbCodec(codec))
      {
        FIR fir;
        if (mic.SampleRate == 44100)
        {
          // Change sample rate from 44100 (11*4*1000) to 8000 (4*2*1000) : up 2 times, down 11 times
          fir = new FIR((uint)ps16FilterCoeff_up2_down11.Length, ps16FilterCoeff_up2_down11, 15, 2, 11);
        }
        else
        {
          // Change sample rate from 16000 (2*8000) to 8000 : up 1 times, down 2 times
          fir = new FIR((uint)ps16FilterCoeff_up1_down2.Length, ps16FilterCoeff_up1_down2, 15, 1, 2);
        }
        // The result is in samples rather than bytes, which is why the byte count is also divided
        // by 2 here.
        short[] outputShortBuffer = new short[buffer.Length * fir.factor_up / (2 * fir.factor_down)];
        short[] pcmShortInterpolatedBuffer = new short[buffer.Length * fir.factor_up / 2]; //2 bytes per sample

        // Interpolation : Insert samples into buffer - input buffer is now N times longer
        if (mic.SampleRate == 44100)
        {
          for (uint x = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[x + 1] & 0xFF) << 8) | (buffer[x] & 0xFF)); //get the pcm short value
            pcmShortInterpolatedBuffer[x + 1] = 0;
          }
        }
        else
        {
          for (uint x = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[2 * x + 1] & 0xFF) << 8) | (buffer[2 * x] & 0xFF)); //get the pcm short value
          }
        }

        // Apply FIR filter and decimate output
        for (uint i = 0, j = 0; i < pcmShortInterpolatedBuffer.Length; i += fir.factor_down, j++)
        {
          short sample = fir.downsample(fir.factor_down, ref pcmShortInterpolatedBuffer, i);
          outputShortBuffer[j] = sample;
        }

        int frameSize = speexEncoder.getFrameSize();
        // Only whole frames are encoded; leftover samples at the end of the buffer are not passed
        // to the encoder in this call.
        int nbrFrames = outputShortBuffer.Length / frameSize;
        // The output array reserves 62 bytes per frame, and getProcessedData later reports how
        // many of them hold data.
        byte[] outputBytes = new byte[nbrFrames * 62];
        int nbrProcessedBytes;
        try
        {
          for (int i = 0; i < nbrFrames; i++)
          {
            speexEncoder.processData(outputShortBuffer, i * frameSize, frameSize);
            float relativeQuality = speexEncoder.getEncoder().getRelativeQuality();
            // The encoder's relative quality for the frame drives the voice-activity decision, and
            // that decision drives the end-pointer state machine.
            int speechDetection = endPointing.vad_process(relativeQuality);
            epType detectionResult = endPointing.endpointer_detection(speechDetection);
            if (detectionResult == epType.SPEECH_START)
            {
              startOfSpeechCallback.startOfSpeechCallback(contextStartRec);
            }
            else if (detectionResult == epType.SPEECH_END)
            {
              // On end of speech capture stops and the handler is detached before the callback.
              // The remaining frames are not encoded, but the frames already encoded are still
              // delivered below.
              mic.Stop();
              mic.BufferReady -= eventHandler;
              endOfSpeechCallback.endOfSpeechCallback(contextStartRec);

              break;
            }
          }

          nbrProcessedBytes = speexEncoder.getProcessedData(outputBytes, 0);
          // A negative count, or any exception from the encoder or end-pointer, is reported as
          // zero encoded bytes, while the callback is still invoked.
          if (nbrProcessedBytes < 0) { nbrProcessedBytes = 0; }
        }
        catch (Exception)
        {
          nbrProcessedBytes = 0;
        }
        float average = 0;
        float peak = 0;
        long level = 0;
        // Computed over the whole resampled buffer, including samples beyond the last whole frame.
        getAudioLevels(outputShortBuffer, outputShortBuffer.Length, ref average, ref peak);
        if (endPointing.UseEnergyLevel)
        {
          // average is between -90 and 0 dB, so level is between 0 and 90. For example, an average
          // of -27.1 dB gives level 62. Without energy level the callback gets 0.
          level = (long)(90 + average);
        }

        vocoderLength = nbrProcessedBytes;
        byte[] emptyBuffer = new byte[0];
        // audioLength stays 0 here, and vocoderLength carries the encoded byte count that goes
        // with outputBytes.
        audioCbRec.audioCallback(ref emptyBuffer, ref outputBytes, ref audioLength, ref vocoderLength, level, contextStartRec);
      }
      else if (isSpeexWbCodec(codec))
      {
        FIR fir;
        if (mic.SampleRate == 44100)
        {
          // Change sample rate from 44100 (11*4*1000) to 16000 (4*4*1000) : up 4 times, down 11 times
          fir = new FIR((uint)ps16FilterCoeff_up4_down11.Length, ps16FilterCoeff_up4_down11, 15, 4, 11);
        }
        else
        {
          // Keep sample rate at 16000 : up 1 times, down 1 times
          fir = new FIR((uint)ps16FilterCoeff_up1_down1.Length, ps16FilterCoeff_up1_down1, 15, 1, 1);
        }
        short[] outputShortBuffer = new short[buffer.Length * fir.factor_up / (2 * fir.factor_down)];
        short[] pcmShortInterpolatedBuffer = new short[buffer.Length * fir.factor_up / 2]; //2 bytes per sample

        // Interpolation : Insert samples into buffer - input buffer is now N times longer
        if (mic.SampleRate == 44100)
        {
          // Four slots per input sample: the real value, then three explicit zeros.
          for (uint x = 0, y = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up, y += 2)
          {
            pcmShortInterpolatedBuffer[x] = (short)(((buffer[y + 1] & 0xFF) << 8) | (buffer[y] & 0xFF));
            pcmShortInterpolatedBuffer[x + 1] = 0;
            pcmShortInterpolatedBuffer[x + 2] = 0;
            pcmShortInterpolatedBuffer[x + 3] = 0;
          }
          // Apply FIR filter and decimate output
          for (uint i = 0, j = 0; i < pcmShortInterpolatedBuffer.Length; i += fir.factor_down, j++)
          {
            short sample = fir.downsample(fir.factor_down, ref pcmShortInterpolatedBuffer, i);
            outputShortBuffer[j] = sample;
          }
        }
        else
        {
          // With factor_up and factor_down both 1, the samples are written straight into
          // outputShortBuffer and the FIR is not used.
          for (uint x = 0, y = 0; x < pcmShortInterpolatedBuffer.Length; x += fir.factor_up, y += 2)
          {
            outputShortBuffer[x] = (short)(((buffer[y + 1] & 0xFF) << 8) | (buffer[y] & 0xFF));
          }
        }

        // A frame size of 0 is treated as an encoder that was not initialised, so it is set up
        // here from the shared codec.
        if (speexEncoder.getFrameSize() == 0)
        {
          if (AudioSystemOEM.isSpeexNbCodec(AudioSystemOEM.codec))
          {
            speexEncoder.init(0, 8, 8000, 1);
            speexEncoder.getEncoder().setVbr(true);
            speexEncoder.getEncoder().setVad(true);
          }
          else if (AudioSystemOEM.isSpeexWbCodec(AudioSystemOEM.codec))
          {
            speexEncoder.init(1, 8, 16000, 1);
            speexEncoder.getEncoder().setVbr(true);
            speexEncoder.getEncoder().setVad(true);
          }
        }

        int frameSize = speexEncoder.getFrameSize();
        int nbrFrames = outputShortBuffer.Length / frameSize;
        // Wideband reserves 106 bytes per frame, where narrowband reserves 62.
        byte[] outputBytes = new byte[nbrFrames * 106];
        int nbrProcessedBytes;
        try
        {
          for (int i = 0; i < nbrFrames; i++)
          {
            speexEncoder.processData(outputShortBuffer, i * frameSize, frameSize);
            float relativeQuality = speexEncoder.getEncoder().getRelativeQuality();
            int speechDetection = endPointing.vad_process(relativeQuality);
            epType detectionResult = endPointing.endpointer_detection(speechDetection);
            if (detectionResult == epType.SPEECH_START)
            {
              startOfSpeechCallback.startOfSpeechCallback(contextStartRec);
            }
            else if (detectionResult == epType.SPEECH_END)
            {
              mic.Stop();
              mic.BufferReady -= eventHandler;
              endOfSpeechCallback.endOfSpeechCallback(contextStartRec);

              break;
            }
          }

          nbrProcessedBytes = speexEncoder.getProcessedData(outputBytes, 0);
          if (nbrProcessedBytes < 0) { nbrProcessedBytes = 0; }
        }
        catch (Exception)
        {
          nbrProcessedBytes = 0;
        }
        float average = 0;
        float peak = 0;
        long level = 0;
        getAudioLevels(outputShortBuffer, outputShortBuffer.Length, ref average, ref peak);
        if (endPointing.UseEnergyLevel)
        {
          level = (long)(90 + average);
        }

        vocoderLength = nbrProcessedBytes;
        byte[] emptyBuffer = new byte[0];
        // The audio callback is skipped when none has been stored.
        if (audioCbRec != null)
        {
          audioCbRec.audioCallback(ref emptyBuffer, ref outputBytes, ref audioLength, ref vocoderLength, level, contextStartRec);
        }
      }
    }

    /// <summary>
    /// Returns false for a null audio callback or a non-speaker device. Otherwise a new handler is
    /// created each time, and it is dropped again if its start throws AudioSystemException.
    /// </summary>
    public bool startPlayback(OutputDevice outputDevice, AudioCallback audioCallback,
                            DoneCallback doneCallback, Object context)
    {
      if (audioCallback == null) { return false; }

      if (outputDevice != OutputDevice.SPEAKER) { return false; }
      playBackHandler = new PlayBackHandler();
      try
      {
        playBackHandler.startPlayback(audioCallback, doneCallback, context);
      }
      catch (AudioSystemException ex)
      {
        // Reports AUDIO_ERROR through the done callback before the handler is discarded.
        playBackHandler.onPlaybackError(ex);
        playBackHandler = null;
        return false;
      }
      return true;
    }

    public void pausePlayback(int pause)
    {
      if (playBackHandler != null)
      {
        playBackHandler.pausePlayback(pause);
      }
    }

    /// <summary>
    /// The stop callback is called only when a playback handler exists; the handler reference is
    /// cleared either way.
    /// </summary>
    public void stopPlayback(StopCallback stopCallback, Object context)
    {
      if (playBackHandler != null)
      {
        playBackHandler.stopPlayback(stopCallback, context);
      }
      playBackHandler = null;
    }

    /// <summary>
    /// Dispatches the posted recording commands. Only STOP_REC has an effect: it stops and detaches
    /// the microphone if there is one, then calls the stop callback stored by stopRecording.
    /// </summary>
    public void handleMessage(MessageData msgData, Object msgSender)
    {
      switch ((CALLBACK_TYPE)msgData.command)
      {
        case CALLBACK_TYPE.AUDIO_REC:
          break;
        case CALLBACK_TYPE.STOP_REC:
          if (mic != null)
          {
            mic.Stop();
            mic.BufferReady -= eventHandler;
          }
          stopCbRec.stopCallback(AudioStatus.AUDIO_OK, contextStopRec);
          break;
        case CALLBACK_TYPE.AUDIO_PLA:
          break;
        case CALLBACK_TYPE.STOP_PLA:
          break;
        case CALLBACK_TYPE.DONE:
          break;
        default:
          break;
      }
    }
    /// <summary>
    /// The byte values travel as MessageData.command and are cast back in handleMessage.
    /// </summary>
    enum CALLBACK_TYPE : byte
    {
      AUDIO_REC = 0,
      STOP_REC = 1,
      AUDIO_PLA = 2,
      STOP_PLA = 3,
      DONE = 4
    }
    /* Return true if the codec is a Speex NB or WB codec */
    internal static bool isSpeexCodec(TALDEMEXDefines.Codec codec)
    {
      // These range checks rely on the Speex enum members being declared in order: NB_R0 through
      // NB_R7, then WB_R0 through WB_R10.
      return codec >= TALDEMEXDefines.Codec.SPEEX_NB_R0 && codec <= TALDEMEXDefines.Codec.SPEEX_WB_R10;
    }

    /* Return true if the codec is a Speex NB codec */
    internal static bool isSpeexNbCodec(TALDEMEXDefines.Codec codec)
    {
      return codec >= TALDEMEXDefines.Codec.SPEEX_NB_R0 && codec <= TALDEMEXDefines.Codec.SPEEX_NB_R7;
    }

    /* Return true if the codec is a Speex WB codec */
    internal static bool isSpeexWbCodec(TALDEMEXDefines.Codec codec)
    {
      return codec >= TALDEMEXDefines.Codec.SPEEX_WB_R0 && codec <= TALDEMEXDefines.Codec.SPEEX_WB_R10;
    }

    /// <summary>
    /// Returns 16000 for wideband Speex and PCM16_16K, and 8000 for every other codec. Decoder init
    /// and the playback sound instance use this value.
    /// </summary>
    internal static int getSampleRate()
    {
      if (isSpeexWbCodec(AudioSystemOEM.codec) || AudioSystemOEM.codec == TALDEMEXDefines.Codec.PCM16_16K)
      {
        return 16000;
      }
      else
      {
        return 8000;
      }
    }

    /// <summary>
    /// Sums each squared sample shifted right by 9 and divides by 32768², then converts to dB and
    /// clamps the result to at most 0. For example, one sample of 32767 gives 2097024, a power of
    /// about 0.00195, and about -27.1 dB. Average and peak receive the same value.
    /// </summary>
    private void getAudioLevels(short[] pcmData, long length, ref float average, ref float peak)
    {
      long sum = 0;
      for (int i = 0; i < length; i++)
      {
        long current = pcmData[i];
        sum += (current * current) >> 9;
      }

      double power = (sum / (32768.0 * 32768.0));
      double decibels;
      if (power < 1e-9)
      {
        // Powers below 1e-9, including silence, are pinned to -90 dB so that Log10 never sees 0.
        decibels = -90;
      }
      else
      {
        decibels = 10 * Math.Log10(power);
        if (decibels > 0) { decibels = 0; }
      }
      average = (float)decibels;
      peak = (float)decibels;
    }

    /// <summary>
    /// Polyphase-style decimating FIR: samples go into a ring buffer, and each downsample call adds
    /// factor_down inputs and returns one output rounded from the scale-bit fixed-point sum.
    /// </summary>
    private class FIR
    {
      uint nTaps;
      /// <summary>
      /// Index in z where the next input is written; writes move downward and wrap, so the newest
      /// sample sits at state after each push.
      /// </summary>
      int state = 0;
      short[] z;
      public uint factor_up;
      public uint factor_down;
      uint scale;
      short[] h;
      long round;

      public FIR(uint nTaps, short[] pCoeffs, uint scale, uint factor_up, uint factor_down)
      {
        z = new short[nTaps];
        this.factor_up = factor_up;
        this.factor_down = factor_down;
        this.h = pCoeffs;
        this.nTaps = nTaps;
        this.scale = scale;
        // Half of 2^scale, used for rounding; scale 15 gives 16384.
        round = 1 << (int)(scale - 1);
        reset();
      }

      public void reset()
      {
        state = 0;
        for (int i = 0; i < z.Length; ++i)
        {
          z[i] = 0;
        }
      }

      /// <summary>
      /// Reads pInput[inputIndex .. inputIndex+nInput-1], so the caller must have at least nInput
      /// samples from inputIndex on.
      /// </summary>
      public short downsample(uint nInput, ref short[] pInput, uint inputIndex)
      {
        long sample = 0;
        uint hIndex = 0;
        int zIndex;
        uint zStart = 0;
        uint zEnd = nTaps - 1;
        uint nCopy;

        // Push data into ring-buffer "z[]"
        zIndex = state;
        // Writes go backwards and wrap from below 0 to nTaps-1. Because zIndex is an int, the
        // comparison with the unsigned zStart catches -1.
        for (uint n = 0; n < nInput; ++n, ++inputIndex)
        {
          z[zIndex--] = pInput[inputIndex];

          if (zIndex < zStart)
            zIndex = (int)zEnd;
        }
        // Moves state to the slot of the newest sample. Example with nTaps 4, state 0, two inputs
        // a then b: z[0]=a, z[3]=b, and state becomes -1+4=3.
        state -= ((int)nInput - 1);
        if (state < 0)
          state += (int)nTaps;    // Add 'nTaps' value to 'z[]' index

        // Multiply coefficients by "z[]" data
        zIndex = state;

        // h[0] multiplies the newest sample and later taps reach older ones: first from state to
        // the end of z, then wrapping from 0. In the example that is z[3]=b, then z[0]=a, z[1],
        // z[2].
        nCopy = nTaps - (uint)state;
        while (nCopy-- != 0)
        {
          sample += (long)h[hIndex++] * (long)z[zIndex++];
        }

        zIndex = 0;
        nCopy = (uint)state;
        while (nCopy-- != 0)
        {
          sample += (long)h[hIndex++] * (long)z[zIndex++];
        }
        // Steps state down once more so the next call writes just below the current newest sample,
        // in the example at z[2].
        --state;
        if (state < 0)
          state += (int)nTaps;    // Add 'nTaps' value to 'z[]' index

        //Round to 16-bit value
        if (sample >= 0)
        {
          // Adds half a step away from zero, then shifts right by scale to bring the long
          // accumulator back to 16-bit range.
          sample += round;
        }
        else
        {
          sample -= round;
        }

        //Return result
        return (short)(sample >> (int)scale);
      }
    }

    public OutputDevice getOutputDevice()
    {
      return OutputDevice.SPEAKER;
    }

    public InputDevice getInputDevice()
    {
      return InputDevice.MICROPHONE;
    }

    /// <summary>
    /// Pulls audio from the application's callback whenever the sound instance asks for more,
    /// decodes it when the codec is Speex, and reports the end through the done callback.
    /// </summary>
    private class PlayBackHandler
    {
      SpeexDecoder speexDecoder;
      DynamicSoundEffectInstance dynamicPlayback;
      AudioCallback audioCb;
      DoneCallback doneCb;
      StopCallback stopCb;
      object contextStart;
      object contextStop;
      EventHandler<EventArgs> playbackEventHandler;
      /// <summary>
      /// When false, the next BufferNeeded skips the callback and goes straight to the done path.
      /// </summary>
      bool askMoreData = true;
      /// <summary>
      /// Static, so every handler instance takes the same lock; C# lock is re-entrant, which lets
      /// createDynamicSoundEffectInstance lock again while startPlayback holds it.
      /// </summary>
      static object audioPlaybackLock = new object();
      static int PLAYBACK_MAX_PCM_PACKET_SIZE = 0x80000;
      static int PLAYBACK_MAX_SPEEX_PACKET_SIZE = 0x80000;

      /// <summary>
      /// Any AudioSystemException thrown here, from decoder init or sound instance creation,
      /// reaches AudioSystemOEM.startPlayback, which turns it into an error report.
      /// </summary>
      public void startPlayback(AudioCallback audioCb, DoneCallback doneCb, Object contextStart)
      {
        lock (audioPlaybackLock)
        {
          this.audioCb = audioCb;
          this.doneCb = doneCb;
          this.contextStart = contextStart;
          if (AudioSystemOEM.isSpeexCodec(AudioSystemOEM.codec))
          {
            speexDecoder = new SpeexDecoder();
            // Mode 0 for narrowband and 1 for wideband, at the rate from getSampleRate.
            if (speexDecoder.init(AudioSystemOEM.isSpeexNbCodec(AudioSystemOEM.codec) ? 0 : 1, AudioSystemOEM.getSampleRate(), 1, false) == false)
            {
              throw new AudioSystemException("SpeexDecoder init failed");
            }
          }
          createDynamicSoundEffectInstance();
          // Starting playback makes the instance raise BufferNeeded, which is where OnBufferNeeded
          // pulls the first data.
          dynamicPlayback.Play();
        }
      }

      /// <summary>
      /// Tears down the sound instance, then always calls the given stop callback with AUDIO_OK
      /// while still holding the lock.
      /// </summary>
      public void stopPlayback(StopCallback stopCb, Object contextStop)
      {
        lock (audioPlaybackLock)
        {
          this.contextStop = contextStop;
          this.stopCb = stopCb;

          clearPlayback(true);

          // Send stop response message to application
          stopCb.stopCallback(AudioStatus.AUDIO_OK, contextStop);
        }
      }

      public void onPlaybackError(AudioSystemException ex)
      {
        lock (audioPlaybackLock)
        {
          clearPlayback(false);
          doneCb.doneCallback(AudioStatus.AUDIO_ERROR, contextStart);
        }
      }

      /// <summary>
      /// Safe to call when no instance exists. Exceptions from Stop are swallowed so that detaching
      /// and disposing still happen. The flag decides whether a later BufferNeeded would still ask
      /// the callback for data.
      /// </summary>
      private void clearPlayback(bool moreData)
      {
        if (dynamicPlayback != null)
        {
          try
          {
            dynamicPlayback.Stop();
          }
          catch (Exception)
          {
          }
          dynamicPlayback.BufferNeeded -= playbackEventHandler;
          dynamicPlayback.Dispose();
          dynamicPlayback = null;
        }
        askMoreData = moreData;
      }

      private void createDynamicSoundEffectInstance()
      {
        lock (audioPlaybackLock)
        {
          try
          {
            // Mono output at the codec's sample rate; any failure is rethrown as
            // AudioSystemException with the original message attached.
            dynamicPlayback = new DynamicSoundEffectInstance(AudioSystemOEM.getSampleRate(), AudioChannels.Mono);

            playbackEventHandler = new EventHandler<EventArgs>(this.OnBufferNeeded);
            dynamicPlayback.BufferNeeded += playbackEventHandler;
          }
          catch (Exception ex)
          {
            throw new AudioSystemException("Could not instanciate DynamicSoundEffectInstance object:" + ex.Message);
          }
        }
      }

      internal void pausePlayback(int pause)
      {
      }

      /// <summary>
      /// Asks the callback for one chunk and submits it. A status of -1 ends playback, 0 submits
      /// 320 zero bytes (160 silent samples) so the instance keeps running, and a positive status
      /// is the byte count to decode or play.
      /// </summary>
      public void OnBufferNeeded(object sender, EventArgs args)
      {
        lock (audioPlaybackLock)
        {
          int bufferLength = 0;

          MemoryStream ms = new MemoryStream();

          if (AudioSystemOEM.isSpeexCodec(AudioSystemOEM.codec))
          {
            if (askMoreData == true)
            {
              byte[] speexBuffer = new byte[PLAYBACK_MAX_SPEEX_PACKET_SIZE];
              int audioStatus = 0;
              byte[] emptyBuffer = new byte[0];
              int emptyLength = 0;
              // For Speex, the encoded bytes come back in the second buffer and the status in the
              // fourth argument.
              this.audioCb.audioCallback(ref emptyBuffer, ref speexBuffer, ref emptyLength, ref audioStatus, 0, contextStart);

              if (audioStatus == -1)
              {
                askMoreData = false;
                bufferLength = 0;
              }
              else if (audioStatus == 0)
              {
                byte[] silence = new byte[320];
                dynamicPlayback.SubmitBuffer(silence, 0, 320);
                return;
              }
              else
              {
                try
                {
                  // The whole encoded chunk is fed in first; the loop below then drains decoded
                  // PCM until processData returns a negative status or throws.
                  speexDecoder.processData(speexBuffer, 0, audioStatus);
                }
                catch (Exception)
                {
                }
                int processStatus = 0;
                do
                {
                  try
                  {
                    processStatus = speexDecoder.processData(false);

                    int length;
                    byte[] pcmBuffer = new byte[speexDecoder.getProcessedDataByteSize()];
                    length = speexDecoder.getProcessedData(pcmBuffer, 0);

                    ms.Write(pcmBuffer, 0, length);
                  }
                  catch (Exception)
                  {
                    break;
                  }
                }
                while (processStatus >= 0);
                bufferLength = ms.ToArray().Length;
              }
            }
            // An empty result, either after status -1 or when decoding produced nothing, tears
            // playback down and reports AUDIO_OK through the done callback.
            if (bufferLength > 0)
            {
              try
              {
                dynamicPlayback.SubmitBuffer(ms.ToArray(), 0, bufferLength);
              }
              catch (Exception)
              {
              }
              finally
              {
                ms.Dispose();
                ms = null;
              }
            }
            else
            {
              clearPlayback(false);
              doneCb.doneCallback(AudioStatus.AUDIO_OK, contextStart);
            }

          }
          else
          {
            if (askMoreData == true)
            {
              byte[] pcmBuffer = new byte[PLAYBACK_MAX_PCM_PACKET_SIZE];
              int audioStatus = 0;
              byte[] emptyBuffer = new byte[0];
              int emptyLength = 0;
              // For PCM the samples come back in the first buffer and the status in the third
              // argument, the opposite of the Speex call above.
              audioCb.audioCallback(ref pcmBuffer, ref emptyBuffer, ref audioStatus, ref emptyLength, 0, contextStart);
              if (audioStatus == -1)
              {
                askMoreData = false;
                bufferLength = 0;
              }
              else if (audioStatus == 0)
              {
                byte[] silence = new byte[320];
                dynamicPlayback.SubmitBuffer(silence, 0, 320);
                return;
              }
              else
              {
                // The PCM bytes are copied as they are; no resampling is done on playback.
                ms.Write(pcmBuffer, 0, audioStatus);
                bufferLength = ms.ToArray().Length;
              }
            }
            if (bufferLength > 0)
            {
              try
              {
                dynamicPlayback.SubmitBuffer(ms.ToArray(), 0, bufferLength);
              }
              catch (Exception)
              {
              }
              finally
              {
                ms.Dispose();
                ms = null;
              }
            }
            else
            {
              clearPlayback(false);
              doneCb.doneCallback(AudioStatus.AUDIO_OK, contextStart);
            }
          }
        }

      }
    }
  }
}
