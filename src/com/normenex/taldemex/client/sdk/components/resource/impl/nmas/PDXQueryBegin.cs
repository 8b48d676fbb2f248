using System;
using System.Collections;

using com.normenex.taldemex.client.sdk.components.resource.nmas;
using com.normenex.taldemex.client.sdk.common.defines;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
	
	
	/// <summary>     Creates a new PDXQueryBegin
	/// 
	/// 
	/// </summary>
     
    public class PDXQueryBegin : PDXMessage
    {
        virtual internal byte[] SessionId
        {
            set
            {
                put("new_session_id", value, (System.Int16)0X16);
            }
        }
        /// <summary>     Creates a new PDXQueryBegin
        /// 
        /// </summary>
        /// <param name="uid">   The user id
        /// </param>
        /// <param name="originalSessionId">      The original session id
        /// </param>
        /// <param name="application">          The original application string
        /// </param>
        /// <param name="command">              The original command
        /// </param>
        /// <param name="msgData_dict">         The dictionary with protocol fields to add
        /// </param>
        public PDXQueryBegin(string uid, string pdxVersion, string clientVersion, string scriptVersion, string language, string region, TALDEMEXDefines.Codec codec, string dictationLanguage, short lcdWidth, short lcdHeight, string carrier, string phoneModel, string phoneNumber, string originalSessionId, byte[] newSessionId, string application, string command, Dictionary msgData_dict)
            : base((short)0x0202)
        {
            put("uid", uid, (System.Int16)0XC1);
            put("pdx_version", pdxVersion, (System.Int16)0XC1);
            put("client_version", clientVersion, (System.Int16)0XC1);
            put("script_version", scriptVersion, (System.Int16)0xc1);
            put("language", language, (System.Int16)0xc1);
            put("region", region, (System.Int16)0xc1);
            put("device_codec", (int)codec, (System.Int16)0XC0);
            put("dictation_language", dictationLanguage, (System.Int16)0xc1);
            put("lcd_width", (int)lcdWidth, (System.Int16)0XC0);
            put("lcd_height", (int)lcdHeight, (System.Int16)0XC0);
            put("carrier", carrier, (System.Int16)0XC1);
            put("phone_model", phoneModel, (System.Int16)0XC1);
            put("phone_number", phoneNumber, (System.Int16)0XC1);
            put("original_session_id", originalSessionId, (System.Int16)0X16);
            if (newSessionId != null)
                put("new_session_id", newSessionId, (System.Int16)0X16);
            put("application", application, (System.Int16)0X16);
            put("command", command, (System.Int16)0X16);
            // add additional dict parameters
            if (msgData_dict != null)
            {
                IEnumerator e = msgData_dict.keys();
                while (e.MoveNext())
                {
                    string key = (string)e.Current;
                    switch (((PDXDictionary)msgData_dict).getType(key))
                    {
                        case (System.Int16)0x04:
                            put(key, msgData_dict.getByteString(key), (System.Int16)0x04);
                            break;
                        case (System.Int16)0x05:
                            put(key, (byte[])null, (System.Int16)0x05);
                            break;
                        case (System.Int16)0xc1:
                            put(key, msgData_dict.getUTF8String(key), (System.Int16)0xc1);
                            break;
                        case (System.Int16)0xc0:
                            put(key, msgData_dict.getInteger(key), (System.Int16)0xc0);
                            break;
                        case (System.Int16)0x16:
                            put(key, msgData_dict.getAsciiString(key), (System.Int16)0x16);
                            break;
                    }
                }
            }
        }
    }
}
