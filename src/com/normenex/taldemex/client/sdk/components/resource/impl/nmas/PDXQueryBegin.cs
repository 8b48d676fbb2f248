/*
 * Builds a query-begin message from client, device and session fields, each stored under a fixed
 * key with an explicit type: UTF-8, ASCII or integer. The codec enum is stored as its integer
 * value, and the optional new session id is written only when one is given. Extra entries from a
 * supplied dictionary are copied after the fixed fields, and each keeps its own type.
 */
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
        /// <summary>
        /// Write-only; stores the bytes as an ASCII entry under the same key the constructor uses
        /// for a non-null newSessionId.
        /// </summary>
        virtual internal byte[] SessionId
        {
            set
            {
                put("new_session_id", value, ASCII);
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
            : base(PDXMessage.QueryBegin)
        {
            put("uid", uid, UTF8);
            put("pdx_version", pdxVersion, UTF8);
            put("client_version", clientVersion, UTF8);
            put("script_version", scriptVersion, UTF8);
            put("language", language, UTF8);
            put("region", region, UTF8);
            // The codec enum is cast to its numeric value so it can be stored as an integer entry.
            put("device_codec", (int)codec, INT);
            put("dictation_language", dictationLanguage, UTF8);
            put("lcd_width", lcdWidth, INT);
            put("lcd_height", lcdHeight, INT);
            put("carrier", carrier, UTF8);
            put("phone_model", phoneModel, UTF8);
            put("phone_number", phoneNumber, UTF8);
            put("original_session_id", originalSessionId, ASCII);
            // A null newSessionId leaves this key out entirely rather than writing an empty entry.
            if (newSessionId != null)
                put("new_session_id", newSessionId, ASCII);
            put("application", application, ASCII);
            put("command", command, ASCII);
            // add additional dict parameters
            if (msgData_dict != null)
            {
                IEnumerator e = msgData_dict.keys();
                while (e.MoveNext())
                {
                    string key = (string)e.Current;
                    // The cast needs the dictionary to be a PDXDictionary, or it throws
                    // InvalidCastException. The type tag picks the matching typed getter, so each
                    // copied value keeps its PDX type. Entries of any other type, such as nested
                    // dictionaries or sequences, match no case and are not copied.
                    switch (((PDXDictionary)msgData_dict).getType(key))
                    {
                        case BYTES:
                            put(key, msgData_dict.getByteString(key), BYTES);
                            break;
                        case NULL:
                            // A null-typed entry has no value, so a null byte array is passed with
                            // the NULL tag.
                            put(key, (byte[])null, NULL);
                            break;
                        case UTF8:
                            put(key, msgData_dict.getUTF8String(key), UTF8);
                            break;
                        case INT:
                            put(key, msgData_dict.getInteger(key), INT);
                            break;
                        case ASCII:
                            put(key, msgData_dict.getAsciiString(key), ASCII);
                            break;
                    }
                }
            }
        }
    }
}
