/*
 * Records microphone audio through an audio system built from the manager's message system and
 * codec, feeds it to an audio sink and reports progress to a listener. record and stop only post
 * START or STOP commands through the message system, and handleMessage later runs the matching
 * handler. That handler either starts recording, with this object acting as every audio callback,
 * or asks the audio system to stop. Audio callbacks pass each buffer to the sink one call late, so
 * whichever stop callback ends the session can hand over the last held buffer flagged as final.
 * The started and stopped flags keep a second start from reaching the audio system and skip
 * stopping once recording has ended.
 */
using System;
using System.Collections.Generic;
using System.Threading;


using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.util;

using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.audiorecord;

using com.normenex.taldemex.client.sdk.components.resource.common;


using com.normenex.taldemex.client.sdk.oem;

using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.components.impl.audiorecord
{
    public class RecorderImpl : Recorder, MessageHandler, AudioCallback, StopCallback, EndOfSpeechCallback, NoSpeechCallback, StartOfSpeechCallback
    {
        internal readonly MessageSystem msgSys;
        private readonly TALDEMEXDefines.Codec codec;
        private readonly AudioSystem audioSys;
        private readonly TALDEMEXAudioRecordListener eventListener;
        private readonly TALDEMEXAudioSink audioSink;

        /// <summary>
        /// Set by uponAudioStopped; after that, stop requests no longer call the audio system.
        /// </summary>
        private bool stopped = false;
        /// <summary>
        /// True only after startRecording returned 0; any later start request reports RECORD_ERROR
        /// instead.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Most recent audio buffer, kept as this object's own copy until the next callback or the
        /// end of recording shows whether it is the last one.
        /// </summary>
        private byte[] audioSegBuf = null;

        /// <summary>
        /// Command codes carried as a byte in MessageData and cast back in handleMessage.
        /// </summary>
        private enum CMD : byte { AUDIO_RECORDER_START_RECORDING, AUDIO_RECORDER_STOP_RECORDING };

        public RecorderImpl(TALDEMEXAudioRecordListener eventListener, TALDEMEXAudioSink audioSink, Manager manager, List<Parameter> parameters)
        {
            this.eventListener = eventListener;
            this.audioSink = audioSink;
            // manager must be a TALDEMEXManager; any other Manager makes these casts throw
            // InvalidCastException.
            this.msgSys = ((TALDEMEXManager)manager).MsgSys;
            this.codec = ((TALDEMEXManager)manager).Codec;
            this.audioSys = new AudioSystemOEM(msgSys, codec, parameters);
        }

        //---------------------------------------------------------------------
        public virtual void record()
        {
            // Posts a start command with this object as handler, addressed to the first VRAddr
            // entry; the real start happens in handleStartRecording, so STARTED or RECORD_ERROR
            // arrives through the listener, not as a return value.
            msgSys.send(new MessageData((byte)CMD.AUDIO_RECORDER_START_RECORDING, this), this, Thread.CurrentThread, msgSys.VRAddr[0]);
        }

        //---------------------------------------------------------------------
        public virtual void stop()
        {
            // Posts a stop command the same way; handleStopRecording does the work.
            msgSys.send(new MessageData((byte)CMD.AUDIO_RECORDER_STOP_RECORDING, this), this, Thread.CurrentThread, msgSys.VRAddr[0]);
        }

        //---------------------------------------------------------------------
        public void getParams(ref List<Parameter> parameters)
        {
            if (parameters == null)
            {
                throw new System.NullReferenceException("parameters can not be null!");
            }

            // Check if the type of any parameter in the list is not of type LISTENING; if so, throw an exception.
            for (int i = 0; i < parameters.Count; i++)
            {

                // Every entry must be of type SDK; the first entry of any other type aborts with
                // ArgumentException before the list is handed to the audio system.
                Parameter param = parameters[i];

                // What type of parameter is this?
                if (param.Type != Parameter.TYPE.SDK)
                {

                    // Throw an exception
                    throw new System.ArgumentException("Parameter type: " + param.Type + " not allowed. ");

                }

            }

            // Pass the list of parameters to the audio system.
            audioSys.getParams(ref parameters);

        }

        //---------------------------------------------------------------------
        public virtual void audioCallback(ref byte[] pcmData, ref byte[] vocoderData, ref int pcmDataLen, ref int vocoderDataLen, float avgAndPeakGain, object context)
        {
            // AMR and Speex sessions forward the encoded vocoder data and PCM sessions the raw PCM
            // data; any other codec leaves buf null, so nothing new is held, but a previously held
            // buffer is still flushed.
            byte[] buf = null;
            int bufSz = 0;

            if (Util.isAMRCodec(codec) || Util.isSpeexCodec(codec))
            {
                buf = vocoderData;
                bufSz = vocoderDataLen;
            }
            else if (Util.isPCMCodec(codec))
            {
                buf = pcmData;
                bufSz = pcmDataLen;
            }

            try
            {

                // Process previously saved buffer
                if (audioSegBuf != null && audioSegBuf.Length > 0)
                {
                    // The buffer held from the previous callback is now known not to be the last,
                    // so a copy goes to the sink with the final flag false.
                    byte[] audioBuf = new byte[audioSegBuf.Length];
                    Array.Copy(audioSegBuf, 0, audioBuf, 0, audioBuf.Length);

                    audioSink.addAudioBuf(audioBuf, false);
                    audioSegBuf = null;
                }

                // Save current buffer
                if (buf != null && bufSz > 0)
                {
                    // With buffers A then B and then a stop, A is sent during B's callback, and B
                    // is sent flagged final from uponAudioStopped.
                    audioSegBuf = new byte[bufSz];
                    Array.Copy(buf, 0, audioSegBuf, 0, bufSz);
                }

                // inform that a buffer has been recorded
                callRecorderUpdate(RecorderEvent.BUFFER_RECORDED, avgAndPeakGain);

            }
            catch (System.Exception)
            {
                // An exception while copying or feeding the sink reports RECORD_ERROR in place of
                // BUFFER_RECORDED; listener exceptions never get here, because callRecorderUpdate
                // discards them.
                callRecorderUpdate(RecorderEvent.RECORD_ERROR, null);
            }

        }

        //---------------------------------------------------------------------
        public virtual void stopCallback(AudioStatus status, object context)
        {
            // AUDIO_ERROR maps to RECORD_ERROR, and every other status maps to STOPPED.
            uponAudioStopped(context, (status == AudioStatus.AUDIO_ERROR) ? RecorderEvent.RECORD_ERROR : RecorderEvent.STOPPED);
        }
        
        //---------------------------------------------------------------------
        public virtual void startOfSpeechCallback(object context)
        {
            // Start of speech does not end recording, so no buffer is flushed and only the
            // listener is told.
            callRecorderUpdate(RecorderEvent.START_OF_SPEECH,null);
        }


        //---------------------------------------------------------------------
        public virtual void noSpeechCallback(object context)
        {
            uponAudioStopped(context, RecorderEvent.STOPPED_NO_SPEECH);
        }

        //---------------------------------------------------------------------
        public virtual void endOfSpeechCallback(object context)
        {
            uponAudioStopped(context, RecorderEvent.STOPPED_END_OF_SPEECH);
        }
       
        //---------------------------------------------------------------------
        private void uponAudioStopped(object context, RecorderEvent recorderEvent)
        {

            // Shared end path for the stop, no-speech and end-of-speech callbacks; marking stopped
            // first makes any later stop request skip the audio system.
            stopped = true;

            // The held buffer is the last one, so it goes to the sink flagged final; with nothing
            // held, the sink still receives a null buffer flagged final and so learns that the
            // stream ended.
            if (audioSegBuf != null)
            {
                byte[] audioBuf = new byte[audioSegBuf.Length];
                Array.Copy(audioSegBuf, 0, audioBuf, 0, audioBuf.Length);
                try
                {
                    // A sink failure replaces the stop reason passed in with RECORD_ERROR.
                    audioSink.addAudioBuf(audioBuf, true);
                }
                catch { recorderEvent = RecorderEvent.RECORD_ERROR; }
                audioSegBuf = null;
            }
            else
            {
                try
                {
                    audioSink.addAudioBuf(null, true);
                }
                catch { recorderEvent = RecorderEvent.RECORD_ERROR; }
            }

            // The listener hears the stop reason only after the sink has received the final flag.
            callRecorderUpdate(recorderEvent, null);
        }

        //---------------------------------------------------------------------
        private void callRecorderUpdate(RecorderEvent recorderEvent, object eventData)
        {
            // The listener may be null, and exceptions it throws are discarded so they cannot
            // break audio callbacks or message handling.
            if (eventListener != null)
            {
                try
                {
                    eventListener.recorderUpdate(this, recorderEvent, eventData);
                }
                catch { }
            }
        }

        //---------------------------------------------------------------------
        private void handleStartRecording()
        {
            // With a codec other than AMR, PCM or Speex the request is ignored and no event is
            // sent.
            if (Util.isAMRCodec(codec) || Util.isPCMCodec(codec) || Util.isSpeexCodec(codec))
            {
                if (!started)
                {
                    // start audio recording
                    int err = audioSys.startRecording(InputDevice.MICROPHONE, this, this, this, this, this, null);
                    // A return of 0 counts as success; any other value leaves started false and
                    // reports RECORD_ERROR.
                    started = (err == 0);

                    // inform that start routine has been finished
                    callRecorderUpdate( (started ? RecorderEvent.STARTED : RecorderEvent.RECORD_ERROR), null);

                }
                else
                {
                    // A start request while already started reports an error without touching the
                    // audio system.
                    callRecorderUpdate(RecorderEvent.RECORD_ERROR, null);
                }
            }
        }

        // ---------------------------------------------------------------------
        private void handleStopRecording()
        {
            // The stop outcome arrives later through stopCallback, which in turn sets stopped.
            if (!stopped)
            {
                // stop audio recording
                audioSys.stopRecording(this, null);
            }
        }

        // ---------------------------------------------------------------------
        public virtual void handleMessage(MessageData msgData, object msgSender)
        {
            // The command byte is cast back to CMD; values matching neither case are ignored.
            switch ((CMD)msgData.command)
            {

                case CMD.AUDIO_RECORDER_START_RECORDING:
                    {
                        handleStartRecording();
                    }
                    break;

                case CMD.AUDIO_RECORDER_STOP_RECORDING:
                    {
                        handleStopRecording();
                    }
                    break;
            }
        }

    }

}
