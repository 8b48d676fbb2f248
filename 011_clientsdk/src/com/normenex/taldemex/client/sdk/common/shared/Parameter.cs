using System;

namespace com.normenex.taldemex.client.sdk.components.general
{
    public class Parameter
    {
        private String m_name;
        private byte[] m_value;
        private TYPE m_type;

        public enum TYPE : int
        {
            SDK = 0,
            TALDEMEX = 1,
            APP = 2,
            NSS = 3,
            SLOG = 4,
            NSSLOG = 5,
            GWLOG = 6,
            SVSP = 7,
            SIP = 8,
            SDP = 9,
            UNKNOW = 10
        }

        public virtual String Name
        {
            get
            {
                return m_name;
            }

        }

        public virtual byte[] Value
        {
            get
            {
                return m_value;
            }

        }

        public virtual TYPE Type
        {
            get { return m_type; }
        }

        public Parameter(String name, byte[] value, TYPE type)
        {
            m_name = name;
            m_value = value;
            m_type = type;
        }

        public Parameter(String name, TYPE type)
        {
            m_name = name;
            m_value = new byte[0];
            m_type = type;
        }
    }

}
