/*
 * Builds a query-parameter message from a PDXParam: its name, a numeric type, and one payload
 * entry chosen by the parameter's type. TTS parameters are announced with the dictionary type but
 * still send their dictionary content, so the receiver sees them as ordinary dictionary
 * parameters.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	public class PDXQueryParameter:PDXMessage
	{
		/// <summary>     Creates a new PDXQueryParameter from a PDXParam object
		/// 
		/// </summary>
		/// <param name="param">    A PDXParam object
		/// 
		/// </param>
		public PDXQueryParameter(PDXParam param):base(PDXMessage.QueryParameter)
		{
			put("name", param.Name, UTF8);
			// A TTS parameter is sent with the dictionary type
            if (param.Type == PDXParam.TTS_PARAMETER)			
				put("type", PDXParam.DICT_PARAMETER, INT);
			else
				put("type", param.Type, INT);
            // This switch uses the real type, not the announced one. Each case casts param to the
            // matching subclass, so a type that does not match the object's class throws
            // InvalidCastException. Types with no case send only the name and type.
            switch (param.Type)
            {
                case PDXParam.AUDIO_PARAMETER:
                    PDXAudioParam p = (PDXAudioParam)param;
                    put("buffer_id", p.BufferId, INT);
                    break;

                case PDXParam.CHOICE_PARAMETER:
                    PDXChoiceParam pc = (PDXChoiceParam)param;
                    put("text", pc.Choicename, UTF8);
                    break;

                case PDXParam.DATA_PARAMETER:
                    PDXDataParam pd = (PDXDataParam)param;
                    put("data", pd.Data, BYTES);
                    break;

                case PDXParam.DICT_PARAMETER:
                    PDXDictParam pdct = (PDXDictParam)param;
                    put("dict", pdct.Content, DICT);
                    break;

                // All three sequence stages send their content under the same dict key.
                case PDXParam.SEQ_PARAMETER_START:
                case PDXParam.SEQ_PARAMETER_CHUNK:
                case PDXParam.SEQ_PARAMETER_END:
                    PDXSeqParam s = (PDXSeqParam)param;
                    put("dict", s.Content, DICT);
                    break;

                case PDXParam.TEXT_PARAMETER:
                    PDXTextParam pt = (PDXTextParam)param;
                    put("text", pt.Text, UTF8);
                    break;

                case PDXParam.TTS_PARAMETER:
                    PDXTTSParam ptt = (PDXTTSParam)param;
                    put("dict", ptt.Content, DICT);
                    break;

            }
		}
	}
}
