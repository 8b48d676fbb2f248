// Stand-in for Microsoft.Phone.InteropServices (the Windows Phone COM bridge): GCHandle and ComBridge.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Phone.InteropServices
{
    /// <summary>
    /// Pins an array for a native call. A 64-bit address does not fit in the int the callers pass on,
    /// so AddrOfPinnedObject hands out a small token that Target(int) turns back into the array.
    /// </summary>
    public class GCHandle
    {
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
                    lastToken = lastToken == int.MaxValue ? 1 : lastToken + 1;
                }
                while (pinned.ContainsKey(lastToken));
                pinned[lastToken] = value;
                return new GCHandle(lastToken);
            }
        }

        /// <summary>The object pinned under the token that AddrOfPinnedObject handed out.</summary>
        public static object Target(int address)
        {
            lock (pinned)
            {
                return pinned[address];
            }
        }

        public IntPtr AddrOfPinnedObject()
        {
            return new IntPtr(token);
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
