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
            if (param.Type == (byte)127)			
				put("type", 5, INT);
			else
				put("type", (int) param.Type, INT);
            switch (param.Type)
            {
                case 1:
                    PDXAudioParam p = (PDXAudioParam)param;
                    put("buffer_id", p.BufferId, INT);
                    break;

                case 3:
                    PDXChoiceParam pc = (PDXChoiceParam)param;
                    put("text", pc.Choicename, UTF8);
                    break;

                case 4:
                    PDXDataParam pd = (PDXDataParam)param;
                    put("data", pd.Data, BYTES);
                    break;

                case 5:
                    PDXDictParam pdct = (PDXDictParam)param;
                    put("dict", pdct.Content, DICT);
                    break;

                case 6:
                case 7:
                case 8:
                    PDXSeqParam s = (PDXSeqParam)param;
                    put("dict", s.Content, DICT);
                    break;

                case 2:
                    PDXTextParam pt = (PDXTextParam)param;
                    put("text", pt.Text, UTF8);
                    break;

                case 0x7f:
                    PDXTTSParam ptt = (PDXTTSParam)param;
                    put("dict", ptt.Content, DICT);
                    break;

            }
		}
	}
}
