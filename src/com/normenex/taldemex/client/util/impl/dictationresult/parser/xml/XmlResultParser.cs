/*
 * Parses an XML dictation result by trying the XML results handler first and the NLSML handler
 * second. The first valid result is returned; otherwise an ArgumentException carrying both
 * parsers' error messages is thrown.
 */
using System;
using com.normenex.taldemex.client.util.dictationresult;
using com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.nlsmlResults;
using com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.xmlResults;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml {
	

	public class XmlResultParser : ResultParser {
		
		private byte[] buffer;
		
		public XmlResultParser(byte[] buffer) {
			this.buffer = buffer;
		}
		
		public virtual DictationResult parse() {
			try {
			    // try XML
			    XMLParserOEM parser = new XMLParserPhone7(buffer);
			    // Each parser reads the whole buffer afresh, and a failed XML attempt survives
			    // only as its ErrorMsg.
			    parser.parse();
			    if (parser.resultIsValid()) {
				    return parser.DictationResult;
			    }
			    
			    // try NLSML
			    XMLParserOEM nlsmlParser = new NLSMLParserPhone7(buffer);
			    nlsmlParser.parse();
			    if (nlsmlParser.resultIsValid()) {
				    return nlsmlParser.DictationResult;
			    }
			    
			    // Report XML error and NLSML error
			    String msg = "Could not parse XML neither NLSML dictation results. Error from XML Parser: " + parser.ErrorMsg 
					    + ". Error from NLSML Parser: " + nlsmlParser.ErrorMsg;
			    throw new System.ArgumentException(msg);
			} catch (System.IO.IOException e) {
				String msg = "Received IOException while parsing XML/NLSML.";
				// An IOException is rethrown as ArgumentException, with the original kept as the
				// inner exception.
				throw new System.ArgumentException(msg, e);
			}
		}
	}
}
