/*
 * Drives an XmlReader over the byte buffer and turns its nodes into startElement, characters and
 * endElement calls on a handler that the subclass supplies through ResultHandler. After the whole
 * document is read, the handler's DictationResult is kept. An XmlException from the reader or the
 * handler is caught and its message kept instead, so resultIsValid tells the caller which of the
 * two happened.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.normenex.taldemex.client.util.dictationresult;
using System.IO;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml {
	public abstract class XMLParserPhone7OEM : XMLParserOEM {
		/// <summary>
		/// Read once per parse call; both subclasses build a new handler each time it is read.
		/// </summary>
		protected internal abstract XMLParserHandler ResultHandler {get;}
	
		private byte[] buffer;
		private DictationResult dictationResult;
		
		private String errorMsg = "";
	
		public XMLParserPhone7OEM(byte[] buffer) {
			if (buffer == null) {
				throw new System.ArgumentException("Buffer cannot be null");
			}
			
			this.buffer = buffer;
		}
		
		public void parse() {
			
			try {
                MemoryStream data = new MemoryStream(buffer);
                XmlReader reader = XmlReader.Create(data);
                XMLParserHandler handler = ResultHandler;
                while (reader.Read())
                {
                    XmlNodeType nType = reader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        String localName = reader.LocalName;
                        // Read before moving through the attributes, because on an attribute node
                        // IsEmptyElement is false and the empty element would then never be
                        // closed.
                        bool isEmptyElement = reader.IsEmptyElement;
                        Dictionary<String, String> attrs = new Dictionary<String, String>();
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                attrs.Add(reader.Name, reader.Value);
                            }
                        }
                        handler.startElement(localName, attrs);
                        if (isEmptyElement)
                        {
                            // XmlReader reports no EndElement for a self-closing element, so the
                            // close is sent here to keep the handler's nesting balanced.
                            handler.endElement(localName);
                        }
                    }
                    else if (nType == XmlNodeType.Text)
                    {
                        // Only Text nodes reach the handler, each in one whole call; Whitespace
                        // and CDATA nodes are not forwarded.
                        String elementValue = reader.Value;
                        handler.characters(elementValue.ToCharArray(), 0, elementValue.ToCharArray().Length);
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        String localName = reader.LocalName;
                        handler.endElement(localName);
                    }
                }
                dictationResult = handler.DictationResult;
            }
            catch (System.Xml.XmlException e)
            {
                // Other exception types, such as a FormatException from the handler, are not
                // caught and leave parse.
                errorMsg = e.Message;
            }
		}

        public bool resultIsValid()
        {
            return (dictationResult != null);

        }
        
        public virtual DictationResult DictationResult {
			get {
				return dictationResult;
			}
		}
		
		public virtual String ErrorMsg {
			get {
				return errorMsg;
			}
		}
		
	}
}
