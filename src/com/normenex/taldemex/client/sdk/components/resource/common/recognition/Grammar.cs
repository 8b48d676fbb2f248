/*
 * Holds grammar bytes with a type and an optional weight. Each instance gets an id from a counter
 * shared by all instances, and the lock keeps concurrent constructions from receiving the same id.
 */
namespace com.normenex.taldemex.client.sdk.components.resource.common.recognition
{
    using com.normenex.taldemex.client.sdk.common.util;
    
    using System;

    public class Grammar
    {
        public enum GrammarType : short { XML = 1, URI };
        

        private byte[] grammar;
        private GrammarType type;

        private int weight;
        private int id;
        /// <summary>
        /// The counter starts at 1 and is shared by every Grammar in the process.
        /// </summary>
        private static int idCounter = 1;
        private static readonly Object idLock = new Object();

        // constructor
        public Grammar(byte[] grammar, GrammarType type)
        {
            this.grammar = grammar;
            this.type = type;
            this.weight = 0;
            this.id = NewId;
        }

        public int Weight
        {
            get { return weight; }
            set
            {
                // Only 1 to 32767 is accepted, so the unset default of 0 can never be assigned
                // back.
                if (value < 1 || value > 32767)
                {
                    throw new ArgumentException("Weight must be between 1 and 32767");
                }
                weight = value;
            }
        }
        
        public int Id
        {
            get { return id; }
        }

        private int NewId
        {
            get
            {
                int ret;
                lock (idLock)
                {
                    ret = idCounter++;
                    // Increments are unchecked, so after Int32.MaxValue the counter becomes
                    // Int32.MinValue and is reset here to 1.
                    if (idCounter == Int32.MinValue)
                    {
                        idCounter = 1;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes to it alter what later requests send.
        /// </summary>
        public byte[] getGrammar()
        {
            return grammar;
        }

        public GrammarType Type
        {
            get { return type; }
        }

        public String TypeToString
        {
            get { return Util.ShortEnumToString((short)type, typeof(GrammarType)).ToLower(); }
        }
    }
}
