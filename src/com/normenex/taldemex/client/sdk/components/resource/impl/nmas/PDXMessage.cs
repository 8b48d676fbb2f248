using System;
using System.IO;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary>A PDXMessage object represents a client-to-server / server-to-client message and contains methods to get and set fields within the message.
	/// 
	/// </summary>
	public class PDXMessage:PDXDictionary
	{
		
		/// <summary>
		/// Command codes are written as two little-endian bytes ahead of the dictionary.
		/// </summary>
		protected internal const short QueryBegin = 0x0202;
		protected internal const short QueryParameter = 0x0203;
		protected internal const short QueryEnd = 0x0204;
		
		protected internal const short EnrollmentSegment = 0x0400;
		protected internal const short EnrollmentAudio = 0x0402;
		
		protected internal const short QueryResult = 0x7101;
		protected internal const short QueryError = 0x7102;
		protected internal const short QueryRetry = 0x7105;
		
		public virtual short CommandCode
		{
			get
			{
				return cmd;
			}
			
		}
		
		public virtual byte[] Message
		{
			get
			{
				// Returns the dictionary bytes only, without the command code that toByteArray
				// puts in front.
				return base.toByteArray();
			}
			
		}
		
		private short cmd;
		
		public PDXMessage(short cmd):base()
		{
			this.cmd = cmd;
		}
		
		/// <summary>
		/// cmd comes from the argument, not from input. The dictionary is read from the trailing
		/// content of input.
		/// </summary>
		public PDXMessage(short cmd, byte[] input):base(input, true)
		{
			this.cmd = cmd;
		}
		
		public override byte[] toByteArray()
		{
			MemoryStream stream = new MemoryStream();
			// EnrollmentAudio 0x0402 is written as 0x02 0x04.
			stream.WriteByte((byte) ((cmd) & 0xFF));
			stream.WriteByte((byte) (((cmd) & 0xFF00) >> 8));
			try
			{
				byte[] dictBytes = base.toByteArray();
				stream.Write(dictBytes, 0, dictBytes.Length);
			}
			catch (System.IO.IOException)
			{
			}
			return stream.ToArray();
		}
	}
	
	/// <summary>If for some reason the dictionary given to the engine was corrupt, a retry packet may be sent before any results are returned.</summary>
	/// <seealso cref="PDX.Client.API.NMASTransaction.SetRecoListener(PDX.Client.API.NMASRecoListener)">
	/// </seealso>
	public class PDXQueryRetry:PDXMessage, QueryRetry
	{
		/// <summary>
		/// The name of the query specified by the application (i.e. "RECOGNIZE").</summary>
		
		public virtual System.String Name
		{
			get
			{
				// An absent name gives "". getUTF8String still throws if "name" exists with
				// another type.
				System.String name = containsKey("name") ? getUTF8String("name") : null;
				if (name != null)
					return name;
				return "";
			}
			
		}
		
		/// <summary>
		/// An integer (of type QueryRetryCause), where:
		/// EndpointerFailed (0) – Speech not detected;
		/// ServerError (1) – Temporary condition locally.</summary>
		public virtual int Cause
		{
			get
			{
				// A missing or wrongly typed cause gives 0, which cannot be told apart from a
				// stored 0.
				try
				{
					return getInteger("cause");
				}
				catch (System.Exception e)
				{
					return 0;
				}
			}
			
		}
		
		/// <summary>
		/// This is the name of any resource prompt to be optionally played if and only if it is non-empty.</summary>
		public virtual System.String Prompt
		{
			get
			{
				System.String prompt;
				// A missing or wrongly typed prompt gives an empty string, never null.
				try
				{
					prompt = getUTF8String("prompt");
				}
				catch (System.Exception e)
				{
					prompt = "";
				}
				if (prompt != null)
					return prompt;
				return "";
			}
			
		}
		
		
		public PDXQueryRetry(byte[] input):base(PDXMessage.QueryRetry, input)
		{
		}
	}
}
