using System;
using System.Diagnostics;
using System.Text;
namespace com.normenex.taldemex.client.sdk.common.util
{
	using Debug = System.Diagnostics.Debug;
	using Codec = com.normenex.taldemex.client.sdk.common.defines.TALDEMEXDefines.Codec;
	/// <summary>
	/// Util is an helper class that has some static utility methods:
	/// getCodecStr converts the codec to a string, also used on debugPrint messages.
	/// isXXXCodec checks if the codec passed is of the type in question.
	/// escapeXML masks out XML reserved characters.
	/// ShortEnumToString looks up the name of a short enum value.
	/// </summary>
	public class Util
	{
		private const System.String E_ENC_AMR_0 = "E_ENC_AMR_0";
		private const System.String E_ENC_PCM_16_11K = "E_ENC_PCM_16_11K";
		private const System.String E_ENC_PCM_16_8K = "E_ENC_PCM_16_8K";
		///converts a codec to a String
		/// <PARAM name="codec">is the codec to convert from
		/// </PARAM>
		/// <returns> the loggable name of the codec as a String
		/// </returns>
		public static System.String getCodecStr(Codec codec)
		{
			
			// This relies on AMR0 through AMR7 being consecutive Codec values, with the offset
			// appended to the name.
			if (codec >= Codec.AMR0 && codec <= Codec.AMR7)
			{
				return E_ENC_AMR_0 + (codec - Codec.AMR0);
			}
			else if (codec == Codec.PCM16Bit8K)
			{
				return E_ENC_PCM_16_8K;
			}
			else if (codec == Codec.PCM16Bit11K)
			{
				return E_ENC_PCM_16_11K;
			}
			else
			{
				return "UNKOWN_CODEC";
			}
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isAMRCodec(Codec codec)
		{
			return codec >= Codec.AMR0 && codec <= Codec.AMR7;
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isPCMCodec(Codec codec)
		{
			return codec == Codec.PCM16Bit8K || codec == Codec.PCM16Bit11K || codec == Codec.PCM16_16K;
		}
		
		/// <PARAM name="codec">is the codec to check
		/// </PARAM>
		/// <returns> true if it is
		/// </returns>
		public static bool isSpeexCodec(Codec codec)
		{
			// This relies on the Speex codecs lying between SPEEX_NB_R0 and SPEEX_WB_R10 in Codec,
			// so reordering the enum changes the result.
			return codec >= Codec.SPEEX_NB_R0 && codec <= Codec.SPEEX_WB_R10;
		}
		
		/// <summary> escape XML string(mask out XML reserved char)
		/// 
		/// </summary>
		/// <param name="text">
		/// </param>
		/// <returns> escaped XML string
		/// </returns>
		public static System.String escapeXML(System.String text)
		{
			int i = 0;
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder(text);
			while (i < sb.Length)
			{
				char c = sb[i];
				// The '&' stays in place and "amp;" goes after it. The index then skips the
				// inserted text, so no output is scanned twice. Example: "&lt;" becomes
				// "&amp;lt;".
				if (c == '&')
				{
					i++;
					sb.Insert(i, "amp;");
					i += 4;
				}
				else if (c == '<')
				{
					// The character is replaced in place, and the index moves past the whole
					// entity. Example: "a<b" becomes "a&lt;b".
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&lt;");
					i += 4;
				}
				else if (c == '>')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&gt;");
					i += 4;
				}
				else if (c == '"')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&quot;");
					i += 6;
				}
				else if (c == '\'')
				{
					sb.Remove(i, (i + 1) - (i));
					sb.Insert(i, "&apos;");
					i += 6;
				}
				else
				{
					i++;
				}
			}
			
			return sb.ToString();
		}
		
		// 
		// *       * Checks if a short value corresponds to some value defined
		// *       * in the enum defined by enumType
		// *
		// *       * @param val
		// *       * @param enumType
		// *       * @return String representation of val if a definition for it
		// *       *         exists, an empty string ("") otherwise.
		// *
		// 
		public static System.String ShortEnumToString(short val, System.Type enumType)
		{
			// Public static fields of an enum type are its members. Unboxing with a short cast
			// works only for enums whose underlying type is short. With duplicate values, the
			// first field returned wins.
			System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			
			for (int i = 0; i < fields.Length; i++)
			{
				if ((short) fields[i].GetValue(null) == val)
				{
					return fields[i].Name;
				}
			}
			
			// An empty string means no member has this value.
			return "";
		}
	}
}
