// Stand-in for Microsoft.Phone.InteropServices (the Windows Phone COM bridge): GCHandle and ComBridge.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Phone.InteropServices
{
    /// <summary>
    /// Pins an array for a native call. A 64-bit address does not fit in the int the callers pass on,
    /// so AddrOfPinnedObject hands out a small address (a token times SPAN) that Target(int) and Offset(int)
    /// turn back into the array and the index in it, an address plus an offset as a native caller adds them.
    /// </summary>
    public class GCHandle
    {
        private const int SPAN = 1 << 20;
        private static readonly Dictionary<int, object> pinned = new Dictionary<int, object>();
        private static int lastToken;

        private readonly int token;

        private GCHandle(int token)
        {
            this.token = token;
        }

        public static GCHandle Alloc(object value, GCHandleType type)
        {
            lock (pinned)
            {
                do
                {
                    lastToken = lastToken == int.MaxValue / SPAN ? 1 : lastToken + 1;
                }
                while (pinned.ContainsKey(lastToken));
                pinned[lastToken] = value;
                return new GCHandle(lastToken);
            }
        }

        /// <summary>The object pinned at the address that AddrOfPinnedObject handed out (plus an offset).</summary>
        public static object Target(int address)
        {
            lock (pinned)
            {
                return pinned[address / SPAN];
            }
        }

        /// <summary>The offset into the pinned object that the address carries.</summary>
        public static int Offset(int address)
        {
            return address % SPAN;
        }

        public IntPtr AddrOfPinnedObject()
        {
            return new IntPtr(token * SPAN);
        }

        public void Free()
        {
            lock (pinned)
            {
                pinned.Remove(token);
            }
        }
    }

    /// <summary>Registers a native COM DLL; there is none here, so the call is only accepted.</summary>
    public static class ComBridge
    {
        public static void RegisterComDll(string dllPath, Guid clsid)
        {
        }
    }
}
