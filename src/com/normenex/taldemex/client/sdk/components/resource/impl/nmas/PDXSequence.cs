using System;
using System.IO;
using com.normenex.taldemex.client.sdk.components.resource.nmas;

namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// The PDX sequence type.
    /// </summary>
    public class PDXSequence : PDXClass, Sequence
    {
        /// <summary>
        /// Entries keep insertion order, which is also the order they are encoded in.
        /// </summary>
        private System.Collections.Generic.List<PDXClass> sequence;

        /// <summary>
        /// Creates an empty sequence which is ready to insert values.
        /// </summary>
        public PDXSequence()
            : base(PDXClass.SEQ)
        {
            sequence = new System.Collections.Generic.List<PDXClass>();
        }
        /// <summary>
        /// Creates a sequence from a byte sequence.
        /// </summary>
        /// <param name="byteSequence">containing data in PDX format</param>
        public PDXSequence(byte[] byteSequence)
            : base(PDXClass.SEQ)
        {
            // Each entry is a one-byte type tag, a length field, then that many value bytes;
            // entries repeat until the input is used up, and an empty input gives an empty
            // sequence.
            sequence = new System.Collections.Generic.List<PDXClass>();
            int pos = 0;
            while (pos < byteSequence.Length)
            {

                // The tag is read as a value from 0 to 255.
                int type = byteSequence[pos++] & 0xFF;
                int length = getLength(byteSequence, pos);
                // The length field's own size depends on the decoded length, so pos is advanced by
                // getLengthSize of that value.
                pos += getLengthSize(length);
                // Rejects a negative length, a length field running past the end, or a value
                // longer than the bytes left. The last test subtracts so pos plus length cannot
                // overflow; with 10 bytes and pos 4, a length of 7 fails because only 6 remain.
                if (length < 0 || pos > byteSequence.Length || length > byteSequence.Length - pos)
                {
                    throw new System.ArgumentException("invalid sequence entry length. ");
                }
                // The value is copied out, so each entry owns its bytes apart from the input
                // array.
                byte[] value = new byte[length];
                System.Array.Copy(byteSequence, pos,
                        value, 0, value.Length);
                pos += length;
                // determine type of value
                switch (type)
                {
                    case PDXClass.BYTES:
                        // add parameter
                        sequence.Add(new PDXByteString(value));
                        break;
                    case PDXClass.NULL:
                        // add parameter
                        sequence.Add(new PDXNull());
                        break;
                    // Nested sequences are parsed recursively from their own value bytes.
                    case PDXClass.SEQ:
                        // add parameter
                        sequence.Add(new PDXSequence(value));
                        break;
                    case PDXClass.INT:
                        // insert an object if the type equals PDXClass.INT
                        sequence.Add(new PDXInteger(value));
                        break;
                    case PDXClass.UTF8:
                        // insert an object if the type equals PDXClass.UTF8
                        sequence.Add(new PDXUTF8String(value));
                        break;
                    case PDXClass.ASCII:
                        // insert an object if the type equals PDXClass.ASCII
                        sequence.Add(new PDXAsciiString(value));
                        break;
                    case PDXClass.DICT:
                        // insert an object if the type equals PDXClass.DICT
                        sequence.Add(new PDXDictionary(value));
                        break;
                    // An unknown tag adds no entry, but its bytes were already consumed, so
                    // parsing resumes at the next entry.
                    default:
                        // can't be
                        break;
                }
            }
        }
        //----------------------------------------------------------------------
        // Utility-methods
        //----------------------------------------------------------------------
        /// <summary>
        /// Returns the amount of entries.
        /// </summary>
        /// <returns>amount of entries</returns>
        public virtual int size()
        {
            // Counts top-level entries only; entries inside nested sequences or dictionaries are
            // not included.
            return sequence.Count;
        }
        /// <summary>
        /// Returns the integer value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the integer value</returns>
        public virtual int getInteger(int index)
        {
            // Only the upper bound is checked here; a negative index reaches the list indexer,
            // which throws ArgumentOutOfRangeException. The other getters follow the same pattern.
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            // Entries are never converted between types; the caller must know the layout.
            if (pc.Type != PDXClass.INT)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            return ((PDXInteger)pc).Value;
        }

        /// <summary>
        /// Returns the byte string value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the byte string value</returns>
        public virtual byte[] getByteString(int index)
        {
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            if (pc.Type != PDXClass.BYTES)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            return ((PDXByteString)pc).Value;
        }

        /// <summary>
        /// Returns the utf8 string value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the utf8 string value</returns>
        public virtual System.String getUTF8String(int index)
        {
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            if (pc.Type != PDXClass.UTF8)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            return ((PDXUTF8String)pc).Value;
        }
        /// <summary>
        /// Returns the ascii string value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the ascii string value</returns>
        public virtual System.String getAsciiString(int index)
        {
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            if (pc.Type != PDXClass.ASCII)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            return ((PDXAsciiString)pc).Value;
        }
        /// <summary>
        /// Returns the dictionary value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the dictionary value</returns>
        public virtual Dictionary getDictionary(int index)
        {
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            if (pc.Type != PDXClass.DICT)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            // Returns the stored entry itself, not a copy, so changes through it alter this
            // sequence.
            return (PDXDictionary)pc;
        }
        /// <summary>
        /// Returns the sequence value at the index position.
        /// </summary>
        /// <param name="index">position</param>
        /// <returns>the sequence value</returns>
        public virtual Sequence getSequence(int index)
        {
            if (index >= sequence.Count)
            {
                throw new System.IndexOutOfRangeException();
            }
            PDXClass pc = sequence[index];
            if (pc.Type != PDXClass.SEQ)
            {
                throw new System.SystemException(SequenceIndexError.INDEX_IS_OF_WRONG_TYPE);
            }
            // Returns the stored nested sequence itself, not a copy.
            return (PDXSequence)pc;
        }
        //--------------------
        // add methods
        //--------------------

        /// <summary>
        /// Inserts a ascii string at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addAsciiString(System.String value)
        {
            //inserts an entry if type == PDXTYPE_ASCIISTRING
            PDXAsciiString pc = new PDXAsciiString(value);
            sequence.Add(pc);
        }
        /// <summary>
        /// Inserts a byte string at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addByteString(byte[] value)
        {
            //inserts an entry if type == PDXTYPE_BYTESTRING
            PDXByteString pc = new PDXByteString(value);
            sequence.Add(pc);
        }
        /// <summary>
        /// Inserts a dictionary at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addDictionary(Dictionary value)
        {
            // A Dictionary that is not a PDXClass throws InvalidCastException here, and a null
            // value throws NullReferenceException, before the type check runs.
            if (((PDXClass)value).Type != PDXClass.DICT)
            {
               throw new System.ArgumentException("value is not " +
                       "a valid dictionary. ");
            }
            // Stored by reference; later changes to the dictionary appear when this sequence is
            // encoded.
            sequence.Add((PDXClass)value);
        }
        /// <summary>
        /// Inserts a integer at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addInteger(int value)
        {
            //inserts an entry if type == PDXClass.INT
            PDXInteger pc = new PDXInteger(value);
            sequence.Add(pc);
        }
        /// <summary>
        /// Inserts a sequence at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addSequence(Sequence value)
        {
            // A Sequence that is not a PDXClass throws InvalidCastException here, and a null value
            // throws NullReferenceException.
            if (((PDXClass)value).Type != PDXClass.SEQ)
            {
                throw new System.ArgumentException("value is not " +
                        "a valid sequence. ");
            }
            // Stored by reference, like addDictionary.
            sequence.Add((PDXClass)value);
        }
        /// <summary>
        /// Inserts a utf8 string at the end of the sequence
        /// </summary>
        /// <param name="value">value to insert</param>
        /// <returns>void</returns>
        public virtual void addUTF8String(System.String value)
        {
            //inserts an entry if type == PDXTYPE_UTF8STRING
            PDXUTF8String pc = new PDXUTF8String(value);
            sequence.Add(pc);
        }

        /// <summary>
        /// Creates pdx data of all stored sequence entries.
        /// </summary>
        /// <returns>pdx data</returns>
        public virtual byte[] toByteArray()
        {
            // Entries are encoded in list order and concatenated; the result becomes the payload
            // of this SEQ entry.
            MemoryStream bOut = new MemoryStream();
            System.Collections.IEnumerator e =  sequence.GetEnumerator();
            while (e.MoveNext())
            {
                PDXClass pc = (PDXClass)e.Current;
                try
                {
                    switch (pc.Type)
                    {
                        case PDXClass.BYTES:
                            byte[] bs = ((PDXByteString)pc).toByteArray();
                            bOut.Write(bs, 0, bs.Length);
                            break;
                        case PDXClass.NULL:
                            byte[] n = ((PDXNull)pc).toByteArray();
                            bOut.Write(n, 0, n.Length);
                            break;
                        case PDXClass.SEQ:
                            // Nested sequences encode recursively, each wrapped in its own SEQ
                            // entry.
                            byte[] s = ((PDXSequence)pc).toByteArray();
                            bOut.Write(s, 0, s.Length);
                            break;
                        case PDXClass.INT:
                            byte[] i = ((PDXInteger)pc).toByteArray();
                            bOut.Write(i, 0, i.Length);
                            break;
                        case PDXClass.UTF8:
                            byte[] us = ((PDXUTF8String)pc).toByteArray();
                            bOut.Write(us, 0, us.Length);
                            break;
                        case PDXClass.ASCII:
                            byte[] ascii = ((PDXAsciiString)pc).toByteArray();
                            bOut.Write(ascii, 0, ascii.Length);
                            break;
                        case PDXClass.DICT:
                            byte[] d = ((PDXDictionary)pc).toByteArray();
                            bOut.Write(d, 0, d.Length);
                            break;
                        default:
                            break;
                    }
                }
                catch (System.IO.IOException)
                {
                    // should never occur
                }
            }
            // An empty sequence still yields a SEQ entry, with an empty payload.
            return base.toByteArray(bOut.ToArray());
        }
    }
}
