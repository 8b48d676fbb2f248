/*
 * Holds the raw text bytes together with how they are read (plain text, URI or SSML) for audio
 * generation; the type is sent in lowercase.
 */
using System;

namespace com.normenex.taldemex.client.sdk.components.resource.tts
{
	public class Utterance
	{
		private byte[] text;

		private Utterance.TYPE type;

		public Utterance(byte[] text, Utterance.TYPE type)
		{
			this.text = text;
			this.type = type;
		}

		public virtual byte[] Text
		{
			get
			{
				return this.text;
			}
		}

		public virtual Utterance.TYPE Type
		{
			get
			{
				return this.type;
			}
		}

		public enum TYPE
		{
			TXT,
			URI,
			SSML
		}
	}
}
