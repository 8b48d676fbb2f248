using System.Text;
using com.normenex.taldemex.client.util.dictationresult;
using Xunit;

namespace Taldemex.Tests
{
    public class DictationResultTests
    {
        private const string TwoSentences =
            "<?xml version=\"1.0\"?><result>" +
            "<interpretation grammar=\"dict\" confidence=\"0.4\" timing=\"0-400,450-900\"><input>hello world</input></interpretation>" +
            "<interpretation grammar=\"dict\" confidence=\"0.8\" timing=\"0-400,450-900\"><input>yellow world</input></interpretation>" +
            "</result>";

        [Fact]
        public void XmlResultGivesSentencesOrderedByConfidence()
        {
            DictationResult result = DictationResultFactory.createDictationResult(Encoding.UTF8.GetBytes(TwoSentences));

            Assert.Equal(2, result.size());
            Assert.Equal("yellow world", result.sentenceAt(0).ToString());
            Assert.Equal("hello world", result.sentenceAt(1).ToString());
            Assert.Equal(0.8, result.sentenceAt(0).getConfidenceScore());
        }
    }
}
