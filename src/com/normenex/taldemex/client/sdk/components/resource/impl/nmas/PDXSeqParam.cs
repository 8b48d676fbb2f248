using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    public class PDXSeqParam : PDXParam, NMASParameter
    {
        public const byte SEQ_START = 1;
        public const byte SEQ_CHUNK = 2;
        public const byte SEQ__END = 3;

        private PDXDictionary dict;

        public PDXSeqParam(string name, PDXDictionary dict, byte type)
            : base(name)
        {
            if (type == SEQ_START)
            {
                Type = 6;
            }
            else if (type == SEQ_CHUNK)
            {
                Type = 7;
            }
            else
            {
                Type = 8;
            }
            this.dict = dict;
        }

        protected internal virtual byte[] Content
        {
            get { return dict.getContent(); }
        }
    }
}
