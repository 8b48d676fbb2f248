using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.common.util;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.impl.common;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>
	/// A class to create an audio parameter.
	/// </summary>
	public class PDXAudioParam : PDXParam, AudioParam, NMASParameter, TALDEMEXAudioSink, MessageHandler
	{

		//----------------------------------------------------------------------
		// Constants
		//----------------------------------------------------------------------

		//String constants
		private const string MESG_AUDIO_NULL = "in (TALDEMEXAudioSink)PDXAudioParam.addAudioBuf(), "
			+ "the param \"buffer\" is null.";
		private const string MESG_TRANSACTION_PROCESSING_ERROR = "last audio buffer already added!";

		//----------------------------------------------------------------------
		// Attributes
		//----------------------------------------------------------------------

		/// <summary> The buffer id </summary>
		private int bufferId;
		
		/// <summary> The session attached to this audio parameter </summary>
		private TALDEMEXSession session;
		
		/// <summary> A boolean telling whether the last buffer has been added </summary>
		private bool lastAudioBufAdded;
		
		/// <summary> Used to send messages (tasks) between SDK API and SDK engine Classes. </summary>
		private MessageSystem msgSys;
		
		//----------------------------------------------------------------------
		// Constructors
		//----------------------------------------------------------------------
		/// <summary>
		/// Initializes the values of the attributes.
		/// </summary>
		public PDXAudioParam(string name, TALDEMEXSession session, MessageSystem msgSys)
			: base(name, PDXParam.AUDIO_PARAMETER)
		{
			this.session = session;
			this.msgSys = msgSys;
			// The id is fixed here, so the begin, every record and the end call of this parameter
			// all use one id from the session.
			this.bufferId = session.NewAudioId;
			// The begin command is queued from the constructor, ahead of any buffer this object
			// queues later.
			this.lastAudioBufAdded = false;

			// Get the msg queue thread and send a message with a command id and start up params
			msgSys.send(new MessageData((byte)CMD.AUDIOPARAM_SEND_VAPBEGIN, null), this, System.Threading.Thread.CurrentThread, msgSys.VRAddr[0]);
		}

		//----------------------------------------------------------------------
		// TALDEMEXAudioSink methods
		//----------------------------------------------------------------------
		/// <summary>
		/// Add an audio buffer.
		/// </summary>
		public virtual void addAudioBuf(byte[] buffer, bool isLastBuf)
		{
			// A null buffer is accepted only with isLastBuf, which closes the recording without
			// adding more audio.
			if ((buffer == null && !isLastBuf))
				throw new System.NullReferenceException(MESG_AUDIO_NULL);
			// Once the last buffer is in, every further call throws, including another last-buffer
			// call.
			if (lastAudioBufAdded)
				throw new TransactionProcessingException(MESG_TRANSACTION_PROCESSING_ERROR);

			// The flag is set before queueing, so a call after this one is refused.
			if (isLastBuf)
				lastAudioBufAdded = true;
			
			byte[] audio = null;
			if (buffer != null)
			{
				// The copy is queued instead of the caller's array, so the caller may reuse its
				// buffer once this returns. A null buffer stays null.
				audio = new byte[buffer.Length];
				System.Array.Copy(buffer, 0, audio, 0, buffer.Length);
			}

			// Add to queue to process
			object[] paramObjects = new object[] { audio, isLastBuf };

			// Get the msg queue thread and send a message with a command id and start up params
			msgSys.send(new MessageData((byte)CMD.AUDIOPARAM_ADD_AUDIO_BUFF, paramObjects), this, System.Threading.Thread.CurrentThread, msgSys.VRAddr[0]);

		}

		/// <summary>
		/// Values are cast to byte for MessageData and back in handleMessage, so they must stay in
		/// byte range.
		/// </summary>
		private enum CMD : byte
		{
			AUDIOPARAM_SEND_VAPBEGIN = 0,
			AUDIOPARAM_ADD_AUDIO_BUFF = 1
		}
        
		public virtual void handleMessage(MessageData tranMsgData, object msgSender)
		{

			switch ((CMD)tranMsgData.command)
			{
			case CMD.AUDIOPARAM_SEND_VAPBEGIN:
				handleSendVapBegin();
				break;

			case CMD.AUDIOPARAM_ADD_AUDIO_BUFF:
				// Element order must match the array built in addAudioBuf: audio at 0, the
				// last-buffer flag at 1.
				object[] paramObjects = (object[])tranMsgData.data; 
				handleAddAudioBuff((byte[])paramObjects[0], (bool)paramObjects[1]);
				break;

			// Unknown commands are ignored.
			default:
				break;
			}
		}
		
		private void handleSendVapBegin()
		{
			session.vapRecordBegin(bufferId);
		}

		private void handleAddAudioBuff(byte[] buffer, bool isLastBuf)
		{
			if (buffer != null)
			{
				// For Speex codecs, each buffer is prefixed with its length in 7-bit groups, most
				// significant first, with the high bit set on every byte but the last. A 300-byte
				// buffer gets 0x82 0x2C.
				if (Util.isSpeexCodec(session.Codec))
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream();

                    if (buffer.Length < 0x80)
                    {
                        stream.WriteByte((byte)(buffer.Length & 0x7F));
                    }
                    else if (buffer.Length < 0x4000)
                    {
                        stream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        stream.WriteByte((byte)(buffer.Length & 0x7F));
                    }
                    else if (buffer.Length < 0x200000)
                    {
                        stream.WriteByte((byte)((buffer.Length >> 14) & 0x7F | 0x80));
                        stream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        stream.WriteByte((byte)(buffer.Length & 0x7F));
                    }
                    else if (buffer.Length < 0x10000000)
                    {
                        stream.WriteByte((byte)((buffer.Length >> 21) & 0x7F | 0x80));
                        stream.WriteByte((byte)((buffer.Length >> 14) & 0x7F | 0x80));
                        stream.WriteByte((byte)((buffer.Length >> 7) & 0x7F | 0x80));
                        stream.WriteByte((byte)(buffer.Length & 0x7F));
                    }
                    else
                    {
                        // Lengths of 0x10000000 or more do not fit four groups, and the buffer is
                        // not recorded.
                        return;
                    }
                    stream.Write(buffer, 0, buffer.Length);
                    session.vapRecord(stream.ToArray(), bufferId);
                }
                else
                {
                    session.vapRecord(buffer, bufferId);
                }
			}

			// The end call comes after any final audio, so data passed with isLastBuf is recorded
			// before the recording is closed.
			if (isLastBuf)
			{
				session.vapRecordEnd(bufferId);
			}

		}
		//----------------------------------------------------------------------
		// Utility-methods
		//----------------------------------------------------------------------
		/// <summary>
		/// Returns the buffer id.
		/// </summary>
		/// <returns>buffer id</returns>
		protected internal virtual int BufferId
		{
			get
			{
				return bufferId;
			}
		}
	}
}
