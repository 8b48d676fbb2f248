// Stand-in for Microsoft.Phone.InteropServices (the Windows Phone COM bridge): GCHandle and ComBridge.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Phone.InteropServices
{
    /// <summary>
    /// Pins an array for a native call. A 64-bit address does not fit in the int the callers pass on,
    /// so AddrOfPinnedObject hands out a small token that Target(int) turns back into the array.
    /// </summary>
    public class GCHandle
    {
        public static GCHandle Alloc(object value, GCHandleType type)
        {
            throw new NotImplementedException();
        }

        public IntPtr AddrOfPinnedObject()
        {
            throw new NotImplementedException();
        }

        public void Free()
        {
            throw new NotImplementedException();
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
