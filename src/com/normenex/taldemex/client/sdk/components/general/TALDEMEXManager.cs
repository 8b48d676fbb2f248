/*
 * Declares four exception types that only pass a message to System.Exception, and an abstract base
 * for SDK managers. The base checks the gateway address and port, stores them with the codec,
 * exposes them through read-only virtual properties, and creates the message system subclasses
 * use. Subclasses must implement shutdown.
 */
using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.components.general
{
	using MessageSystemOEM = global::com.normenex.taldemex.client.sdk.oem.MessageSystemOEM;
	using Codec = global::com.normenex.taldemex.client.sdk.common.defines.TALDEMEXDefines.Codec;
	using MessageSystem = global::com.normenex.taldemex.client.sdk.common.oem.api.MessageSystem;
	
    public class TransactionExpiredException : System.Exception
    {
        public TransactionExpiredException(System.String message) : base(message)
        { }
    }
    public class TransactionProcessingException : System.Exception
    {
        public TransactionProcessingException(System.String message) : base(message)
        { }
    }
    public class TransactionNotFinishedException : System.Exception
    {
        public TransactionNotFinishedException(System.String message) : base(message)
        { }
    }
    public class TransactionAlreadyFinishedException : System.Exception
    {
        public TransactionAlreadyFinishedException(System.String message) : base(message)
        { }
    }

	public abstract class TALDEMEXManager
	{
		virtual public MessageSystem MsgSys
		{
			get
			{
				return msgSys;
			}
			
		}
		virtual public System.String GatewayIP
		{
			get
			{
				return gatewayIP;
			}
			
		}
		virtual public short GatewayPort
		{
			get
			{
				return gatewayPort;
			}
			
		}
		virtual public Codec Codec
		{
			get
			{
				return codec;
			}
			
		}
		protected internal MessageSystem msgSys;
		protected internal System.String gatewayIP;
		protected internal short gatewayPort;
		private Codec codec;
		
		/// <summary>
		/// A null or empty address, or a port of zero or less, throws ArgumentException before any
		/// field is set. The port check runs last, so a null address with port 0 reports only the
		/// port message.
		/// </summary>
		protected internal TALDEMEXManager(System.String gatewayIP, short gatewayPort, Codec codec)
		{
			System.String error = null;
			if (gatewayIP == null)
			{
				error = " gatewayIP is null";
			}
			else if (gatewayIP.Length == 0)
			{
				error = " gatewayIP is empty";
			}
			else if (gatewayIP.IndexOf('.') == - 1)
			{
				gatewayIP.IndexOf('.');
			}
			
			// Because the port is a short, only 1 through 32767 pass this check.
			if (gatewayPort <= 0)
			{
				error = " gatewayPort should be greater than 0";
			}
			
			if (error != null)
			{
				throw new System.ArgumentException(error);
			}
			
			this.gatewayIP = gatewayIP;
			this.gatewayPort = gatewayPort;
			this.codec = codec;
			
			// Runs only after validation succeeds, so each manager that is built gets its own
			// MessageSystemOEM.
			msgSys = new MessageSystemOEM();
		}
		
		public abstract void  shutdown();
	}
}
