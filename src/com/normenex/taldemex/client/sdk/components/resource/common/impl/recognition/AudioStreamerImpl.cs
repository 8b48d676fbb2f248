/*
 * Sends caller audio to the recognition session through the message system and returns results by
 * byte tag: AudioStreamerImpl posts commands that its own handleMessage later turns into calls to
 * the session's record-begin, record and record-end methods. RecDicCommonResource packs grammars
 * and parameters into a text part plus a length-prefixed binary part for load-grammar and
 * recognize requests. Grammar holds grammar bytes with a process-wide unique id. RecResults walks
 * a tagged result buffer. The constructor queues the record-begin, and each addAudioBuf call
 * queues one buffer. The audio id taken at construction ties every session call and the recognize
 * request to one stream.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common.impl.recognition
{
    using com.normenex.taldemex.client.sdk.components.general;
    using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
    using com.normenex.taldemex.client.sdk.components.resource.impl.common;
    using com.normenex.taldemex.client.sdk.common.util;
    using com.normenex.taldemex.client.sdk.common.oem.api;
    using System;
    using System.IO;
    using System.Threading;


    public class AudioStreamerImpl : AudioStreamer, TALDEMEXAudioSink, MessageHandler
    {
        /// <summary>
        /// Command codes start at 1, so ADD_AUDIO_BUFF is 2. They travel as a byte inside
        /// MessageData and are cast back in handleMessage.
        /// </summary>
        private enum CMD : byte { SEND_VAPBEGIN = 1, ADD_AUDIO_BUFF };

        private const String MESG_AUDIO_NULL = "the param \"buffer\" is null.";
        private const String MESG_TRANSACTION_PROCESSING_ERROR = "last audio buffer already added!";

        private TALDEMEXSession session;
        private int audioId;
        /// <summary>
        /// Becomes true once a call with isLastBuf has been accepted. From then on addAudioBuf
        /// throws instead of queueing more audio.
        /// </summary>
        private bool lastAudioBufAdded;
        private MessageSystem msgSys;

        public AudioStreamerImpl(Manager manager)
        {
            this.session = ((ManagerImpl)manager).Session;
            // The id is fetched once. It is passed to vapRecordBegin, vapRecord and vapRecordEnd,
            // and recognize reads it through AudioId to name this stream in the request.
            this.audioId = session.NewAudioId;
            this.msgSys = ((ManagerImpl)manager).MsgSys;

            // The record-begin command is posted during construction, before the caller can add
            // any buffer. Its handler runs through handleMessage like the buffer commands.
            this.msgSys.send(new MessageData((byte)CMD.SEND_VAPBEGIN, null),
                this, System.Threading.Thread.CurrentThread, this.msgSys.VRAddr[0]);
        }

        public int AudioId
        {
            get { return audioId; }
        }

        public void addAudioBuf(byte[] buffer, bool isLastBuf)
        {
            byte[] localBuffer = null;
            // A null buffer is accepted only when it marks the end, and then the handler sends
            // just the record-end.
            if ((null == buffer) && (false == isLastBuf))
            {
                throw new System.NullReferenceException(MESG_AUDIO_NULL);
            }

            // After the last buffer, every later call fails here, including another call with
            // isLastBuf true.
            if(true == lastAudioBufAdded)
            {
                throw new TransactionProcessingException(MESG_TRANSACTION_PROCESSING_ERROR);
            }
            
            if (true == isLastBuf )
                {
                    lastAudioBufAdded = true;
                }

            //clone buffer to avoid changing by caller while sending it
            if (null != buffer)
            {
                // The caller may reuse its array after this returns, so the queued message holds a
                // private copy.
                localBuffer = new byte[buffer.Length];
                Array.Copy(buffer, 0, localBuffer, 0, buffer.Length);
            }

            Object[] data = new object[2];
            data[0] = localBuffer;
            data[1] = isLastBuf;

            // The payload order, buffer first and the last-buffer flag second, must match the
            // unpacking in handleMessage.
            msgSys.send(new MessageData((byte)CMD.ADD_AUDIO_BUFF, data),
                this, System.Threading.Thread.CurrentThread, this.msgSys.VRAddr[0]);
        }

        public virtual void handleMessage(MessageData tranMsgData, System.Object msgSender)
        {
            // Commands other than the two known codes match no case and are ignored.
            switch ((CMD)tranMsgData.command)
            {
                case CMD.SEND_VAPBEGIN:
                    handleSendVapBegin();
                    break;
                case CMD.ADD_AUDIO_BUFF:
                    Object[] data = (Object[])tranMsgData.data;
                    handleAddAudioBuff((byte[])data[0], (bool)data[1]);
                    break;
            }
        }

        private void handleSendVapBegin()
        {
            session.vapRecordBegin(audioId);
        }

        private void handleAddAudioBuff(byte[] buffer, bool isLastBuf)
        {
            //if there is audio data send it out
            if (null != buffer)
            {
                // With a Speex codec, each buffer is framed with its length so the receiver can
                // split packets. Other codecs send the bytes as they are.
                if (Util.isSpeexCodec(this.session.Codec))
                {
                    ///Speex audio packet format:
                    ///[1-1+VariLenOfBufLen] indicates length of buffer
                    ///    bit7 - is 1 if length of buffer > 1 byte, otherwise is 0
                    ///    rest of 7 bits contribute to length of buffer
                    ///[1+VariLenOfBufLen-1+VariLenOfBufLen+bufLen] indicates buffer
                    ///

                    MemoryStream speexStream = new MemoryStream();
                    // The length is written as big-endian 7-bit groups, with bit 7 set on every
                    // byte but the last. For example, 300 becomes 0x82 (300>>7 is 2, plus the
                    // flag) and then 0x2C (300&0x7F is 44). A length of 0 gives a single 0x00
                    // byte. Lengths of 2^28 or more reach the final else and return at once, so
                    // nothing is sent for that call.
                    if (buffer.Length < (int)Math.Pow(2, 7))
                    {
                        //if 0 <= buffer.Length < 128
                        speexStream.WriteByte((byte)(buffer.Length & 0x7F));
                    }
                    else if (buffer.Length < (int)Math.Pow(2, 14))
                    {
                        //if 128 <= buffer.Length < 16384
                        speexStream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)(buffer.Length & 0x7F));
                    } 
                    else if (buffer.Length < (int)Math.Pow(2, 21))
                    {
                        //if 16384 <= buffer.Length < 2097152
                        speexStream.WriteByte((byte)((buffer.Length >> 14) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)(buffer.Length & 0x7F));
                    } 
                    else if (buffer.Length < (int)Math.Pow(2, 28))
                    {
                        //if 2097152 <= buffer.Length < 268435456
                        speexStream.WriteByte((byte)((buffer.Length >> 21) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)((buffer.Length >> 14) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        speexStream.WriteByte((byte)(buffer.Length & 0x7F));
                    } 
                    else
                    {
                        //the audio length is incorrect
                        return;
                    }

                    speexStream.Write(buffer, 0, buffer.Length);
                    
                    // The prefix and payload go out as one array.
                    session.vapRecord(speexStream.ToArray(), audioId);
                }
                else
                {
                    session.vapRecord(buffer, audioId);
                }
            }

            //if it is last audio buffer send SendVapRecEnd
            if (isLastBuf)
            {
                // The record-end follows the last buffer's data, so that audio is sent before the
                // record ends.
                session.vapRecordEnd(audioId);
            }
        }
    }
}
