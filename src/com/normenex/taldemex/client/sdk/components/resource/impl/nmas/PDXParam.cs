/*
 * Holds a parameter's name and a one-byte kind code; subclasses pass one of the constants below to
 * the two-argument constructor, such as TEXT_PARAMETER from PDXTextParam or CHOICE_PARAMETER from
 * PDXChoiceParam.
 */
using System;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	/// <summary> Defines a PDX parameter
	/// 
	/// </summary>
	public class PDXParam
	{
		protected internal const byte AUDIO_PARAMETER = 0x0001;
		protected internal const byte TEXT_PARAMETER = 0x0002;
		protected internal const byte CHOICE_PARAMETER = 0x0003;
		protected internal const byte DATA_PARAMETER = 0x0004;
		protected internal const byte DICT_PARAMETER = 0x0005;
		protected internal const byte SEQ_PARAMETER_START = 0x0006;
		protected internal const byte SEQ_PARAMETER_CHUNK = 0x0007;
		protected internal const byte SEQ_PARAMETER_END = 0x0008;
		protected internal const byte TTS_PARAMETER = 0x007f;
		
		public virtual System.String Name
		{
			get
			{
				return name;
			}
			
		}
		public virtual byte Type
		{
			get
			{
				return type;
			}
			
			set
			{
				type = value;
			}
			
		}
		private System.String name;
		private byte type;
		
		public PDXParam(System.String name, byte type)
		{
			this.name = name;
			this.type = type;
		}
		/// <summary>
		/// Leaves type at 0, which matches none of the constants, until the Type setter assigns
		/// one.
		/// </summary>
		public PDXParam(System.String name)
		{
			this.name = name;
		}
	}
}
