using System;
using System.Collections.Generic;
using com.normenex.taldemex.client.util.dictationresult;
using System.Xml.Schema;


namespace com.normenex.taldemex.client.util.impl.dictationresult.parser.xml
{
	// <summary>
	//  An XML parser interface
	// </summary>
	public interface XMLParserHandler
	{
		// <summary>
		// Returns the DictationResult containing the recognition result data.
		// <returns>The recognition result.</returns>
		// </summary>
		DictationResult DictationResult
		{
			// Only a getter. The callbacks below are the only input this interface offers, so read
			// it after endElement has been delivered for the outermost element.
			get;
		}

		// <summary>
		// Handles a start element found during parsing.
		// <param name="localName">The name of the element found.</param>
		// <param name="attributes">The attributes in the element.</param>
		// </summary>
        void startElement(String localName, Dictionary<string, string> attributes);

		// <summary>
		// Handles a character content found during parsing.
		// <param name="ch">The character array for the found content.</param>
		// <param name="offset">The starting point in the array.</param>
		// <param name="length">The length of the content.</param>
		// </summary>
		void characters(char[] ch, int offset, int length);

		// <summary>
		// Handles an end element found during parsing.
		// <param name="localName">The name of the closing element.</param>
		// </summary>
		void endElement(String localName);
	}

    // <summary>
    // Interface for XML parser implementation.
    // </summary>
    public interface XMLParserOEM
    {
        // <summary>
        //  Parses the recognition result in XML format.
        // </summary>
        void parse();

        // <summary>
        //  Check the validity of the recognition result in XML format.
        // </summary>
        // <returns> True if result is valid or false if not.Note: Once error is set, it is not reset again</returns>
        bool resultIsValid();

        // <summary>
        //  Returns the recognition result data. This is a collection of values.
        // </summary>
        DictationResult DictationResult
        {
            // Read this after parse(). Per resultIsValid, an error stays set once raised, so check
            // validity before using this.
            get;
        }

        // <summary>
        // If the result is not valid, this will return a not empty String message with additional information.
        // </summary>
        String ErrorMsg
        {
            // The message is documented only for the invalid case. Pair it with resultIsValid()
            // rather than testing it for emptiness alone.
            get;
        }
    }
}
