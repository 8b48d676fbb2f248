/*
 * Binds the shared XmlReader driver to a fresh XMLResultsHandler on each parse; XmlResultParser
 * tries this format first.
 */
using com.normenex.taldemex.client.util.dictationresult;

namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml.xmlResults
{
	public class XMLParserPhone7 : XMLParserPhone7OEM
	{
		protected internal override XMLParserHandler ResultHandler {
			get {
				return new XMLResultsHandler();
			}
		}
		
		
		public XMLParserPhone7(byte[] buffer) : base(buffer)
		{
		}
	}
}
