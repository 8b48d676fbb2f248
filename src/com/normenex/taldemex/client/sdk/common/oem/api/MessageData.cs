/*
 * Pairs a one-byte command code with an untyped payload object passed between message senders and
 * handlers.
 */
namespace com.normenex.taldemex.client.sdk.common.oem.api
{
	public class MessageData
	{
		public byte command;
				
		public object data;
		
		public MessageData(byte command, object data)
		{
			this.command = command;
			this.data = data;
		}
	}

}
