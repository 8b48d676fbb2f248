/*
 * Keyed message container with typed get and add pairs for integers, byte strings, UTF-8 and ASCII
 * strings, nested dictionaries and sequences. keys() enumerates the stored keys, and containsKey
 * lets a caller test a key before a typed get.
 */
using System.Collections;
using com.normenex.taldemex.client.sdk.components.general;

namespace com.normenex.taldemex.client.sdk.components.resource.nmas
{
    public interface Dictionary
    {
        IEnumerator keys();
        bool containsKey(string key);

        int getInteger(string key);
        void addInteger(string key, int value);
        byte[] getByteString(string key);
        void addByteString(string key, byte[] value);
        string getUTF8String(string key);
        void addUTF8String(string key, string value);
        string getAsciiString(string key);
        void addAsciiString(string key, string value);
        Dictionary getDictionary(string key);
        void addDictionary(string key, Dictionary value);
        Sequence getSequence(string key);
        void addSequence(string key, Sequence value);
    }
}
