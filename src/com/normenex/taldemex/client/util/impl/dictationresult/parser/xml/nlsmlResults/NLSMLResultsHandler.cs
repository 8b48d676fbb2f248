/*
 * Every callback throws XmlException, which XMLParserPhone7OEM.parse stores as its error message,
 * and DictationResult is always null, so this handler never yields a valid result.
 */
using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.nlsmlResults {
	
	public class NLSMLResultsHandler : XMLParserHandler {
		
		public virtual DictationResult DictationResult {
			get {
				return null;
			}
		}
		
		public void startElement(String localName, Dictionary<String, String> attributes) {
			throw new System.Xml.XmlException("Not implemented");
		}

		public void characters(char[] ch, int offset, int length) {
			throw new System.Xml.XmlException("Not implemented");
		}

		
		public void endElement(String localName) {
			throw new System.Xml.XmlException("Not implemented");
		}
	}
}
