/*
 * Builds a named sequence parameter whose payload is a dictionary. Each instance is tagged as the
 * start, a chunk or the end of a sequence, and its serialized content comes from that dictionary.
 */
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    public class PDXSeqParam : PDXParam, NMASParameter
    {
        public const byte SEQ_START = 1;
        public const byte SEQ_CHUNK = 2;
        public const byte SEQ_END = 3;

        private PDXDictionary dict;

        /// <summary>
        /// Any type byte other than SEQ_START or SEQ_CHUNK, including 0 or 4, is treated as
        /// SEQ_END.
        /// </summary>
        public PDXSeqParam(string name, PDXDictionary dict, byte type)
            : base(name)
        {
            if (type == SEQ_START)
            {
                Type = SEQ_PARAMETER_START;
            }
            else if (type == SEQ_CHUNK)
            {
                Type = SEQ_PARAMETER_CHUNK;
            }
            else
            {
                Type = SEQ_PARAMETER_END;
            }
            this.dict = dict;
        }

        /// <summary>
        /// Returns the wrapped dictionary's content, fetched again on every read.
        /// </summary>
        protected internal virtual byte[] Content
        {
            get { return dict.getContent(); }
        }
    }
}
