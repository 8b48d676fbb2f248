/*
 * Builds load-grammar and recognize requests for the session. Each request is a UTF-8 tagged text
 * part plus a binary part in which every item is a 4-byte length from ByteConversion.intToBytes
 * followed by its bytes. Text entries refer to binary items by a 1-based running index. This keeps
 * the position in the binary part matching the numbers written into the text.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common.impl.recognition
{
    using com.normenex.taldemex.client.sdk.components.core;
    using com.normenex.taldemex.client.sdk.components.general;
    using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
    using com.normenex.taldemex.client.sdk.components.resource.impl.common;
    using com.normenex.taldemex.client.sdk.common.protocols;

    
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using com.normenex.taldemex.client.sdk.common.util;

    public class RecDicCommonResource : ResourceImpl
    {
        public RecDicCommonResource(ManagerImpl manager, String application, ResourceListener resourceListener, List<Parameter> parameters, ResourceImpl.RESOURCE_TYPE resourceType)
            : base(manager, application, resourceListener, parameters, resourceType)
        {
        }

        /// <summary>
        /// Writes one G-numbered entry per grammar, with its id, data index and lower-cased type
        /// name, and appends that grammar's bytes to the binary part. With two grammars, d is 1 and
        /// 2, and the binary part is len1, bytes1, len2, bytes2.
        /// </summary>
        protected internal virtual void loadGrammar(List<Grammar> grammars, long reqId,
           byte tranId, TALDEMEXSessionListener sessionListener)
        {
            //build binary data
            MemoryStream binaryData = new MemoryStream();
            byte[] buffer = new byte[4];
            // Incremented once per binary item, so the n-th item appended gets index n.
            int dataIndex = 1;

            //build multipart text
            String multiPartText = "<lgc><rid>" + reqId + "</rid>"
                                    + "<n>" + grammars.Count + "</n>"
                                    + "<g>";

            for (int i = 0; i < grammars.Count; i++)
            {
                 multiPartText += "<G" + i + ">";
                Grammar grammar = grammars[i];
                multiPartText += "<i>" + grammar.Id + "</i>"
                               + "<d>" + (dataIndex++) + "</d>"
                               + "<t>" + grammar.TypeToString + "</t>";

           
                {
                    // The 4-byte scratch buffer is overwritten for each item before its length is
                    // written.
                    ByteConversion.intToBytes(grammar.getGrammar().Length, buffer, 0);
                    binaryData.Write(buffer, 0, 4);
                    binaryData.Write(grammar.getGrammar(), 0, grammar.getGrammar().Length);
                }

                multiPartText += "</G" + i + ">";
            }

            multiPartText += "</g>";
            multiPartText += "</lgc>";

            //post load grammar message
            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_LOAD_GRAMMAR,
                XMode.NET_CONTEXT.SEND_BCP_LOAD_GRAMMAR,
                Encoding.UTF8.GetBytes(multiPartText), binaryData.ToArray(), tranId, reqId, sessionListener, false);
            // The stream is closed only after ToArray has copied its contents. Any exception from
            // closing is ignored.
            try
            {
                binaryData.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The audio streamer must be an AudioStreamerImpl, such as one from createAudioStreamer,
        /// because its AudioId is read through a cast. Preloaded grammars are named by id, inline
        /// grammars and binary parameters become binary items, and text parameters are written
        /// inline.
        /// </summary>
        protected internal virtual void recognize(AudioStreamer audioStreamer, List<Grammar> preLoadedGrammars, 
            List<Grammar> grammars, List<Parameter> parameters,
            long reqId, byte tranId, TALDEMEXSessionListener sessionListener)
        {
            //build binary data
            MemoryStream binaryData = new MemoryStream();

            byte[] buffer = new byte[4];
            int dataIndex = 1;


            //build multipart text
            String multiPartText = "<r>"
                                 + "<rid>" + reqId + "</rid>"
                                 + "<aid>" + ((AudioStreamerImpl)audioStreamer).AudioId + "</aid>"
                                 + "<n>" + preLoadedGrammars.Count + "</n>";

            // n counts only the preloaded grammars. Their id list is written only when there is at
            // least one.
            if (preLoadedGrammars.Count > 0)
            {
                multiPartText += "<i>";
                for (int i = 0; i < preLoadedGrammars.Count; i++)
                {
                    multiPartText += "<i" + i + "1";
                    Grammar grammar = preLoadedGrammars[i];

                    //Weight support is for static reco only
                    if (ResourceType == ResourceImpl.RESOURCE_TYPE.NR9_RECO 
                        && grammar.Weight != 0)
                    {
                        multiPartText += " w=\"" + grammar.Weight + "\"";
                    }
                    multiPartText += ">" + grammar.Id + "</i" + i + "1>";
                }
                multiPartText += "</i>";
            }

            for (int i = 0; i < grammars.Count; i++)
            {
                Grammar grammar = grammars[i];
                // The element is named by the grammar's lower-cased type. p numbers grammars from
                // 1, and v is the binary index. For inline grammars, the weight also requires the
                // URI type.
                multiPartText += "<" + grammar.TypeToString + " p=\"grammar" + (i + 1) + "\" v=\"" + (dataIndex++) + "\"";

                //Weight support is for static reco only
                if (ResourceType == ResourceImpl.RESOURCE_TYPE.NR9_RECO 
                    && grammar.Type == Grammar.GrammarType.URI
                    && grammar.Weight != 0)
                {
                    multiPartText += " w=\"" + grammar.Weight + "\"";
                }
                multiPartText += "/>";

                ByteConversion.intToBytes(grammar.getGrammar().Length, buffer, 0);
                    binaryData.Write(buffer, 0, 4);
                    binaryData.Write(grammar.getGrammar(), 0, grammar.getGrammar().Length);
            }

            // Parameter binary items continue the index after the grammars. With two inline
            // grammars and one P parameter, v is 1, 2 and then 3. Types outside the seven listed
            // are skipped.
            foreach(Parameter param in parameters)
            {
                if(param.Type == Parameter.TYPE.F
                    || param.Type == Parameter.TYPE.I 
                    || param.Type == Parameter.TYPE.S)
                {
                    // The value bytes are read as UTF-8 text and XML-escaped so they fit inside
                    // the quoted attribute.
                    String text = new String(Encoding.UTF8.GetChars(param.Value));
                    multiPartText += "<" + param.Type + " p=\"" + param.Name
                                   + "\" v=\"" + Util.escapeXML(text) + "\"/>";
                }
                else if(param.Type == Parameter.TYPE.P
                    || param.Type == Parameter.TYPE.M
                    || param.Type == Parameter.TYPE.N
                    || param.Type == Parameter.TYPE.O)
                {
                    multiPartText += "<" + param.Type + " p=\"" + param.Name
                                   + "\" v=\"" + (dataIndex++) + "\"/>";

                    {
                        byte[] val = param.Value;
                        ByteConversion.intToBytes(val.Length, buffer, 0);
                        binaryData.Write(buffer, 0, 4);
                        binaryData.Write(val, 0, val.Length);
                    }
                }
            }
                        
            multiPartText += "</r>";

            //post recognize message

            session.postBcpMessage(ProtocolDefines.XMODE_BCP_COMMAND_RECOGNIZE,
                XMode.NET_CONTEXT.SEND_BCP_RECOGNIZE,
                Encoding.UTF8.GetBytes(multiPartText), binaryData.ToArray(), tranId, reqId, sessionListener, false);
            
            try
            {
                binaryData.Close();
            }
            catch (Exception)
            {
            }
        }

 
        /// <summary>
        /// The new streamer posts its record-begin during construction and draws a fresh audio id
        /// from the session.
        /// </summary>
        public virtual AudioStreamer createAudioStreamer()
        {
            return new AudioStreamerImpl(Manager);
        }
    }
}
