/*
 * Binds the shared XmlReader driver to a fresh NLSMLResultsHandler on each parse, so
 * XmlResultParser can try the buffer as NLSML.
 */
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.nlsmlResults {
	public class NLSMLParserPhone7 : XMLParserPhone7OEM {
		
		protected internal override XMLParserHandler ResultHandler {
			get {
				return new NLSMLResultsHandler();
			}
		}
		
		public NLSMLParserPhone7(byte[] buffer) : base(buffer) {
		}
	}
}
