/*
 * Plays audio handed to it in chunks by feeding an OEM audio system that pulls data through
 * audioCallback. The public calls start, stop and addAudioBuf, as well as doneCallback, only post
 * commands through the message system to msgSys.VRAddr[0], and handleMessage later runs the
 * matching private handler. handleAddBuffer and audioCallback share the queued data (a byte
 * stream, or a packet queue for Speex) and the end-of-data flag under syncObj. Listener events are
 * raised through callPlayerUpdate as the state moves from INIT through STARTING and STARTED to
 * STOPPING or STOPPED; a start is accepted only from INIT, so a player runs once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.components.audioplayback;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;

namespace com.normenex.taldemex.client.sdk.components.impl.audioplayback
{
    public class PlayerImpl : Player, MessageHandler, AudioCallback, DoneCallback, StopCallback
    {
        // OEM message command
        private enum CMD : byte
        {
            /// <summary>
            /// Each value is sent as a byte in MessageData and mapped back to its handler in
            /// handleMessage.
            /// </summary>
            AUDIO_PLAYER_START_PLAYBACK, AUDIO_PLAYER_STOP_PLAYBACK, AUDIO_PLAYER_ADDBUFFER, AUDIO_OEM_DONE_CALLBACK
        }

        private enum State
        {
            INIT, STARTING, STARTED, PAUSED, STOPPING, STOPPED
        }

        private TALDEMEXDefines.Codec codec;
        private AudioSystem audioSys;
        private TALDEMEXAudioPlaybackListener eventListener;
        /// <summary>
        /// Pending AMR or PCM bytes not yet handed to the audio system; audioCallback replaces it
        /// with a fresh stream whenever it drains it.
        /// </summary>
        private MemoryStream baos;
        /// <summary>
        /// Set by the caller-side addAudioBuf once a last buffer is passed, so later adds are
        /// refused before any message is sent.
        /// </summary>
        private bool lastBufAdded;
        /// <summary>
        /// Speex buffers are kept as separate packets because audioCallback hands out exactly one
        /// packet per call.
        /// </summary>
        private Queue<byte[]> speexPackets;
        /// <summary>
        /// Set by handleAddBuffer when the last buffer arrives; lets audioCallback tell end of data
        /// (-1) from a temporary shortage (0).
        /// </summary>
        private bool doneAddingBuffers;

        private State state = State.INIT;

        internal MessageSystem msgSys;

        /// <summary>
        /// Guards baos, speexPackets and doneAddingBuffers between handleAddBuffer and
        /// audioCallback.
        /// </summary>
        private object syncObj;

        public PlayerImpl(TALDEMEXAudioPlaybackListener eventListener, Manager manager, List<Parameter> parameters)
        {
            this.eventListener = eventListener;
            // The manager must be a TALDEMEXManager; any other Manager implementation makes these
            // casts throw.
            this.msgSys = ((TALDEMEXManager)manager).MsgSys;
            this.codec = ((TALDEMEXManager)manager).Codec;
            // The audio system shares the manager's message system and codec, so the codec chosen
            // there decides which data path audioCallback uses.
            this.audioSys = new com.normenex.taldemex.client.sdk.oem.AudioSystemOEM(msgSys, codec, parameters);
            this.baos = new MemoryStream();
            this.speexPackets = new Queue<byte[]>();
            this.syncObj = new object();
        }

        public virtual TALDEMEXAudioSink AudioSink
        {
            get
            {
                // The player is its own sink, so addAudioBuf on this object is how audio reaches
                // it.
                return this;
            }
        }

        public bool isBluetoothHeadsetConnected()
        {
            OutputDevice device = audioSys.getOutputDevice();
            if (device == OutputDevice.BLUETOOTH_HEADSET)
            {
                return true;
            }

            return false;
        }

        public virtual void start()
        {
            // Only posts a command; the state check and the call to the audio system happen later
            // in handleStartPlayback via handleMessage.
            msgSys.send(new MessageData((byte)CMD.AUDIO_PLAYER_START_PLAYBACK, this), this, Thread.CurrentThread, 
                        msgSys.VRAddr[0]);
        }

        public virtual void stop()
        {
            // Posted like start; handleStopPlayback does the work.
            msgSys.send(new MessageData((byte)CMD.AUDIO_PLAYER_STOP_PLAYBACK, this), this, Thread.CurrentThread,
                        msgSys.VRAddr[0]);
        }

        public virtual void addAudioBuf(byte[] buffer, bool isLastBuf)
        {
            // A null buffer is allowed only as the last buffer, where it just marks end of data.
            if (buffer == null && !isLastBuf)
            {
                throw new System.NullReferenceException("buffer is null!");
            }
            // Checked on the calling side, so once a last buffer has been passed every later call
            // throws, even before the earlier messages are handled.
            if (lastBufAdded)
            {
                throw new TransactionProcessingException("audio player is full, the last buffer has already apended!");
            }
            else
            {
                if (!lastBufAdded)
                {
                    if (isLastBuf)
                    {
                        lastBufAdded = true;  
                    }
                }
            }

            // MessageData carries one object, so the buffer and flag are packed in this order and
            // unpacked by index in handleMessage.
            object[] data = new object[2];
            data[0] = buffer;
            data[1] = isLastBuf;

            msgSys.send(new MessageData((byte)CMD.AUDIO_PLAYER_ADDBUFFER, data), this, 
                        Thread.CurrentThread, msgSys.VRAddr[0]);
        }

        /// <summary>
        /// Called by the audio system to pull data: it copies into vocoderData for AMR and Speex or
        /// into pcmData for PCM, and reports the count through vocoderDataLen or pcmDataLen, where
        /// a positive count is bytes written, 0 means nothing is ready yet and -1 means all data
        /// has been played.
        /// </summary>
        public virtual void audioCallback(ref byte[] pcmData, ref byte[] vocoderData, ref int pcmDataLen, ref int vocoderDataLen, float avgAndPeakGain, object context)
        {
            int numBytesWritten = 0;

            // The first pull after an accepted start is taken as playback actually starting.
            if (state == State.STARTING)
            {
                state = State.STARTED;
                callPlayerUpdate(PlayerEvent.STARTED);
            }

            int bufToFillLen = 0;
            byte[] bufToFill = null;

            if (Util.isAMRCodec(codec) || Util.isSpeexCodec(codec))
            {
                bufToFill = vocoderData;
            }
            else if (Util.isPCMCodec(codec))
            {
                bufToFill = pcmData;
            }
            // The capacity the audio system offered for this call.
            bufToFillLen = bufToFill.Length;

            // Speex hands out one whole queued packet per call.
            if (Util.isSpeexCodec(codec))
            {
                lock (syncObj)
                {
                    if (speexPackets.Count == 0)
                    {
                        if (doneAddingBuffers)
                        {
                            numBytesWritten = -1;
                        }
                        else
                        {
                            numBytesWritten = 0;
                        }
                    }
                    else
                    {
                        byte[] speexBuf = null;
                        try
                        {
                            speexBuf = speexPackets.Dequeue();

                            // A packet is never split: if it does not fit the offered buffer, zero
                            // bytes are reported for this call.
                            if (bufToFillLen < speexBuf.Length)
                            {
                                numBytesWritten = 0;
                            }
                            else
                            {
                                numBytesWritten = speexBuf.Length;
                                System.Array.Copy(speexBuf, 0, bufToFill, 0, numBytesWritten);
                                speexBuf = null;
                            }
                        }
                        catch (Exception)
                        {
                            numBytesWritten = 0;
                        }
                    }
                }
            }
            else
            {
                lock (syncObj)
                {
                    // Empty stream: end of data once the last buffer was added, otherwise wait for
                    // more.
                    if (baos.Length <= 0)
                    {
                        if (doneAddingBuffers)
                        {
                            numBytesWritten = -1;
                        }
                        else
                        {
                            // no bufs available now, but we are waiting for more
                            numBytesWritten = 0;
                        }
                    }
                    else
                    {
                        byte[] tmpBuf;
                        // The whole pending stream is taken out and a fresh one started, so
                        // anything not copied this time must be written back.
                        tmpBuf = baos.ToArray();
                        try {
                            baos.Close();
                        } catch (Exception) {	
                        }
                        baos = null;
                        baos = new MemoryStream();

                        // Writes at most the offered capacity. Example: 5000 bytes pending and a
                        // 3200-byte buffer give 3200 now, and the remaining 1800 go back into the
                        // new stream for the next call.
                        if (bufToFillLen < tmpBuf.Length)
                        {
                            if (Util.isAMRCodec(codec))
                            {
                                numBytesWritten = bufToFillLen;
                            }
                            else if (Util.isPCMCodec(codec))
                            {
                                numBytesWritten = bufToFillLen;
                            }
                        }
                        else
                        {
                            if (Util.isAMRCodec(codec))
                            {
                                numBytesWritten = tmpBuf.Length;
                            }
                            else if (Util.isPCMCodec(codec))
                            {
                                numBytesWritten = tmpBuf.Length;
                            }
                        }

                        if (numBytesWritten < tmpBuf.Length)
                        {
                            // hold those data that can't be written
                            baos.Write(tmpBuf, numBytesWritten, tmpBuf.Length - numBytesWritten);
                        }
                        System.Array.Copy(tmpBuf, 0, bufToFill, 0, numBytesWritten);
                        tmpBuf = null;
                    }
                }
            }

            // BUFFER_PLAYED is raised for each call that delivered data, not for 0 or -1.
            if (numBytesWritten > 0)
                callPlayerUpdate(PlayerEvent.BUFFER_PLAYED);

            // The length goes back through the same slot the data was written to.
            if (Util.isAMRCodec(codec) || Util.isSpeexCodec(codec))
            {
                vocoderDataLen = numBytesWritten;
            }
            else if (Util.isPCMCodec(codec))
            {
                pcmDataLen = numBytesWritten;
            }
        }

        /// <summary>
        /// Posts the OEM completion as a message so the state change and listener event happen in
        /// handleMessage rather than directly in this call.
        /// </summary>
        public virtual void doneCallback(AudioStatus status, object context)
        {
            msgSys.send(new MessageData((byte)CMD.AUDIO_OEM_DONE_CALLBACK, new object[] { status, context }),
                         this, Thread.CurrentThread, msgSys.VRAddr[0]);
        }

        /// <summary>
        /// Any completion ends in STOPPED; only AUDIO_ERROR is reported as PLAYBACK_ERROR.
        /// </summary>
        private void handleAudioOEMDoneCallback(AudioStatus status, object context)
        {
            if (status == AudioStatus.AUDIO_ERROR) {
                state = State.STOPPED;
                callPlayerUpdate(PlayerEvent.PLAYBACK_ERROR);
            }
            else{
                state = State.STOPPED;
                callPlayerUpdate(PlayerEvent.STOPPED);
            }
        }

        /// <summary>
        /// Unlike doneCallback this is handled directly, changing state and notifying the listener
        /// inside the call.
        /// </summary>
        public virtual void stopCallback(AudioStatus status, object context)
        {
            state = State.STOPPED;
            callPlayerUpdate(status == AudioStatus.AUDIO_ERROR ? PlayerEvent.PLAYBACK_ERROR : PlayerEvent.STOPPED);
        }

        /// <summary>
        /// internallyCalled false is the path from handleMessage, where only a player still in INIT
        /// may start; a repeated start leaves the player STOPPED with PLAYBACK_ERROR.
        /// </summary>
        private void handleStartPlayback(bool internallyCalled)
        {
            if (!internallyCalled)
            {
                if (state == State.INIT)
                {
                    state = State.STARTING;
                }
                else
                {
                    state = State.STOPPED;
                    callPlayerUpdate(PlayerEvent.PLAYBACK_ERROR);
                    return;
                }
            }
            // Whichever path reaches here, playback is only requested from STARTING.
            if (state != State.STARTING)
            {
                state = State.STOPPED;
                callPlayerUpdate(PlayerEvent.PLAYBACK_ERROR);
                return;
            }
            // Output goes to the speaker, with this object as the audio and done callbacks; a
            // refused start is reported at once as an error.
            if (!audioSys.startPlayback(OutputDevice.SPEAKER, this, this, null))
            {
                state = State.STOPPED;
                callPlayerUpdate(PlayerEvent.PLAYBACK_ERROR);
            }
        }

        private void handleStopPlayback()
        {
            // Repeated stop requests are ignored once stopping or stopped; this object is passed
            // to receive the stop callback.
            if (state != State.STOPPED && state != State.STOPPING)
            {
                state = State.STOPPING;
                audioSys.stopPlayback(this, null);
            }
        }

        private void handleAddBuffer(byte[] buffer, bool isLastBuf)
        {
            // Same lock as audioCallback, so a pull never sees the end flag set without the data
            // added with it.
            lock (syncObj)
            {
                if (buffer != null)
                {
                    int offset = 0, len = buffer.Length;
                    if (Util.isAMRCodec(codec))
                    {
                        // An AMR buffer beginning with this six-byte header has the header skipped
                        // before storing, so only the bytes after it reach the audio system.
                        byte[] AMR_HEADER = { 0x23, 0x21, 0x41, 0x4D, 0x52, 0x0A };
                        if (buffer[0] == AMR_HEADER[0] && buffer[1] == AMR_HEADER[1]
                            && buffer[2] == AMR_HEADER[2] && buffer[3] == AMR_HEADER[3]
                            && buffer[4] == AMR_HEADER[4] && buffer[5] == AMR_HEADER[5])
                        {
                            offset = 6;
                            len -= 6;
                        }
                    }

                    // Speex stores each buffer unchanged as one packet; other codecs append the
                    // bytes to the shared stream.
                    if (Util.isSpeexCodec(codec))
                    {
                        speexPackets.Enqueue(buffer);
                    }
                    else
                    {
                        baos.Write(buffer, offset, len);
                    }
                }
                // Also reached with a null last buffer, which only marks end of data.
                if (isLastBuf)
                    doneAddingBuffers = true;
            }
        }

        public virtual void handleMessage(MessageData msgData, object msgSender)
        {
            // Runs the work posted by start, stop, addAudioBuf and doneCallback; unknown commands
            // are ignored.
            switch ((CMD)msgData.command)
            {
                case CMD.AUDIO_PLAYER_START_PLAYBACK:
                    handleStartPlayback(false);
                    break;
                case CMD.AUDIO_PLAYER_STOP_PLAYBACK:
                    handleStopPlayback();
                    break;
                case CMD.AUDIO_PLAYER_ADDBUFFER:
                    // Unpacks in the order addAudioBuf packed: buffer first, then the last-buffer
                    // flag.
                    object[] entry = (object[])msgData.data;
                    handleAddBuffer((byte[])entry[0], (bool)entry[1]);
                    break;
                case CMD.AUDIO_OEM_DONE_CALLBACK:
                    entry = (object[])msgData.data;
                    handleAudioOEMDoneCallback((AudioStatus)entry[0], entry[1]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Listener exceptions are swallowed so a failing listener cannot break the audio callbacks
        /// or message handling that raise events.
        /// </summary>
        private void callPlayerUpdate(PlayerEvent playerEvent)
        {
            if (eventListener != null)
            {
                try {
                    eventListener.playerUpdate(this, playerEvent);
                } catch (Exception) {
                }
            }
        }
    }
}
