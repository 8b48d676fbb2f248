/*
 * Ordered counterpart of Dictionary. Values of each type are added without a position and read
 * back by index, and size gives the count. It can nest dictionaries and other sequences.
 */
using System.Collections.Generic;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface Sequence
    {
        int getInteger(int index);
        void addInteger(int val);
        byte[] getByteString(int index);
        void addByteString(byte[] val);
        string getUTF8String(int index);
        void addUTF8String(string val);
        string getAsciiString(int index);
        void addAsciiString(string val);
        Dictionary getDictionary(int index);
        void addDictionary(Dictionary val);
        Sequence getSequence(int index);
        void addSequence(Sequence val);
        int size();
    }
}
